/*
 * Connects a property-profile plot screen to its view model and ribbon. After base initialization,
 * it takes the view model from the screen subject, gives it to a new ribbon, makes that ribbon the
 * only contextual ribbon and sets the help id.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    public class AFAMMCPropertyProfilePlotScreen : PlotScreenParentControl
    {

        public static string FactoryKey { get { return VALVARIAScreenFactoryKeys.AFAMMCPropertyProfilePlotScreen; } }

        private AFAMMCPropertyProfilePlotViewModel _ViewModel;
        public AFAMMCPropertyProfilePlotViewModel ViewModel { get { return _ViewModel; } set { _ViewModel = value; } }

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // This depends on base initialization having set ScreenSubjectObject, and "as" leaves
            // ViewModel null when the subject holds another view model type.
            ViewModel = ((VALVARIAScreenSubject)ScreenSubjectObject).ViewModel as AFAMMCPropertyProfilePlotViewModel;
            Ribbon = new MCPropertyProfilePlotRibbon() { ViewModel = _ViewModel };
            // Clearing before adding leaves exactly one contextual ribbon.
            this.ContextualRibbons.Clear();
            this.ContextualRibbons.Add(Ribbon);
            this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "332");
        }
    }
}
