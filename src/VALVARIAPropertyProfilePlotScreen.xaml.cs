namespace BelneLia.TorroRex.PlotScreen
{
    using System.Linq;
    using System.Text;
    using System.Windows;
    using BelneLia.TorroRex.UI.Infrastructure;
    using BelneLia.Visualisation.CommonShell;

    using System.Windows.Threading;
    using Unity;

    using Utility;

    /// <summary>
    /// PropertyProfilePlotScreen class
    /// </summary>
    public class VALVARIAPropertyProfilePlotScreen : PlotScreenParentControl
    {
        #region Private member variables
        private VALVARIAPropertyProfileViewModel _ViewModel;
        #endregion

        #region Static variables
        /// <summary>
        /// Factory Key for the plot screen
        /// </summary>
        public static string FactoryKey => VALVARIAScreenFactoryKeys.VALVARIAPropertyProfilePlotScreen;
        #endregion

        /// <summary>
        /// Gets or sets ViewModel.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public VALVARIAPropertyProfileViewModel ViewModel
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

        /// <summary>
        /// Export text for the plot covers only the first data series. It is a label line followed
        /// by the view model's raw data, and it is an empty string when there is no view model or
        /// no series.
        /// </summary>
        protected override string GetCurrentDataPointsFromEngineSource()
        {
            StringBuilder sb = new StringBuilder();
            if (ViewModel != null)
            {
                var plotgraph = ViewModel.plotgraph;
                if (plotgraph.DataSeriesCollection != null && plotgraph.DataSeriesCollection.Count > 0)
                {
                    var dataseries = plotgraph.DataSeriesCollection[0];
                    // "NULL" stands in when the series or its label is missing, so the header line
                    // is always written.
                    var serieslabel = "NULL";
                    if (dataseries != null && dataseries.Label != null)
                    {
                        serieslabel = dataseries.Label;
                    }

                    sb.Append("DataSeries Label: " + serieslabel + ";");
                    sb.Append("\n");
                    sb.Append(ViewModel.GetEmbeddedRawData());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// This is called for all adorner plot panes after they have been added to the shell.
        /// use this to prepare the content panes e.g. setup toolbars
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="screenSubjectOpaque">The <see cref="ScreenSubject" /> data.</param>
        /// <param name="screenState">The  <see cref="ScreenState" /> object.</param>
        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // The view model has to be assigned before SetContextRibbon, because the queued ribbon
            // setup copies ViewModel into the ribbon.
            ViewModel = ((VALVARIAScreenSubject)this.ScreenSubjectObject).ViewModel as VALVARIAPropertyProfileViewModel;
            SetContextRibbon();
            // Help topic "102" is set here and again on Loaded, so the screen's help id is in
            // place after initialisation and after each load.
            SetValue(VALVARIAHelpProvider.HelpIdProperty, "102");
        }

        public override void SetContextRibbon()
        {
            // Queued on the dispatcher at DispatcherPriorityOfContextRibbonSetup, so the ribbon is
            // built after InitializeScreen returns rather than inline.
            Dispatcher.BeginInvoke(DispatcherPriorityOfContextRibbonSetup, new System.Action(() =>
            {
                IValvariaDocument mainwnd = UnityContainer.Resolve<IValvariaDocument>();
                Ribbon = new SetPropertyProfilePlotRibbon { ViewModel = ViewModel };

                // Clearing first leaves this screen's ribbon as the only contextual ribbon, even
                // when setup runs more than once.
                ContextualRibbons.Clear();
                ContextualRibbons.Add(Ribbon);
            }));
        }

        /// <summary>
        /// Registers all of the events.
        /// </summary>
        protected override void RegisterEvents()
        {
            base.RegisterEvents();
            // Paired with the removal in UnRegisterEvents, so the Loaded handler is attached once
            // per registration and does not keep firing after unregistering.
            this.Loaded += this.VALVARIAPropertyProfilePlotScreen_Loaded;
        }

        /// <summary>
        /// Unregister the events
        /// </summary>
        protected override void UnRegisterEvents()
        {
            base.UnRegisterEvents();
            this.Loaded -= this.VALVARIAPropertyProfilePlotScreen_Loaded;
        }

        /// <summary>
        /// On PropertyProfilePlotScreen Loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void VALVARIAPropertyProfilePlotScreen_Loaded(object sender, RoutedEventArgs e)
        {
            SetValue(VALVARIAHelpProvider.HelpIdProperty, "102");
            // Takes keyboard focus each time the screen loads.
            this.Focus();
        }
    }
}
