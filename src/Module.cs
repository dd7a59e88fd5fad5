using Microsoft.Practices.Composite.Modularity;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using Unity.Lifetime;
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Prism module loaded under this name; the module catalog refers to it by this string, so
    /// renaming it stops the module from loading.
    /// </summary>
    [Module(ModuleName = "VALVARIA.PlotScreen")]
    public class Module : IModule
    {
        private IUnityContainer _container;
        private IScreenFactoryCatalog _screenFactoryCatalog;
        private ICommonShellViewRegistry _viewRegistry;

        /// <summary>
        /// All three services are supplied by the container when Prism constructs the module,
        /// before Initialize runs.
        /// </summary>
        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog, ICommonShellViewRegistry viewRegistry)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
            _viewRegistry = viewRegistry;
        }

        // Use Initialize to register screen factories
        public void Initialize()
        {
            // Each screen type is stored under its own FactoryKey, so screens can be created by
            // key without this module being referenced; two screens sharing a key would collide in
            // the catalog.
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIACutDistillationPlotScreen.FactoryKey, typeof(VALVARIACutDistillationPlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIACutPropertyPlotScreen.FactoryKey, typeof(VALVARIACutPropertyPlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIAViscosityTemperaturePlotScreen.FactoryKey, typeof(VALVARIAViscosityTemperaturePlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIACutYieldPlotScreen.FactoryKey, typeof(VALVARIACutYieldPlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(AFAMPNAPlotScreen.FactoryKey, typeof(AFAMPNAPlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIAPropertyProfilePlotScreen.FactoryKey, typeof(VALVARIAPropertyProfilePlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIACutViscosityPlotScreen.FactoryKey, typeof(VALVARIACutViscosityPlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIAReCutPropertyProfilePlotScreen.FactoryKey, typeof(VALVARIAReCutPropertyProfilePlotScreen));
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIACutQualityPlotScreen.FactoryKey, typeof(VALVARIACutQualityPlotScreen));
            // Property Profile Plot for Model calibration
            _screenFactoryCatalog.RegisterScreenFactory(AFAMMCSegmentProbabilityPlotScreen.FactoryKey, typeof(AFAMMCSegmentProbabilityPlotScreen));
            // Calibration screens are registered alongside the assay ones in the same catalog, so
            // their keys must stay distinct from the keys above.
            _screenFactoryCatalog.RegisterScreenFactory(AFAMMCPropertyProfilePlotScreen.FactoryKey, typeof(AFAMMCPropertyProfilePlotScreen));
            // End of Property Profile Plot for Model calibration
            // Residual Plot for Model Calibraion
            _screenFactoryCatalog.RegisterScreenFactory(AFAMMCResidualPlotScreen.FactoryKey, typeof(AFAMMCResidualPlotScreen));
            // End of Residual Plot
            //Molar Distribution Plot for Model calibration page
            _screenFactoryCatalog.RegisterScreenFactory(AFAMMCMolDistPlotScreen.FactoryKey, typeof(AFAMMCMolDistPlotScreen));
            // The plot view and its result view are separate screens with separate keys, each
            // paired with its own view model below.
            _screenFactoryCatalog.RegisterScreenFactory(AFAMMCMolDistResultPlotScreen.FactoryKey, typeof(AFAMMCMolDistResultPlotScreen));
            //End Molar Distribution
            //PNA Plot for Model calibration
            _screenFactoryCatalog.RegisterScreenFactory(AFAMMCPNAPlotScreen.FactoryKey, typeof(AFAMMCPNAPlotScreen));
            //End PNA Plot
            //Bubble Plot for Matrix page in Load Assay
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIABubblePlotScreen.FactoryKey, typeof(VALVARIABubblePlotScreen));
            //End Bubble Plot
            // Register all viewmodels related to Plotting
            _container.RegisterType<IValvariaViewModel, VALVARIACutViscosityPlotViewModel>("VALVARIACutViscosityPlotViewModel");
            // View models are named registrations of one interface, so resolving IValvariaViewModel
            // needs the exact name string; a typo here or at the resolve site fails only at run
            // time.
            _container.RegisterType<IValvariaViewModel, VALVARIAPropertyProfileViewModel>("VALVARIAPropertyProfileViewModel");
            _container.RegisterType<IValvariaViewModel, AFAMPNAPlotViewModel>("AFAMPNAPlotViewModel");
            _container.RegisterType<IValvariaViewModel, VALVARIACutYieldPlotViewModel>("VALVARIACutYieldPlotViewModel");
            _container.RegisterType<IValvariaViewModel, VALVARIAViscosityTemperaturePlotViewModel>("VALVARIAViscosityTemperaturePlotViewModel");
            _container.RegisterType<IValvariaViewModel, VALVARIACutPropertyPlotViewModel>("VALVARIACutPropertyPlotViewModel");
            _container.RegisterType<IValvariaViewModel, VALVARIACutDistillationPlotViewModel>("VALVARIACutDistillationPlotViewModel");
            _container.RegisterType<IValvariaViewModel, VALVARIAReCutPropertyProfileViewModel>("VALVARIAReCutPropertyProfileViewModel");
            _container.RegisterType<IValvariaViewModel, VALVARIACutQualityPlotViewModel>("VALVARIACutQualityPlotViewModel");
            // Property Profile Plot for Model calibration
            _container.RegisterType<IValvariaViewModel, AFAMMCSegmentProbabilityPlotViewModel>("AFAMMCSegmentProbabilityPlotViewModel");
            _container.RegisterType<IValvariaViewModel, AFAMMCPropertyProfilePlotViewModel>("AFAMMCPropertyProfilePlotViewModel");
            // End of Property Profile Plot for Model calibration
            // Residual Plot for Model Calibraion
            _container.RegisterType<IValvariaViewModel, AFAMMCResidualPlotViewModel>("AFAMMCResidualPlotViewModel");
            // End of Residual Plot for Model Calibraion
            // Molar Distribution Plot for Model Calibration
            _container.RegisterType<IValvariaViewModel, AFAMMCMolDistPlotViewModel>("AFAMMCMolDistPlotViewModel");
            // Named to match the screen registered under the same plot above; both must exist for
            // the screen to find its view model.
            _container.RegisterType<IValvariaViewModel, AFAMMCMolDistResultPlotViewModel>("AFAMMCMolDistResultPlotViewModel");
            // End of Molar Distribution Plot
            // PNA Plot for Model calibration
            _container.RegisterType<IValvariaViewModel, AFAMMCPNAPlotViewModel>("AFAMMCPNAPlotViewModel");
            // End PNA Plot
            //Bubble Plot for Matrix
            _container.RegisterType<IValvariaViewModel, VALVARIABubblePlotViewModel>("VALVARIABubblePlotViewModel");
            //End Bubble Plot
            _container.RegisterType<IValvariaPlotManager, VALVARIAPlotManager>("VALVARIAPlotManager", new ContainerControlledLifetimeManager());
            // Without a lifetime manager, Unity builds a new generator on every resolve, so no
            // state is shared between callers.
            _container.RegisterType<IValvariaPlotGenerator, ValvariaPlotGenerator>("ValvariaPlotGenerator");
        }

    }
}
