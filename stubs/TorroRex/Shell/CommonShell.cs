// Stand-in for the host's common shell: ScreenSubject, ScreenState, ICommonShellViewRegistry, IScreenFactoryCatalog, IShellApplication and plain implementations for a host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelneLia.Visualisation.CommonShell
{
    public class ScreenSubject
    {
    }

    public class ScreenState
    {
    }

    public interface ICommonShellViewRegistry
    {
    }

    public class CommonShellViewRegistry : ICommonShellViewRegistry
    {
    }

    public interface IScreenFactoryCatalog
    {
        void RegisterScreenFactory(string factoryKey, Type screenType);
    }

    public class ScreenFactoryCatalog : IScreenFactoryCatalog
    {
        private readonly Dictionary<string, Type> screenTypes = new Dictionary<string, Type>();

        public void RegisterScreenFactory(string factoryKey, Type screenType)
        {
            screenTypes[factoryKey] = screenType;
        }

        public object CreateScreen(string factoryKey)
        {
            Type screenType;
            if (factoryKey == null || !screenTypes.TryGetValue(factoryKey, out screenType))
            {
                return null;
            }

            return Activator.CreateInstance(screenType);
        }
    }

    public interface IShellApplication
    {
        Window ActiveWindow { get; }
    }

    public class ShellApplication : IShellApplication
    {
        public Window ActiveWindow
        {
            get
            {
                Application application = Application.Current;
                if (application == null)
                {
                    return null;
                }

                return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
            }
        }
    }
}
