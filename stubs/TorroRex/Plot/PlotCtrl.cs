// Stand-in for the host's plot control: PlotCtrl, PlotSurface, PlotFrame, PlotClickEventArgs, PlotZoomEventArgs.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelneLia.Visualisation.Controls.Support;

namespace BelneLia.Visualisation.Controls.Plot
{
    // Shows the selected frame's canvas; draws no curves. The mouse wheel zooms and raises
    // GraphZoom; a right click asks GetContextActions for the menu items and shows them.
    public class PlotCtrl : ContentControl
    {
        private double _zoomFactor = 100;

        public PlotCtrl()
        {
            Plot = new PlotSurface(this);
        }

        public event EventHandler<GetActionsEventArgs<PlotClickEventArgs>> GetContextActions;

        public event EventHandler<PlotZoomEventArgs> GraphZoom;

        public PlotSurface Plot { get; }

        // In percent: 100 shows the whole graph, 200 half of it.
        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                _zoomFactor = value;
                if (Plot.SelectedFrame != null)
                {
                    double size = value > 100 ? 100 / value : 1;
                    Plot.SelectedFrame.GraphLayout.Zoom = new Rect((1 - size) / 2, (1 - size) / 2, size, size);
                }
            }
        }

        public void Refresh()
        {
            InvalidateVisual();
        }

        public RenderTargetBitmap RenderPlotToBitmap(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return null;
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            return bitmap;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            ZoomFactor = Math.Max(100, e.Delta > 0 ? ZoomFactor * 1.25 : ZoomFactor / 1.25);
            GraphZoom?.Invoke(this, new PlotZoomEventArgs());
            e.Handled = true;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            var args = new GetActionsEventArgs<PlotClickEventArgs>();
            var print = new ActionMenu<PlotClickEventArgs>("Print", "print", null);
            print.Subitems.Add(new ActionMenu<PlotClickEventArgs>("Print plot", "printPlot", PrintPlot));
            args.Actions.Add(print);
            args.Actions.Add(new ActionMenu<PlotClickEventArgs>("Reset zoom", "resetZoom", ResetZoom));
            GetContextActions?.Invoke(this, args);

            var menu = new ContextMenu { PlacementTarget = this };
            foreach (ActionMenu<PlotClickEventArgs> action in args.Actions)
            {
                if (action != null)
                    menu.Items.Add(CreateMenuItem(action));
            }
            menu.IsOpen = menu.Items.Count > 0;
            e.Handled = true;
        }

        private MenuItem CreateMenuItem(ActionMenu<PlotClickEventArgs> action)
        {
            var item = new MenuItem { Header = action.Caption };
            foreach (ActionMenu<PlotClickEventArgs> subitem in action.Subitems)
            {
                item.Items.Add(CreateMenuItem(subitem));
            }
            if (action.Handler != null)
            {
                item.Click += (sender, e) =>
                {
                    e.Handled = true;
                    action.Handler(this, new DoActionEventArgs<PlotClickEventArgs>());
                };
            }
            return item;
        }

        private void PrintPlot(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
                dialog.PrintVisual(this, "Plot");
        }

        private void ResetZoom(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            ZoomFactor = 100;
            GraphZoom?.Invoke(this, new PlotZoomEventArgs());
        }
    }

    public class PlotSurface
    {
        private readonly PlotCtrl _owner;

        internal PlotSurface(PlotCtrl owner)
        {
            _owner = owner;
        }

        public PlotFrame SelectedFrame { get; private set; }

        // The new frame becomes the selected one and the control shows its canvas. The area (in
        // fractions of the control) is not used: the stand-in has one frame filling the control.
        public PlotFrame CreateFrame(Rect area, GraphLayout layout)
        {
            SelectedFrame = new PlotFrame(layout);
            _owner.Content = SelectedFrame.Renderer.Visual;
            return SelectedFrame;
        }
    }

    public class PlotFrame
    {
        internal PlotFrame(GraphLayout layout)
        {
            GraphLayout = layout;
            Renderer = new PlotRenderer(new PlotFrameVisual());
        }

        public GraphLayout GraphLayout { get; }

        public PlotRenderer Renderer { get; }
    }

    public class PlotClickEventArgs : EventArgs
    {
    }

    public class PlotZoomEventArgs : EventArgs
    {
    }
}
