/*
 * Screen control for the viscosity-temperature plot that takes its view model from the screen
 * subject in InitializeScreen. It then installs a ViscosityTemperaturePlotRibbon with that view
 * model as its only contextual ribbon. The ribbon is built later on the control's dispatcher, so
 * it does not yet exist when InitializeScreen returns.
 */
using System;
using Unity;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIAViscosityTemperaturePlotScreen : PlotScreenParentControl
    {
        public static string FactoryKey { get { return VALVARIAScreenFactoryKeys.VALVARIAViscosityTemperaturePlotScreen; } }

        public VALVARIAViscosityTemperaturePlotViewModel ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; }
        }

        VALVARIAViscosityTemperaturePlotViewModel _ViewModel;

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);

            // The subject must be an VALVARIAScreenSubject, or the cast throws; a view model of
            // another type leaves ViewModel null.
            ViewModel = ((VALVARIAScreenSubject)ScreenSubjectObject).ViewModel as VALVARIAViscosityTemperaturePlotViewModel;
            // ViewModel must be assigned before this call, because the deferred ribbon setup reads
            // _ViewModel.
            SetContextRibbon();
            SetValue(VALVARIAHelpProvider.HelpIdProperty, "33");
        }
        public override void SetContextRibbon()
        {
            // The lambda is queued at the base class's DispatcherPriorityOfContextRibbonSetup and
            // reads _ViewModel when it runs, not when it is queued.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var iam = UnityContainer.Resolve<IValvariaDocument>();
                this.Ribbon = new ViscosityTemperaturePlotRibbon()
                {
                    ViewModel = this._ViewModel
                };

                // Clearing before adding leaves this ribbon as the sole contextual ribbon, even if
                // SetContextRibbon runs again.
                ContextualRibbons.Clear();
                ContextualRibbons.Add(Ribbon);

            }), DispatcherPriorityOfContextRibbonSetup);
        }
    }
}
