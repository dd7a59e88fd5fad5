/*
 * Shows a plot control inside a shell screen that can zoom, and keeps the screen's zoom slider and
 * the plot's own zoom in step. InitializeScreen gets the view model from the screen subject,
 * resets graph data when it is flagged dirty, makes the view model's plot control the screen
 * content, and attaches the zoom, closing and closed handlers. The size-change, zoom and dump
 * methods read the ViewModel and plotctrl fields that it sets. Zoom flows both ways: a slider
 * change sets the plot's percent zoom factor, and a mouse-wheel zoom on the plot writes a clamped
 * value back to the slider, with a flag that stops the value being echoed back to the plot.
 * Closing removes the screen's index from the plot manager, and Closed detaches the handlers,
 * empties the graph's collections and drops the references.
 */
using Infragistics.Windows.Ribbon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.Controls.Plot;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{

    /// <summary>
    ///  A value converter to support Class column with hard code name for WAC and filterable fields
    /// </summary>
    public class ClassValueConverter : IValueConverter
    {
        /// <summary>
        /// Casts value to string, so any non-string input throws InvalidCastException, while null
        /// passes through the cast as null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return AFAMMCClassNameUtility.GetDisplayStringByClass((string)value);
        }

        /// <summary>
        /// Reverse lookup of Convert, mapping displayed text back to a class name.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return AFAMMCClassNameUtility.GetClassNameByDisplayString((string)value);
        }
    }

    public class PlotScreenParentControl : VALVARIABasicScreen
    {
        /// <summary>
        /// Slider range is 1 to 10 in slider units, and slider value 1 matches a plot ZoomFactor of
        /// 100; the small and large steps are both 0.5.
        /// </summary>
        private double _sliderMin = 1;
        private double _sliderMax = 10; 
        private double _largeSliderStep = 0.5;
        /// <summary>
        /// Set while a mouse-wheel zoom writes Zoom, so that OnZoomChanged does not push the same
        /// value back to the plot control.
        /// </summary>
        private bool _bfZoom = false;
        private CasePlotScreenSubject _screenSubject;
        protected PlotCtrl plotctrl;
        private XamRibbon _ribbon;
        /// <summary>
        /// Assigned in InitializeScreen and set to null on Closed.
        /// </summary>
        private VALVARIAPlotParentViewModel ViewModel;
        protected CasePlotScreenSubject ScreenSubjectObject
        {
            get 
            { 
                return _screenSubject; 
            }
            private set
            {
                //Set the header info for each plot screen
                _screenSubject = value;
                // Assigning the subject also sets the header, so the setter needs a non-null
                // subject.
                Header = _screenSubject.DisplayText; 
            }
        }

        protected XamRibbon Ribbon
        {
            get
            {
                return _ribbon;
            }
            set
            {
                _ribbon = value;
            }
        }

        //For unit test purpose
        public string DataPointsFromPlotChart
        {
            get
            {
                return GetCurrentDataPointsFromPlotChart();
            }
        }

        /// <summary>
        /// Dumps only the first data series as one label line, one count line and one "X=.. Y=.."
        /// line per point, with "NULL" standing in for missing values; it returns an empty string
        /// when there is no view model or no series.
        /// </summary>
        protected virtual string GetCurrentDataPointsFromPlotChart()
        {
            StringBuilder strBdPoints = new StringBuilder();
            if (ViewModel != null)
            {
                //Load data to chart to show
                Graph _pcaGraph = ViewModel.plotgraph;

                if (_pcaGraph.DataSeriesCollection != null && _pcaGraph.DataSeriesCollection.Count > 0)
                {
                    IDataSeries _series = _pcaGraph.DataSeriesCollection[0];
                    string label = "NULL";
                    string dataspcount = "NULL";
                    if (_series != null)
                    {
                        if (_series.Label != null)
                            label = _series.Label;
                        if (_series.DataSource != null)
                            dataspcount = _series.DataSource.Count.ToString();
                    }
                    //label 
                    strBdPoints.Append("DataSeries Label: " + label + ";");
                    strBdPoints.Append("\n");
                    
                    //_series.DataSource is a List<IDataPoint> type
                    strBdPoints.Append("DataPoints Count: " + dataspcount + ";");
                    strBdPoints.Append("\n");
                    
                    //datapoints
                    if (_series.DataSource != null)
                    {
                        // For example, a point at (2, 5) adds "X=2  Y=5" and a newline.
                        foreach (IDataPoint datapoint in _series.DataSource)
                        {
                            string x = datapoint.X == null ? "NULL" : datapoint.X.ToString();
                            string y = datapoint.Y == null ? "NULL" : datapoint.Y.ToString();
                            strBdPoints.Append("X=" + x + "  " + "Y=" + y);
                            strBdPoints.Append("\n");
                        }
                    }
                }
            }
            return strBdPoints.ToString();
        }

        //For unit test purpose 
        public string DataPointsFromEngineSource
        {
            get
            {
                return GetCurrentDataPointsFromEngineSource();
            }
        }
        
        /// <summary>
        /// Returns fixed placeholder text; derived screens may override it to report points from
        /// the engine side.
        /// </summary>
        protected virtual string GetCurrentDataPointsFromEngineSource()
        {
            return "NotImplementedException";
        }

        /// <summary>
        /// Default priority exposed to derived screens for contextual ribbon setup; ApplicationIdle
        /// is processed after pending input and render work.
        /// </summary>
        protected virtual DispatcherPriority DispatcherPriorityOfContextRibbonSetup
        {
            get
            {
                return DispatcherPriority.ApplicationIdle;
            }
        }

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            this.UnityContainer = container;
            ScreenSubjectObject = screenSubjectOpaque as CasePlotScreenSubject;
            // The base slider gets its range and step before the plot control is attached.
            base.ZoomMinimum = _sliderMin;
            base.ZoomMaximum = _sliderMax;
            base.ZoomSmallChange = _largeSliderStep;
            base.ZoomLargeChange = _largeSliderStep;

            //Get graph from viewmodel
            ViewModel = (this.ScreenSubjectObject.ViewModel as VALVARIAPlotParentViewModel);
            // A dirty flag left from earlier use makes the view model reload its graph parameters
            // for this subject's SID; this cast needs the subject to be a VALVARIAScreenSubject.
            if (ViewModel.InitGraphParameters.IsDirty)
            {
                ViewModel.ResetGraphParameterData((screenSubjectOpaque as VALVARIAScreenSubject).ViewModelSID);
            }
            // The plot control belongs to the view model, so here it is only sized to the screen
            // and hosted as Content.
            plotctrl = ViewModel.plotctrl;
            plotctrl.Width = this.Width;
            plotctrl.Height = this.Height;
            Content = plotctrl;
                      
            // RegisterEvents reads ViewModel and plotctrl, so it must run after both are assigned.
            RegisterEvents();

            // When the view model was marked closed by Screen_Closing, the screen index for its
            // plot type is added back and the flag is cleared, reversing what closing did; the
            // named plot manager is resolved from the container before the static call.
            VALVARIAPlotParentViewModel viewModel = this.ScreenSubjectObject.ViewModel as VALVARIAPlotParentViewModel;
            if ((viewModel != null) && viewModel.IsScreenClosed)
            {
                this.UnityContainer.Resolve<IValvariaPlotManager>("VALVARIAPlotManager");
                VALVARIAPlotManager.AddBackScreenIndexOfType(viewModel.plottype, viewModel.ScreenIndex);
                viewModel.IsScreenClosed = false;
            }
            
            // Removing the handler before adding it keeps a single Loaded handler even if
            // InitializeScreen runs more than once on the same instance.
            this.Loaded -= new RoutedEventHandler(PlotScreenParentControl_Loaded); 
            this.Loaded += new RoutedEventHandler(PlotScreenParentControl_Loaded);

        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            //Not Initialize if graph is not dirty, is a normal resize.
            if ((ViewModel != null) && !ViewModel.InitGraphParameters.IsDirty)
            {
                // InitPlotGraph runs only on the first size change after a clean reset; setting
                // the flag makes later resizes skip it.
                ViewModel.InitPlotGraph();
                ViewModel.InitGraphParameters.IsDirty = true;
            }
        }

        /// <summary>
        /// Virtual so derived screens can attach more handlers; overrides need to call this base
        /// version, because the Closed cleanup is attached here.
        /// </summary>
        protected virtual void RegisterEvents()
        {
            ViewModel.RegisterEvents();
            plotctrl.GraphZoom += new EventHandler<PlotZoomEventArgs>(GraphZoomByMouseWheel);
            this.Closing += new EventHandler<CancelEventArgs>(Screen_Closing);
            this.Closed += new EventHandler(PlotScreenParentControl_Closed);
        }

        /// <summary>
        /// Removing a handler with a new delegate instance still works, because delegates compare
        /// equal by target and method.
        /// </summary>
        private void PlotScreenParentControl_Closed(object sender, EventArgs e)
        {
            UnRegisterEvents();
            plotctrl.GraphZoom -= new EventHandler<PlotZoomEventArgs>(GraphZoomByMouseWheel);
            this.Closing -= new EventHandler<CancelEventArgs>(Screen_Closing);
            this.Closed -= new System.EventHandler(PlotScreenParentControl_Closed);
            this.Loaded -= new RoutedEventHandler(PlotScreenParentControl_Loaded);
            //After closed and disposed all elements in the chart.
            ViewModel.plotgraph.DataSeriesCollection.Clear(); 
            ViewModel.plotgraph.AnnotationCollection.Clear();
            ViewModel.plotgraph.ScooterCollection.Clear();
            ViewModel.plotgraph.SliceCollection.Clear();
            // With ViewModel null, OnRenderSizeChanged and GetCurrentDataPointsFromPlotChart do
            // nothing after close.
            ViewModel = null;
            Content = null;
        }

        protected virtual void UnRegisterEvents()
        {
            ViewModel.UnRegisterEvents();
        }           


        /// <summary>
        /// Closing runs before Closed; the index it removes is added back if InitializeScreen later
        /// runs with the same view model.
        /// </summary>
        private void Screen_Closing(object sender, CancelEventArgs e)
        {         
            VALVARIAPlotParentViewModel viewModel = this.ScreenSubjectObject.ViewModel as VALVARIAPlotParentViewModel;
            VALVARIAPlotManager.RemoveScreenIndexOfType(viewModel.plottype, viewModel.ScreenIndex);
            viewModel.IsScreenClosed = true; 
        }

        #region zoom related

        /// <summary>
        /// Slider to plot: a Zoom of 2.5 sets ZoomFactor to 250. When _bfZoom is set, the value
        /// came from the plot, so it is not written back and the flag is cleared; base handling
        /// runs in both cases.
        /// </summary>
        protected override void OnZoomChanged(double oldValue, double newValue)
        {          
            if (!_bfZoom)
            {
                if (plotctrl != null)
                {
                    plotctrl.ZoomFactor = newValue * 100;
                }
            }
            else
            {
                _bfZoom = false;
            }
            base.OnZoomChanged(oldValue, newValue);
        }

        /// <summary>
        /// Ignores zoomArea and converts the plot's current percent factor to slider units, so 300
        /// becomes 3.
        /// </summary>
        private Double CalZoomValue(System.Windows.Rect zoomArea)
        {
            return (plotctrl.ZoomFactor) / 100;
        }

        protected override void ExecuteZoomInCommand()
        {
            // Doubles the zoom with a ceiling at the maximum: 4 becomes 8, and 8 becomes 10.
            double ratio = Zoom * 2;
            if (ratio > _sliderMax)
            {
                ratio = _sliderMax;
            }
            Zoom = ratio;
        }

        protected override bool CanExecuteZoomInCommand()
        {
            return true;
        }

        protected override void ExecuteZoomOutCommand()
        {
            // Halves the zoom with a floor at the minimum: 4 becomes 2, and 1.5 becomes 1.
            double ratio = Zoom / 2;
            if (ratio < _sliderMin)
            {
                ratio = _sliderMin;
            }
            Zoom = ratio;
        }

        protected override bool CanExecuteZoomOutCommand()
        {
            return true; 
        }

        /// <summary>
        /// Plot to slider: a ZoomFactor of 1500 gives 15, which is clamped to 10; the plot itself
        /// stays at 1500, because _bfZoom blocks the write-back in OnZoomChanged.
        /// </summary>
        protected void GraphZoomByMouseWheel(object send, PlotZoomEventArgs e)
        {
            _bfZoom = true;
            Double fRatio = CalZoomValue(plotctrl.Plot.SelectedFrame.GraphLayout.GetZoom());
            if (fRatio <= _sliderMin)
            {
                fRatio = _sliderMin;
            }
            if (fRatio >= _sliderMax)
            {
                fRatio = _sliderMax;
            }

            Zoom = fRatio;
            _bfZoom = false;
        }

        #endregion zoom related

        public List<double> GetDoubleList()
        {
            // Returns the same six fixed values every time, whatever the screen state.
            return new List<double> { 1.232, 2.232, 5.334, 4.34, 0.234, 4.232 };
        }

        /// <summary>
        /// A work around to fix ribbon issue between ribbon of ShellScreen and XamRibbon of assaydata screen.
        /// </summary>       
        public void ReSetContextRibbon()
        {
            if (this.ContextualRibbons != null && this.ContextualRibbons.Count > 0)
            {
                // Keeps only the first contextual ribbon by clearing the list and adding that
                // entry back, which also happens when it is the only entry.
                XamRibbon assayRibbon = this.ContextualRibbons[0];
                this.ContextualRibbons.Clear();
                this.ContextualRibbons.Add(assayRibbon);
            }
        }

        /// <summary>
        /// Runs on every Loaded event, so the ribbon list is trimmed each time the screen is loaded
        /// again.
        /// </summary>
        private void PlotScreenParentControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReSetContextRibbon();
        }
    }
}
