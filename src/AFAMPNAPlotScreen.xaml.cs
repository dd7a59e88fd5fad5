using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.Infrastructure;
using Infragistics.Windows.Ribbon;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction Logic For PNA Plot Screen.
    /// </summary>
    public class AFAMPNAPlotScreen : PlotScreenParentControl
    {
        /// <summary>
        /// Get the factory key.
        /// </summary>
        public static string FactoryKey
        {
            get { return VALVARIAScreenFactoryKeys.AFAMPNAPlotScreen; }
        }

        /// <summary>
        /// Back Reference View Model.
        /// </summary>
        private AFAMPNAPlotViewModel _ViewModel;

        /// <summary>
        /// Gets or sets the View Model.
        /// </summary>
        public AFAMPNAPlotViewModel ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; }
        }

        /// <summary>
        /// Initialize Screen.
        /// </summary>
        /// <param name="container">Unity Conatiner.</param>
        /// <param name="screenSubjectOpaque">Screen Subject.</param>
        /// <param name="screenState">Screen State.</param>
        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);

            // Must run before SetContextRibbon, because the deferred action hands this field to
            // the new ribbon; a subject that is not an VALVARIAScreenSubject throws here.
            this._ViewModel = (this.ScreenSubjectObject as VALVARIAScreenSubject).ViewModel as AFAMPNAPlotViewModel;
            this.SetContextRibbon();

            this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "98");
        }

        /// <summary>
        /// Method called on Plot Screen Load.
        /// </summary>
        public override void SetContextRibbon()
        {
            // Deferred through the dispatcher, so Ribbon and ContextualRibbons are not yet updated
            // when InitializeScreen returns.
            this.Dispatcher.BeginInvoke(
               new Action(
                   () =>
                   {
                       IValvariaDocument document = this.UnityContainer.Resolve<IValvariaDocument>();
                       this.Ribbon = new SetPNAPlotRibbon() { ViewModel = this._ViewModel };
                       // Clearing first keeps a single contextual ribbon if this runs more than
                       // once.
                       this.ContextualRibbons.Clear();
                       this.ContextualRibbons.Add(this.Ribbon);
                   }),
               DispatcherPriorityOfContextRibbonSetup);
        }
    }
}
