/*
 * A plot screen that takes its view model from the screen subject, installs a ribbon, and keeps
 * the plot current by listening to assay, property and unit-set events. Events that invalidate the
 * data call SetDirtyToViewModel. That method replots at once when the screen is open or loaded;
 * otherwise it leaves IsDirty set, and the Loaded handler replots later. OnClosed detaches the
 * same handlers that InitializeScreen attaches.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.UI.Views;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.Infrastructure.Wpf;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using System;
using System.Windows;

namespace BelneLia.TorroRex.PlotScreen
{
	public class AFAMMCPNAPlotScreen : PlotScreenParentControl
	{
		public static string FactoryKey
		{
			get { return BelneLia.TorroRex.UI.Infrastructure.VALVARIAScreenFactoryKeys.AFAMMCPNAPlotScreen; }
		}

		private AFAMMCPNAPlotViewModel _ViewModel;
		public  AFAMMCPNAPlotViewModel ViewModel
		{
			get { return _ViewModel; }
			set { _ViewModel = value; }
		}

		public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
		{
			// The base call runs first, and the subject object and event aggregator used below are
			// read after it.
			base.InitializeScreen(container, screenSubjectOpaque, screenState);

			// 1、Get ViewModel
			VALVARIAScreenSubject valvariaScreenSubject = ScreenSubjectObject as VALVARIAScreenSubject;
			_ViewModel = valvariaScreenSubject.ViewModel as AFAMMCPNAPlotViewModel;

			//// 2.1、Ribbon
			Ribbon = new MCPNAPlotRibbon() { ViewModel = this.ViewModel };

			////  2.2、Contextual Ribbon
			this.ContextualRibbons.Clear();
			// The contextual ribbon list is cleared so this ribbon is its only entry.
			this.ContextualRibbons.Add(Ribbon);

			////  3. HelpId
			this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "98");

			this.EventAggregator.GetEvent<BelneLia.TorroRex.UI.Infrastructure.VALVARIAAssayChangeEvent>().Subscribe(OnHandleAssayChangedEvent);
			this.EventAggregator.GetEvent<BelneLia.TorroRex.UI.Infrastructure.VALVARIAPropertyChangeEvent>().Subscribe(OnHandlePropertyChangedEvent);
			this.EventAggregator.GetEvent<VALVARIAGlobalUnitSetChangedEvent>().Subscribe(OnHandleGlobalUnitSetChangedEvent);
			base.Loaded += new RoutedEventHandler(AFAMMCPNAPlotScreen_Loaded);
		}
		protected override void OnClosed(EventArgs args)
		{
			this.EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Unsubscribe(OnHandleAssayChangedEvent);
			this.EventAggregator.GetEvent<VALVARIAGlobalUnitSetChangedEvent>().Unsubscribe(OnHandleGlobalUnitSetChangedEvent);
			this.EventAggregator.GetEvent<VALVARIAPropertyChangeEvent>().Unsubscribe(OnHandlePropertyChangedEvent);
			// Removing a newly built delegate works because delegates compare equal by target and
			// method, so it matches the one added in InitializeScreen.
			base.Loaded -= new RoutedEventHandler(AFAMMCPNAPlotScreen_Loaded);
			base.OnClosed(args);
		}

		private void AFAMMCPNAPlotScreen_Loaded(object sender, RoutedEventArgs e)
		{
			
			if (ViewModel.ScreenOpened || this.IsLoaded)
			{
				if (ViewModel != null && ViewModel.IsDirty)
				{
					UpdateViewModelData();
				}
			}
		}

		private void OnHandlePropertyChangedEvent(VALVARIAPropertyChangeEventArgs arg)
		{
			if (ViewModel.Assay == null)
				return;
		}

		#region OnHandleAssayChangedEvent
		public void OnHandleGlobalUnitSetChangedEvent(VALVARIAGlobalUnitSetChangedEventArgs args)
		{
			if (ViewModel.Assay == null)
				return;
			if (ViewModel == null)
				return;

			// Unit-set changes only matter when the X axis is TBP; otherwise the plot is left as
			// it is.
			if (!ViewModel.IsAxisX_TBP)
			{
				return;
			}
			else
			{
				SetDirtyToViewModel();
			}
		}

		private void OnHandleAssayChangedEvent(VALVARIAAssayChangeEventArgs arg)
		{
			if (arg.AssaysID == null || arg.AssaysID.Count == 0)
				return;
			var assay = ViewModel.Assay;
			if (assay == null)
				return;

			// Only events that list this screen's assay are handled. For example, AssaysID {a, b}
			// with assay.uuid b and ChangedType OnImportData marks the view model dirty.
			if (!arg.AssaysID.Contains(assay.uuid))
				return;

			switch (arg.ChangedType)
			{
				case VALVARIAAssayChangedType.Unkown:
				default:
					return;
				case VALVARIAAssayChangedType.OnName:
					UpdateViewModelDataAssayNameOnly();
					break;
				case VALVARIAAssayChangedType.OnImportData:
				case VALVARIAAssayChangedType.OnBlendAssaysData:
					SetDirtyToViewModel();
					break;
				case VALVARIAAssayChangedType.OnCreateAssay:
				case VALVARIAAssayChangedType.OnEditAssay:
				case VALVARIAAssayChangedType.OnSaveDuplicateAs:
				// Create, edit, save-duplicate and open changes need no action here.
				case VALVARIAAssayChangedType.OnOpenAssay:
					break;		
			}
		}
		#endregion

		private void UpdateViewModelData()
		{
			if (ViewModel == null)
				return;

			if (!ViewModel.IsDirty)
				return;

			ViewModel.StartToPlot();
			// IsDirty is cleared only after StartToPlot returns, so a plot that throws leaves the
			// data marked dirty.
			ViewModel.IsDirty = false;
		}

		private void UpdateViewModelDataAssayNameOnly()
		{
			if (ViewModel == null)
				return;
			// While a full replot is pending, the name-only refresh is skipped.
			if (ViewModel.IsDirty)
			{
				return;
			}

			
			{
				ViewModel.AreaPNA_OnCurrentAssayNameChanged();
			}
		}


		private void SetDirtyToViewModel()
		{
			if (ViewModel == null)
				return;

			ViewModel.IsDirty = true;

			if (ViewModel.ScreenOpened || this.IsLoaded)
			{
				UpdateViewModelData();
			}
			else
			{
				// The dirty flag stays set here, so AFAMMCPNAPlotScreen_Loaded replots once the
				// screen loads.
				ViewModel.WriteSomethingOnScreen("The plot is out of date!");
			}

			return;
		}


	}
}
