// Stand-in for the host's screen base: VALVARIABasicScreen, VALVARIAHelpProvider.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelneLia.Visualisation.CommonShell;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class VALVARIABasicScreen : UserControl
    {
        private readonly ObservableCollection<XamRibbon> contextualRibbons = new ObservableCollection<XamRibbon>();

        private double zoom = 1;

        public VALVARIABasicScreen()
        {
            ZoomInCommand = new DelegateCommand<object>(p => ExecuteZoomInCommand(), p => CanExecuteZoomInCommand());
            ZoomOutCommand = new DelegateCommand<object>(p => ExecuteZoomOutCommand(), p => CanExecuteZoomOutCommand());
            Loaded += VALVARIAScreen_Loaded;
        }

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        public object Header { get; set; }

        public IUnityContainer UnityContainer { get; set; }

        public IEventAggregator EventAggregator { get; private set; }

        public IList<XamRibbon> ContextualRibbons
        {
            get { return contextualRibbons; }
        }

        public double ZoomMinimum { get; set; }

        public double ZoomMaximum { get; set; }

        public double ZoomSmallChange { get; set; }

        public double ZoomLargeChange { get; set; }

        public double Zoom
        {
            get
            {
                return zoom;
            }

            set
            {
                if (zoom != value)
                {
                    double oldValue = zoom;
                    zoom = value;
                    OnZoomChanged(oldValue, value);
                }
            }
        }

        public ICommand ZoomInCommand { get; private set; }

        public ICommand ZoomOutCommand { get; private set; }

        public virtual void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            UnityContainer = container;
            EventAggregator = container.Resolve<IEventAggregator>();
        }

        public virtual void SetContextRibbon()
        {
        }

        public virtual void VALVARIAScreen_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // The host closes a screen through this: Closing is raised and, unless a handler cancels it, OnClosed. Returns
        // whether the screen closed.
        public bool Close()
        {
            CancelEventArgs args = new CancelEventArgs();
            EventHandler<CancelEventArgs> closing = Closing;
            if (closing != null)
            {
                closing(this, args);
            }

            if (args.Cancel)
            {
                return false;
            }

            OnClosed(EventArgs.Empty);
            return true;
        }

        protected virtual void OnClosed(EventArgs args)
        {
            EventHandler closed = Closed;
            if (closed != null)
            {
                closed(this, args);
            }
        }

        protected virtual void OnZoomChanged(double oldValue, double newValue)
        {
        }

        protected virtual void ExecuteZoomInCommand()
        {
            Zoom = Math.Min(ZoomMaximum, Zoom + ZoomSmallChange);
        }

        protected virtual bool CanExecuteZoomInCommand()
        {
            return Zoom < ZoomMaximum;
        }

        protected virtual void ExecuteZoomOutCommand()
        {
            Zoom = Math.Max(ZoomMinimum, Zoom - ZoomSmallChange);
        }

        protected virtual bool CanExecuteZoomOutCommand()
        {
            return Zoom > ZoomMinimum;
        }
    }

    public static class VALVARIAHelpProvider
    {
        public static readonly DependencyProperty HelpIdProperty =
            DependencyProperty.RegisterAttached("HelpId", typeof(string), typeof(VALVARIAHelpProvider));
    }
}
