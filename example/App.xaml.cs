using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PlotScreen;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace PlotScreenExample
{
    /// <summary>
    /// The host's part: registers the host services, loads the module and opens the plot whose key
    /// the command line gives (cut-dist when none) of the current case through the plot manager.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The host's commands a plot view model may have; each one it has gets a button.
        /// </summary>
        private static readonly string[] HostCommands = { "SelectAssayCommand", "DefineCutCommand", "AddCutsCommand", "ModifyTemperatureCommand", "SelectPNAClassCommand" };

        /// <summary>
        /// The screen's commands behind the host's zoom control; each gets a button.
        /// </summary>
        private static readonly string[] ZoomCommands = { "ZoomInCommand", "ZoomOutCommand" };

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            IUnityContainer container = new UnityContainer();
            EventAggregator eventAggregator = new EventAggregator();
            ScreenFactoryCatalog screenFactoryCatalog = new ScreenFactoryCatalog();
            ValvariaUnitTable unitTable = new ValvariaUnitTable();
            ValvariaOptions options = new ValvariaOptions();
            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterInstance<IScreenFactoryCatalog>(screenFactoryCatalog);
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            container.RegisterInstance<IShellApplication>(new ShellApplication());
            container.RegisterInstance<IValvariaUnitTable>(unitTable);
            container.RegisterInstance<IValvariaPropertyList>(new ValvariaPropertyList(unitTable));
            container.RegisterInstance<IValvariaOptions>(options);
            container.RegisterInstance<IValvariaDocument>(new ValvariaDocument
            {
                CurrentCase = new ValvariaCase { CurrentUnits = new ValvariaUnitSet(unitTable), PIMSTables = new ValvariaPIMSTables() }
            });
            // The cut crudes view model of the current PIMS branch, registered under that name followed by the branch,
            // which the cut quality plot asks for its preview results: the host's calculates them with its engine; here a
            // plain view model whose commands do nothing.
            container.RegisterInstance<IValvariaViewModel>("VALVARIACutCrudesViewModel" + options.CurrentPimsBranch, new VALVARIABasicViewModel());
            VALVARIAGlobalObjectAccessor.Instance.UnityContainer = container;

            container.Resolve<Module>().Initialize();

            eventAggregator.GetEvent<ShowScreenEvent>().Subscribe(args => ShowScreen(container, screenFactoryCatalog, args));
            IValvariaPlotManager plotManager = container.Resolve<IValvariaPlotManager>("VALVARIAPlotManager");
            string plotKey = e.Args.Length > 0 ? e.Args[0] : "cut-dist";
            // An unknown key opens nothing, so the program ends.
            if (plotManager.CreateOrActivePlotScreen(plotKey, new List<Object> { new List<Guid>() }) == null)
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Shows a published screen in its own window, under its ribbons and the buttons of the
        /// host's commands; closing the window closes the screen.
        /// </summary>
        private static void ShowScreen(IUnityContainer container, ScreenFactoryCatalog screenFactoryCatalog, ShowScreenEventArgs args)
        {
            VALVARIAScreenSubject subject = (VALVARIAScreenSubject)args.ScreenSubject;
            VALVARIABasicScreen screen = (VALVARIABasicScreen)screenFactoryCatalog.CreateScreen(args.ScreenFactoryKey);
            screen.InitializeScreen(container, subject, new ScreenState());

            // Most screens set their ribbon only once the application is idle, so the ribbons are shown
            // as the screen's collection of them changes.
            ItemsControl ribbons = new ItemsControl { ItemsSource = screen.ContextualRibbons };
            ToolBar commands = new ToolBar();
            foreach (string name in HostCommands)
            {
                if (subject.ViewModel.GetType().GetProperty(name) != null)
                {
                    Button button = new Button { Content = name.Substring(0, name.Length - "Command".Length) };
                    button.SetBinding(Button.CommandProperty, new Binding(name) { Source = subject.ViewModel });
                    commands.Items.Add(button);
                }
            }
            foreach (string name in ZoomCommands)
            {
                Button button = new Button { Content = name.Substring(0, name.Length - "Command".Length) };
                button.SetBinding(Button.CommandProperty, new Binding(name) { Source = screen });
                commands.Items.Add(button);
            }

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(ribbons, Dock.Top);
            DockPanel.SetDock(commands, Dock.Top);
            panel.Children.Add(ribbons);
            panel.Children.Add(commands);
            panel.Children.Add(screen);
            Window window = new Window { Title = subject.DisplayText, Content = panel, Width = 1000, Height = 700 };
            // A screen that cancels its closing keeps the window open.
            window.Closing += (sender, e) => e.Cancel = !screen.Close();
            window.Show();
        }
    }
}
