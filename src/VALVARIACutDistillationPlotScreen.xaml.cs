using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Unity;
using System;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Chart screen for cut distillation curves; it takes its view model from the screen subject
    /// and builds its context ribbon on the UI thread.
    /// </summary>
    public class VALVARIACutDistillationPlotScreen : PlotScreenParentControl
    {
        private VALVARIACutDistillationPlotViewModel _ViewModel;

        /// <summary>
        /// Gets the primary key
        /// </summary>
        public static string FactoryKey
        {
            get
            {
                return VALVARIAScreenFactoryKeys.VALVARIACutDistillationPlotScreen;
            }
        }

        public VALVARIACutDistillationPlotViewModel ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; }       
        }
        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // The cast throws if the subject is not an VALVARIAScreenSubject, while the "as" leaves
            // _ViewModel null for any other view model type.
            _ViewModel = ((VALVARIAScreenSubject)ScreenSubjectObject).ViewModel as VALVARIACutDistillationPlotViewModel;
            SetContextRibbon();
            this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "31");

        }
        public override void SetContextRibbon()
        {
            //this will allow the context ribbon and active ribbon to be set on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                IValvariaDocument Document = this.UnityContainer.Resolve<IValvariaDocument>();
                // The ribbon is given the view model held when the queued work runs, so a later
                // setter call before then still reaches it.
                Ribbon = new SetCutDistillationPlotRibbon() { ViewModel = _ViewModel };
                // Clearing first keeps exactly one contextual ribbon each time this runs.
                ContextualRibbons.Clear();
                ContextualRibbons.Add(this.Ribbon);
            }
            ), DispatcherPriorityOfContextRibbonSetup);
        }
    }
}
