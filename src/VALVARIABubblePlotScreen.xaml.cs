/*
 * Shows the bubble plot screen. InitializeScreen runs the base setup first, then takes the bubble
 * view model from the screen subject. It then builds a ribbon bound to that view model, makes the
 * ribbon the screen's only contextual tab, and sets the help ID.
 */
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using BelneLia.Visualisation.CommonShell;


namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIABubblePlotScreen : PlotScreenParentControl
    {
        private VALVARIABubblePlotViewModel _ViewModel;

        public static string FactoryKey
        {
            get
            {
                return VALVARIAScreenFactoryKeys.VALVARIABubblePlotScreen;
            }
        }
        public VALVARIABubblePlotViewModel ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; }
        }

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // Get the View Model from the ScreenSubjectObject
            ViewModel = ((VALVARIAScreenSubject)this.ScreenSubjectObject).ViewModel as VALVARIABubblePlotViewModel;
            Ribbon = new VALVARIABubblePlotRibbon() { ViewModel = _ViewModel };
            // Clear the contextual ribbon tab collection
            ContextualRibbons.Clear();
            // Clearing before adding leaves exactly one contextual ribbon, even if the screen is
            // initialized again.
            ContextualRibbons.Add(Ribbon);
            // Setting the Help ID for this screen 
            this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "556");
        }

        public override void VALVARIAScreen_Loaded(object sender, RoutedEventArgs e)
        {
            base.VALVARIAScreen_Loaded(sender, e);
        }
    }
}
