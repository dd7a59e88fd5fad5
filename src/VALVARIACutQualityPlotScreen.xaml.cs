/*
 * Builds a plot screen that, on initialization, takes its cut-quality view model from the screen
 * subject, tags itself with a help identifier and queues setup of a contextual ribbon bound to
 * that view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using BelneLia.TorroRex.PlotScreen;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIACutQualityPlotScreen : PlotScreenParentControl
    {
        public static string FactoryKey
        {
            get
            {
                return VALVARIAScreenFactoryKeys.VALVARIACutQualityPlotScreen ;
            }
        }

        private VALVARIACutQualityPlotViewModel _ViewModel;
        public VALVARIACutQualityPlotViewModel ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; ; }
        }

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);
            // The subject must be a VALVARIAScreenSubject or the cast throws; if its view model is
            // another type, "as" leaves ViewModel null.
            ViewModel = ((VALVARIAScreenSubject)ScreenSubjectObject).ViewModel as VALVARIACutQualityPlotViewModel;
            SetContextRibbon();
            this.SetValue(VALVARIAHelpProvider.HelpIdProperty, "151");
        }
        public override void SetContextRibbon()
        {
            // BeginInvoke returns at once, so Ribbon and ContextualRibbons change only later, when
            // the dispatcher runs this action at the setup priority, and the lambda reads
            // ViewModel at that later time.
            Dispatcher.BeginInvoke(new Action(()=>
            {
                base.UnityContainer.Resolve<IValvariaDocument>();
                this.Ribbon = new SetCutQualityPlotRibbon() { ViewModel = this.ViewModel };
                // Clearing before adding leaves exactly one contextual ribbon even if this method
                // runs more than once.
                this.ContextualRibbons.Clear();
                this.ContextualRibbons.Add(this.Ribbon);
            } ), DispatcherPriorityOfContextRibbonSetup);
        }
    }
}
