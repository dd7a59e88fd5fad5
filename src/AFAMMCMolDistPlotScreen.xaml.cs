using System.Diagnostics.CodeAnalysis;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using BelneLia.Visualisation.CommonShell;
using System;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen
{
  /// <summary>
  /// Screen of the molecular distribution plot of one assay, with the mol-dist ribbon. Its title
  /// follows the assay's name.
  /// </summary>
  public class AFAMMCMolDistPlotScreen : PlotScreenParentControl
  {
    private AFAMMCMolDistPlotViewModel _ViewModel;

    public static string FactoryKey
    {
      get { return VALVARIAScreenFactoryKeys.AFAMMCMolDistPlotScreen; }
    }

    public AFAMMCMolDistPlotViewModel ViewModel
    {
      get { return _ViewModel; }
      set { _ViewModel = value; }
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The Ribbon needs to be passed on to the framework therefore cannot be disposed")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This method overrides a base class method and this check is already done in the base class.")]
    public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
    {
      // The base call must run first: it sets ScreenSubjectObject and EventAggregator, which the
      // lines below read.
      base.InitializeScreen(container, screenSubjectOpaque, screenState);

      ViewModel = ((VALVARIAScreenSubject)this.ScreenSubjectObject).ViewModel as AFAMMCMolDistPlotViewModel;

      Ribbon = new MolDistPlotRibbon() { ViewModel = _ViewModel };

      // Clearing first leaves this plot's ribbon as the only contextual ribbon, even if
      // initialisation runs again.
      this.ContextualRibbons.Clear();
      this.ContextualRibbons.Add(Ribbon);
      this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "387");

      EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Subscribe(HandleAssayChangedEvent);
    }

    /// <summary>
    /// A Modified change that names the shown assay refreshes the title; other changes and other
    /// assays are left to the view model.
    /// </summary>
    private void HandleAssayChangedEvent(VALVARIAAssayChangeEventArgs args)
    {
      switch (args.ChangedType)
      {
        case VALVARIAAssayChangedType.Modified:
          {
            if (args.AssaysID.Contains(ViewModel.CurrentAssay.uuid))
            {
              Header = VALVARIAMcMolDistPlotHelper.GetScreenHeader(ViewModel.CurrentAssay, ViewModel.ScreenIndex);
            }
            break;
          }
        default:
          break;
      }
    }

    protected override void OnClosed(EventArgs args)
    {
      // Unsubscribing here stops the aggregator from calling back into a closed screen.
      EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Unsubscribe(HandleAssayChangedEvent);
      base.OnClosed(args);
    }
  }
}
