/*
 * Sets up a plot screen for a molecular distribution result. After base initialization it takes
 * the view model from the screen subject, binds a new ribbon to that same view model, and sets the
 * help id. It then subscribes to assay change events, so a modification of the shown assay
 * rebuilds the screen header. Closing the screen removes that subscription.
 */
using System.Diagnostics.CodeAnalysis;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using BelneLia.TorroRex.Context;
using BelneLia.CommonShell.Principal;
using BelneLia.Visualisation.CommonShell;
using System;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen
{
  public class AFAMMCMolDistResultPlotScreen : PlotScreenParentControl
  {
    private AFAMMCMolDistResultPlotViewModel _ViewModel;

    public static string FactoryKey
    {
      get { return VALVARIAScreenFactoryKeys.AFAMMCMolDistResultPlotScreen; }
    }

    public AFAMMCMolDistResultPlotViewModel ViewModel
    {
      get { return _ViewModel; }
      set { _ViewModel = value; }

    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The Ribbon needs to be passed on to the framework therefore cannot be disposed")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This method overrides a base class method and this check is already done in the base class.")]
    public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
    {
      base.InitializeScreen(container, screenSubjectOpaque, screenState);

      // The cast throws if the subject is not an VALVARIAScreenSubject; a view model of another type
      // leaves ViewModel null.
      ViewModel = ((VALVARIAScreenSubject)this.ScreenSubjectObject).ViewModel as AFAMMCMolDistResultPlotViewModel;
      
      // The ribbon is given the same view model instance as the screen, so both work on one shared
      // state.
      Ribbon = new MolDistResultPlotRibbon() { ViewModel = _ViewModel };

      // Clearing first leaves this ribbon as the only contextual ribbon.
      this.ContextualRibbons.Clear();
      this.ContextualRibbons.Add(Ribbon);
      this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "387");

      EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Subscribe(HandleAssayChangedEvent);  
    }

    private void HandleAssayChangedEvent(VALVARIAAssayChangeEventArgs args)
    {
      switch (args.ChangedType)
      {
        case VALVARIAAssayChangedType.Modified:
          {
            // Only Modified events whose AssaysID list contains the current assay's uuid refresh
            // the header. Other change types, and events for other assays, leave it unchanged.
            if (args.AssaysID.Contains(ViewModel.CurrentAssay.uuid))
            {
              // The header is derived from both the current assay and ScreenIndex.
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
      // This removes the handler added in InitializeScreen, so a closed screen stops reacting to
      // assay changes.
      EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Unsubscribe(HandleAssayChangedEvent);
      base.OnClosed(args);
    }
  }
}
