/*
 * Holds two WPF value converters and a plot screen control. UnitValueConverter maps stored unit
 * strings to display wrappers and back by position, so it relies on UnitList and UnitListWrapper
 * being aligned index for index. ShowInputEnableStatusConverter folds five bound values into one
 * enabled flag. The screen takes its view model from the screen subject during initialization and
 * hands the same instance to its ribbon.
 */
using BelneLia.Visualisation.CommonShell;
using BelneLia.TorroRex.UI.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using System.Json;
using Infragistics.Windows.Editors;
using BelneLia.TorroRex.Localization;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    public class UnitValueConverter : IValueConverter
    {
        /// <summary>
        /// Values that are null, empty or missing from UnitList fall back to the first wrapper;
        /// otherwise the wrapper at the matching index is returned, so a unit found at index 2
        /// yields UnitListWrapper[2]. A non-null value that is not a string makes the cast throw.
        /// </summary>
        public object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string dataValue = (string)value;
            if (string.IsNullOrEmpty(dataValue))
            {
                return MCPNA_UIDataHelper.UnitListWrapper.First();
            }

            int index = MCPNA_UIDataHelper.UnitList.IndexOf(dataValue);
            if (index < 0)
            {
                return MCPNA_UIDataHelper.UnitListWrapper.First();
            }

            return MCPNA_UIDataHelper.UnitListWrapper[index];
        }

        public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string dataValue = (string)value;

            if (string.IsNullOrEmpty(dataValue))
            {
                return MCPNA_UIDataHelper.UnitList.First();
            }

            // Matches on DisplayName and maps back through the shared index. Unlike Convert, text
            // with no matching wrapper is returned unchanged rather than replaced by a default.
            int index = MCPNA_UIDataHelper.UnitListWrapper.FindIndex(w => w.DisplayName == dataValue);
            if (index < 0)
            {
                return dataValue;
            }
            return MCPNA_UIDataHelper.UnitList[index];
        }
    }

    public class ShowInputEnableStatusConverter : IMultiValueConverter
    {

        /// <summary>
        /// Returns true only for exactly five values, none unset, where values 0, 2, 3 and 4 are
        /// true and value 1 is not the Mole basis string. The unset checks come before any cast so
        /// unresolved bindings yield false instead of throwing. For example, {true, "Mass", true,
        /// true, false} yields false from the last check.
        /// </summary>
        public object Convert(object[] value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            if (value.Count() != 5)
            {
                return false;
            }
            if (value[0] == DependencyProperty.UnsetValue)
            {
                return false;
            }
            if (value[1] == DependencyProperty.UnsetValue)
            {
                return false;
            }
            if (value[2] == DependencyProperty.UnsetValue)
            {
                return false;
            }
            if (value[3] == DependencyProperty.UnsetValue)
            {
                return false;
            }
            if (value[4] == DependencyProperty.UnsetValue)
            {
                return false;
            }
            if (!(bool)value[0])
            {
                return false;
            }

            string basisType = (string)value[1];

            if (String.Equals(VALVARIAPlotResource.BasisStringList_Mole, basisType))
            {
                return false;
            }

            if (!(bool)value[2])
            {
                return false;
            }
            if (!(bool)value[3])
            {
                return false;
            }
            if (!(bool)value[4])
            {
                return false;
            }

            return true;

        }
        /// <summary>
        /// Binding is one-way; nothing is pushed back to the sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class AFAMMCResidualPlotScreen : PlotScreenParentControl
    {
        private AFAMMCResidualPlotViewModel _ViewModel;
        public static string FactoryKey { get { return VALVARIAScreenFactoryKeys.AFAMMCResidualPlotScreen; } }

        #region Init

        public AFAMMCResidualPlotViewModel ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; }
        }

        public override void InitializeScreen(IUnityContainer container, BelneLia.Visualisation.CommonShell.ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);

            // The screen subject must be a VALVARIAScreenSubject, or this cast throws; a view
            // model of another type leaves ViewModel null.
            this.ViewModel = ((VALVARIAScreenSubject)this.ScreenSubjectObject).ViewModel as AFAMMCResidualPlotViewModel;
            // The ribbon shares this view model, so a null ViewModel also leaves the ribbon
            // without one.
            this.Ribbon = new MCResidualPlotRibbon(){ViewModel = this._ViewModel};
            // Clearing first leaves this ribbon as the only contextual ribbon, even if
            // initialization runs again.
            this.ContextualRibbons.Clear();
            this.ContextualRibbons.Add(this.Ribbon);
            SetValue(VALVARIAHelpProvider.HelpIdProperty, "333");
        }

        #endregion


    }
}
