/*
 * Hosts the cut yield plot as a shell screen. Initialization pulls the view model from the screen
 * subject, then queues setup of a contextual ribbon bound to that view model.
 */
using System;

using Unity;
using System.Windows;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIACutYieldPlotScreen : PlotScreenParentControl
    {
        private VALVARIACutYieldPlotViewModel _ViewModel;

        public static string FactoryKey
        {
            get
            {
                return VALVARIAScreenFactoryKeys.VALVARIACutYieldPlotScreen;
            }
        }

        public VALVARIACutYieldPlotViewModel ViewModel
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


        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            // Must call base first
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // Throws if the subject is not a VALVARIAScreenSubject. If its view model is of
            // another type, this yields null and the ribbon then gets null.
            _ViewModel = ((VALVARIAScreenSubject)ScreenSubjectObject).ViewModel as VALVARIACutYieldPlotViewModel;
            SetContextRibbon();
            this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "34");
        }

        public override void SetContextRibbon()
        {
            // Runs later on the UI dispatcher at the base class's priority, so the ribbon picks up
            // whatever _ViewModel holds at that time.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var rm = UnityContainer.Resolve<IValvariaDocument>();
                Ribbon = new SetCutYieldPlotRibbon() { ViewModel = _ViewModel };
                // Clearing first leaves this ribbon as the only contextual ribbon, even if setup
                // runs more than once.
                ContextualRibbons.Clear();
                ContextualRibbons.Add(Ribbon);
            }), DispatcherPriorityOfContextRibbonSetup);
        }

    }
}
