namespace BelneLia.TorroRex.PlotScreen
{
    using System.Windows;
    using BelneLia.TorroRex.UI.Infrastructure;
    using BelneLia.TorroRex.Utility;
    using BelneLia.Visualisation.CommonShell;
    using Unity;

    /// <summary>
    /// Screen of the property profile re-cut at the cut crudes' cuts.
    /// </summary>
    public class VALVARIAReCutPropertyProfilePlotScreen : PlotScreenParentControl
    {
        #region Private member variables
        private VALVARIAReCutPropertyProfileViewModel _ViewModel;
        #endregion

        #region Static variables
        /// <summary>
        /// Factory Key for the plot screen
        /// </summary>
        public static string FactoryKey => VALVARIAScreenFactoryKeys.VALVARIAReCutPropertyProfilePlotScreen;
        #endregion

        /// <summary>
        /// Gets or sets ViewModel.
        /// </summary>
        public VALVARIAReCutPropertyProfileViewModel ViewModel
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
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // The view model has to be assigned before SetContextRibbon, because the queued ribbon
            // setup hands ViewModel to the ribbon.
            ViewModel = ((VALVARIAScreenSubject)this.ScreenSubjectObject).ViewModel as VALVARIAReCutPropertyProfileViewModel;
            SetContextRibbon();
            SetValue(VALVARIAHelpProvider.HelpIdProperty, "102");
        }

        public override void SetContextRibbon()
        {
            Dispatcher.BeginInvoke(DispatcherPriorityOfContextRibbonSetup, new System.Action(() =>
            {
                // The ribbon has no ViewModel property: its bindings and its property combo
                // handler read the view model from its DataContext.
                Ribbon = new SetReCutPropertyProfilePlotRibbon { DataContext = ViewModel };

                // Clearing first leaves this screen's ribbon as the only contextual ribbon, even
                // when setup runs more than once.
                ContextualRibbons.Clear();
                ContextualRibbons.Add(Ribbon);
            }));
        }

        protected override void RegisterEvents()
        {
            base.RegisterEvents();
            this.Loaded += this.VALVARIAReCutPropertyProfilePlotScreen_Loaded;
        }

        protected override void UnRegisterEvents()
        {
            base.UnRegisterEvents();
            this.Loaded -= this.VALVARIAReCutPropertyProfilePlotScreen_Loaded;
        }

        private void VALVARIAReCutPropertyProfilePlotScreen_Loaded(object sender, RoutedEventArgs e)
        {
            SetValue(VALVARIAHelpProvider.HelpIdProperty, "102");
            this.Focus();
        }
    }
}
