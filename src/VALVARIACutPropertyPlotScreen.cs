/*
 * Plot screen for cut properties. After the base screen setup it takes its view model from the
 * screen subject, queues creation of its contextual ribbon and sets a help id. The ribbon is built
 * later on the dispatcher and is bound to whatever ViewModel holds at that time.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using BelneLia.TorroRex.UI.Infrastructure;
    using BelneLia.Visualisation.CommonShell;
    using Unity;
    using System;

    public class VALVARIACutPropertyPlotScreen : PlotScreenParentControl
    {
        #region Data Member

        private VALVARIACutPropertyPlotViewModel _ViewModel;
        #endregion

        #region Property

        public static string FactoryKey
        {
            get
            {
                return VALVARIAScreenFactoryKeys.VALVARIACutPropertyPlotScreen;
            }
        }

        public VALVARIACutPropertyPlotViewModel ViewModel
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
        #endregion

        #region Method (override)

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // The subject must be an VALVARIAScreenSubject; if its view model is of another type,
            // ViewModel ends up null.
            ViewModel = ((VALVARIAScreenSubject)ScreenSubjectObject).ViewModel as VALVARIACutPropertyPlotViewModel;
            SetContextRibbon();
            this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "32");
        }

        public override void SetContextRibbon()
        {
            // The work is queued at DispatcherPriorityOfContextRibbonSetup instead of running at
            // once, so this method returns before the ribbon exists.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UnityContainer.Resolve<IValvariaDocument>();
                Ribbon = new SetCutPropertyPlotRibbon() { ViewModel = ViewModel };
                // Clearing first leaves exactly one contextual ribbon, the new one, even when this
                // runs more than once.
                ContextualRibbons.Clear();
                ContextualRibbons.Add(Ribbon);
            }), DispatcherPriorityOfContextRibbonSetup);
        }
        #endregion
    }
}
