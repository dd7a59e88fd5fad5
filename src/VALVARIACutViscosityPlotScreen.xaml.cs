/*
 * Screen that shows the cut viscosity plot. Initialization runs the base setup first, then takes
 * the view model from the screen subject. It then queues the contextual ribbon's construction and
 * tags the screen with a help id.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Unity;
using System;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIACutViscosityPlotScreen : PlotScreenParentControl
    {
        private VALVARIACutViscosityPlotViewModel _ViewModel;
        public static  string FactoryKey
        {
            get
            {
                return VALVARIAScreenFactoryKeys.VALVARIACutViscosityPlotScreen;
            }
        }
        public VALVARIACutViscosityPlotViewModel ViewModel
        {
            get
            {
                return _ViewModel;
            }
            set
            {
                _ViewModel = value;                
            }
        }
        public override void InitializeScreen(IUnityContainer container, BelneLia.Visualisation.CommonShell.ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);            
            // The cast throws if the subject is not a VALVARIAScreenSubject. The as-cast leaves
            // ViewModel null if the subject holds another view model type.
            this.ViewModel = ((VALVARIAScreenSubject)ScreenSubjectObject).ViewModel as VALVARIACutViscosityPlotViewModel;
            SetContextRibbon();
            SetValue(VALVARIAHelpProvider.HelpIdProperty, "129");
        }
        public override void SetContextRibbon()
        {
            // The ribbon is built later at DispatcherPriorityOfContextRibbonSetup, and it uses
            // whatever ViewModel holds at that moment.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var doc = UnityContainer.Resolve<IValvariaDocument>();
                this.Ribbon = new CutViscosityPlotRibbon() { ViewModel = this.ViewModel };                
                // Clearing first leaves this ribbon as the only contextual ribbon, even if setup
                // runs more than once.
                ContextualRibbons.Clear();
                ContextualRibbons.Add(Ribbon);
            }), DispatcherPriorityOfContextRibbonSetup);
        }
    }
}
