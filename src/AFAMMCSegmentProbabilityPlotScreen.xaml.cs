/*
 * Hosts the segment-probability plot. Initialization first runs the base setup, then reads the
 * view model from the screen subject and passes it to a new ribbon. That ribbon becomes the only
 * contextual ribbon, and the control gets a help identifier.
 */
using System.Windows;
using System.Windows.Controls;
using Unity;
using BelneLia.TorroRex;
using BelneLia.Visualisation.Controls.Plot.Wpf;
using BelneLia.Visualisation.Controls.Support.Wpf;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen {
	public class AFAMMCSegmentProbabilityPlotScreen : PlotScreenParentControl {
		public static string FactoryKey {
			get { return BelneLia.TorroRex.UI.Infrastructure.VALVARIAScreenFactoryKeys.AFAMMCSegmentProbabilityPlotScreen; }
		}

		private AFAMMCSegmentProbabilityPlotViewModel _ViewModel;
		public AFAMMCSegmentProbabilityPlotViewModel ViewModel {
			get { return _ViewModel; }
			set { _ViewModel = value; }
		}
		public override void InitializeScreen(IUnityContainer container, Visualisation.CommonShell.ScreenSubject screenSubjectOpaque, Visualisation.CommonShell.ScreenState screenState) {
			base.InitializeScreen(container, screenSubjectOpaque, screenState);
			// Throws if ScreenSubjectObject is not an VALVARIAScreenSubject; a view model of another
			// type leaves ViewModel null.
			this.ViewModel = ((VALVARIAScreenSubject)this.ScreenSubjectObject).ViewModel as AFAMMCSegmentProbabilityPlotViewModel;
			// The ribbon gets the field's value at this moment, so assigning ViewModel later does
			// not update the ribbon.
			this.Ribbon = new SegmentProbabilityPlotRibbon() {
				ViewModel = this._ViewModel
			};
			// Clearing first means that if initialization runs again, the ribbons do not pile up.
			this.ContextualRibbons.Clear();
			this.ContextualRibbons.Add(Ribbon);
			this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "334");
		}
	}
}
