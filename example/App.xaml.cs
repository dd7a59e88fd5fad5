using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PlotScreen;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.Infrastructure;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace PlotScreenExample
{
    /// <summary>
    /// The host's part: registers the host services, loads the module and opens a cut distillation
    /// plot of the current case through the plot manager.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            IUnityContainer container = new UnityContainer();
            EventAggregator eventAggregator = new EventAggregator();
            ScreenFactoryCatalog screenFactoryCatalog = new ScreenFactoryCatalog();
            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterInstance<IScreenFactoryCatalog>(screenFactoryCatalog);
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            container.RegisterInstance<IShellApplication>(new ShellApplication());
            container.RegisterInstance<IValvariaDocument>(new ValvariaDocument { CurrentCase = new ValvariaCase() });
            VALVARIAGlobalObjectAccessor.Instance.UnityContainer = container;

            container.Resolve<Module>().Initialize();

            eventAggregator.GetEvent<ShowScreenEvent>().Subscribe(args => ShowScreen(container, screenFactoryCatalog, args));
            IValvariaPlotManager plotManager = container.Resolve<IValvariaPlotManager>("VALVARIAPlotManager");
            plotManager.CreateOrActivePlotScreen("cut-dist", new List<Object> { new List<Guid>() });
        }

        /// <summary>
        /// Shows a published screen in its own window, under its ribbons.
        /// </summary>
        private static void ShowScreen(IUnityContainer container, ScreenFactoryCatalog screenFactoryCatalog, ShowScreenEventArgs args)
        {
            VALVARIABasicScreen screen = (VALVARIABasicScreen)screenFactoryCatalog.CreateScreen(args.ScreenFactoryKey);
            screen.InitializeScreen(container, args.ScreenSubject, new ScreenState());

            DockPanel panel = new DockPanel();
            foreach (XamRibbon ribbon in screen.ContextualRibbons)
            {
                DockPanel.SetDock(ribbon, Dock.Top);
                panel.Children.Add(ribbon);
            }
            panel.Children.Add(screen);
            new Window { Title = ((VALVARIAScreenSubject)args.ScreenSubject).DisplayText, Content = panel, Width = 1000, Height = 700 }.Show();
        }
    }
}
