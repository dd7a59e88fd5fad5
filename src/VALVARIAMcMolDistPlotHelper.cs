/*
 * Maps the molecule distribution plot's option strings between three forms: the strings held by
 * the view model, the values the engine takes, and wrapper objects used as combo items. A static
 * helper holds the item lists, builds them on first use and looks up wrappers in them by Name. The
 * four string-to-wrapper converters use those lookups and then hand the wrapper to a localizer,
 * which maps it by display text onto a new wrapper built from the plot resource strings.
 * ConvertBack runs the same chain in reverse, so a combo selection turns back into a view model
 * string. The list localizers apply the same mapping item by item to whole lists, and the helper
 * also builds the screen header and queues work on a dispatcher behind a wait cursor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;


namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Every member is static, so all plot screens share the same four list objects and the same
    /// conversions.
    /// </summary>
    internal class VALVARIAMcMolDistPlotHelper
    {
        #region Private Member
        /// <summary>
        /// Each list stays null until its property is first read and then keeps the same instance,
        /// since nothing here resets it; wrappers returned by the lookups below are items of these
        /// lists.
        /// </summary>
        private static List<ObjectWrapper> _sourceList;
        private static List<ObjectWrapper> _xTypeList;
        private static List<ObjectWrapper> _yFormatList;
        private static List<ObjectWrapper> _yBasisList;

        #endregion

        #region Convert between UI and Engine

        /// <summary>
        /// The engine takes the source as a flag: true only for the whole crude string, and false
        /// for the class string and for any other or null text.
        /// </summary>
        public static bool GetEngineSource(string uiSource)
        {
            return uiSource == AFAMMCMolDistPlotViewModel.McSource.WholeCrude;
        }

        /// <summary>
        /// Inverse of GetEngineSource, so only the two known strings survive a round trip; for
        /// example, an unknown string becomes false and comes back as the class string.
        /// </summary>
        public static string GetUiSource(bool engineSource)
        {
            if (engineSource)
            {
                return AFAMMCMolDistPlotViewModel.McSource.WholeCrude;
            }

            return AFAMMCMolDistPlotViewModel.McSource.Class;
        }

        /// <summary>
        /// Convert UI XType to Engine XType.
        /// </summary>
        public static IValvariaPropertyInstance GetEngineXType(IValvariaAssay currentAssay, string uiXType)
        {
            // Each known x type becomes a property instance that the assay creates under the
            // engine's property name; a string that matches none of the three gives null, and no
            // assay call is made.
            if (uiXType == AFAMMCMolDistPlotViewModel.McXType.CarbonNumber)
            {
                return currentAssay.CreatePropertyInstance("CarbonNumber");
            }

            if (uiXType == AFAMMCMolDistPlotViewModel.McXType.NormalBoilingPoint)
            {
                return currentAssay.CreatePropertyInstance("CentroidBoilTemp");
            }

            if (uiXType == AFAMMCMolDistPlotViewModel.McXType.StandardLiquidDensity)
            {
                return currentAssay.CreatePropertyInstance("StdLiquidDensity");
            }

            return null;
        }

        /// <summary>
        /// Convert UI YFormat to Engine YFormat.
        /// </summary>
        public static bool GetEngineYFormat(string uiYFormat)
        {
            // Differential maps to true; integral, like any unrecognised or null text, maps to
            // false.
            return uiYFormat == AFAMMCMolDistPlotViewModel.McYType.Format.Differential;
        }

        /// <summary>
        /// Convert UI YBasis to Engine YBasis.
        /// </summary>
        public static string GetEngineYBasis(string uiYBasis)
        {
            // Gives the engine's basis keyword for mole, mass or volume, and null for any other
            // text, so a null result marks an unknown basis.
            if (uiYBasis == AFAMMCMolDistPlotViewModel.McYType.Basis.Mole)
            {
                return "molar";
            }

            if (uiYBasis == AFAMMCMolDistPlotViewModel.McYType.Basis.Mass)
            {
                return "weight";
            }

            if (uiYBasis == AFAMMCMolDistPlotViewModel.McYType.Basis.Volume)
            {
                return "volume";
            }
            return null;
        }
        #endregion

        #region ComBobox ItemSource.

        public static List<ObjectWrapper> SourceList
        {
            get
            {
                // The property returns the shared list itself, not a copy, so adding or removing
                // items would change it for every screen and every later lookup.
                if (_sourceList == null)
                {
                    _sourceList = new List<ObjectWrapper>() {
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McSource.Class),
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McSource.WholeCrude),
                    };
                }

                return _sourceList;
            }
        }

        public static List<ObjectWrapper> XTypeList
        {
            get
            {
                if (_xTypeList == null)
                {
                    // Same lazy pattern, holding the three x types in carbon number, boiling
                    // point, density order.
                    _xTypeList = new List<ObjectWrapper>() {
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McXType.CarbonNumber),
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McXType.NormalBoilingPoint),
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McXType.StandardLiquidDensity)
                    };
                }

                return _xTypeList;
            }
        }

        public static List<ObjectWrapper> YFormatList
        {
            get
            {
                if (_yFormatList == null)
                {
                    // Only two formats exist: differential, then integral.
                    _yFormatList = new List<ObjectWrapper>() {
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McYType.Format.Differential),
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McYType.Format.Integral)
                    };
                }

                return _yFormatList;
            }
        }

        public static List<ObjectWrapper> YBasisList
        {
            get
            {
                if (_yBasisList == null)
                {
                    // These are the same three strings GetEngineYBasis accepts, so every item here
                    // has an engine keyword.
                    _yBasisList = new List<ObjectWrapper>() {
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McYType.Basis.Mole),
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McYType.Basis.Mass),
                        new ObjectWrapper(AFAMMCMolDistPlotViewModel.McYType.Basis.Volume)
                    };
                }

                return _yBasisList;
            }
        }
        #endregion

        #region Data Converter.

        public static ObjectWrapper GetSourceObjectWrapper(string sourceString)
        {
            // Matches Name with ==, which is ordinal and case sensitive, and returns the list's
            // own instance, or null when no item matches; reading SourceList also triggers the
            // lazy build if needed.
            return SourceList.FirstOrDefault(x => x.Name==sourceString);
        }

        public static string GetSourceString(ObjectWrapper sourceWrapper)
        {
            // A null wrapper gives null rather than an exception. The x type, y format and y basis
            // pairs below work the same way on their own lists.
            if(sourceWrapper != null)
            {
                return sourceWrapper.Name;
            }
            return null;
        }

        public static ObjectWrapper GetXTypeObjectWrapper(string xTypeString)
        {
            return XTypeList.FirstOrDefault(x => x.Name == xTypeString);
        }

        public static string GetXTypeString(ObjectWrapper XTypeWrapper)
        {
            if (XTypeWrapper != null)
            {
                return XTypeWrapper.Name;
            }
            return null;
        }

        public static ObjectWrapper GetYFormatObjectWrapper(string yFormatString)
        {
            return YFormatList.FirstOrDefault(x => x.Name == yFormatString);
        }

        public static string GetYFormatString(ObjectWrapper yFormatWrapper)
        {
            if (yFormatWrapper != null)
            {
                return yFormatWrapper.Name;
            }
            return null;
        }

        public static ObjectWrapper GetYBasisObjectWrapper(string yBasisString)
        {
            return YBasisList.FirstOrDefault(x => x.Name == yBasisString);
        }

        public static string GetYBasisString(ObjectWrapper yBasisWrapper)
        {
            if (yBasisWrapper != null)
            {
                return yBasisWrapper.Name;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Screen's Header.
        /// </summary>
        public static string GetScreenHeader(IValvariaAssay currentAssay, int screenIndex)
        {
            // Without an assay the header is the empty string. Otherwise the resource format
            // string receives the plot title, the assay name and the screen index as arguments 0,
            // 1 and 2, and the format string decides where they appear.
            string plotHeader = string.Empty;
            if (currentAssay != null)
            {
                plotHeader = string.Format(VALVARIAPlotResource.HeaderMolDistPlotScreen, VALVARIAPlotResource.PlotGraphTitleMoleculeDistribution, currentAssay.Name, screenIndex);
            }

            return plotHeader;
        }

        /// <summary>
        /// Queues the action and returns at once; with a null dispatcher the action is dropped
        /// without any report. Background priority is below input and render, so the dispatcher
        /// handles pending input and drawing before it runs the action.
        /// </summary>
        public static void ExecuteMethodByDispatcher(System.Windows.Threading.Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null)
            {
                return;
            }

            // The action's exceptions are not caught here; once the cursor has been restored, they
            // surface on the dispatcher's thread.
            dispatcher.BeginInvoke(new Action(() =>
            {
                // The wait cursor is shown while the action runs, and the cursor that was there
                // before is put back afterwards, also when the action throws.
                Cursor overrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    action();
                }
                finally
                {
                    Mouse.OverrideCursor = overrideCursor;
                }

            }), DispatcherPriority.Background, new object[] { });
        }
    }

    #region Localizer

    /// <summary>
    /// Converts in two steps between a view model source string and a combo item: first the
    /// helper's lookup, then the localizer. Both directions call the localizer directly, so the
    /// property must be set before the first conversion.
    /// </summary>
    public class VALVARIAMcMolDistSourceStringToWrapperConverter : IValueConverter
    {
        public SelectedMCSourceLocalizer localizer
        {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string, or an unknown string, gives a null lookup, and the
            // localizer passes null through, so the binding target receives null.
            var queryWrapper = VALVARIAMcMolDistPlotHelper.GetSourceObjectWrapper(value as string);
            return localizer.Convert(queryWrapper, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A cleared selection leaves the view model's source as it is.
            if (value == null) return Binding.DoNothing;
            // The localizer builds a new wrapper from the resource text that matches the item's
            // display text, or uses its class fallback; the view model then receives that
            // wrapper's Name.
            value = localizer.ConvertBack(value, targetType, parameter, culture);
            return VALVARIAMcMolDistPlotHelper.GetSourceString(value as ObjectWrapper);
        }
    }

    /// <summary>
    /// Same two steps as the source converter, using the x type lookup and localizer.
    /// </summary>
    public class VALVARIAMcMolDistXTypeStringToWrapperConverter : IValueConverter
    {
        public SelectedMCXTypeLocalizer localizer
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var queryWrapper = VALVARIAMcMolDistPlotHelper.GetXTypeObjectWrapper(value as string);
            return localizer.Convert(queryWrapper, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A cleared selection leaves the view model's x type as it is, instead of the
            // localizer's carbon number fallback.
            if (value == null) return Binding.DoNothing;
            // For a value that is not recognised, or is not a wrapper at all, the localizer falls
            // back to the carbon number text, and the view model receives that wrapper's Name.
            value = localizer.ConvertBack(value, targetType, parameter, culture);
            return VALVARIAMcMolDistPlotHelper.GetXTypeString(value as ObjectWrapper);
        }
    }

    /// <summary>
    /// Same pattern for the y format, except that ConvertBack also forwards null to the localizer;
    /// GetYFormatString turns anything that is not a wrapper into null.
    /// </summary>
    public class VALVARIAMcMolDistYFormatStringToWrapperConverter : IValueConverter
    {
        public SelectedMCYFormatLocalizer localizer
        {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var queryWrapper = VALVARIAMcMolDistPlotHelper.GetYFormatObjectWrapper(value as string);
            return localizer.Convert(queryWrapper, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            value = localizer.ConvertBack(value, targetType, parameter, culture);
            return VALVARIAMcMolDistPlotHelper.GetYFormatString(value as ObjectWrapper);
        }
    }

    /// <summary>
    /// The y basis counterpart of the y format converter, which also forwards null in ConvertBack.
    /// </summary>
    public class VALVARIAMcMolDistYBasisStringToWrapperConverter : IValueConverter
    {
        public SelectedMCYBasisLocalizer localizer
        {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var queryWrapper = VALVARIAMcMolDistPlotHelper.GetYBasisObjectWrapper(value as string);
            return localizer.Convert(queryWrapper, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            value = localizer.ConvertBack(value, targetType, parameter, culture);
            return VALVARIAMcMolDistPlotHelper.GetYBasisString(value as ObjectWrapper);
        }
    }


    /// <summary>
    /// Builds a fresh list of resource-text wrappers, one for each input item and in the same
    /// order; it works in one direction only.
    /// </summary>
    [ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
    public class SourceListLocalizer : IValueConverter
    {

        /// <summary>
        /// Fallback returned whenever the conversion throws: the class and whole crude texts. Each
        /// converter instance has one such list and returns that same list every time.
        /// </summary>
        private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper> { 
            new ObjectWrapper(VALVARIAPlotResource.McSource_Class),
            new ObjectWrapper(VALVARIAPlotResource.McSource_WholeCrude)};

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                List<ObjectWrapper> cvtRes = new List<ObjectWrapper>();
                var enumerable = value as List<ObjectWrapper>;
                // If the value is not a List<ObjectWrapper>, enumerable is null, the loop throws
                // and the catch returns the fallback; a null item fails the same way, and any
                // partly built result is dropped.
                foreach (ObjectWrapper obj in enumerable)
                {
                    // Only an item with exactly the whole crude display text stays whole crude;
                    // every other item becomes a class wrapper. For example, display texts X and
                    // whole crude come out as class and whole crude.
                    if (obj.DisplayName == VALVARIAPlotResource.McSource_WholeCrude)
                    {
                        cvtRes.Add(new ObjectWrapper(VALVARIAPlotResource.McSource_WholeCrude));
                    }
                    else
                    {
                        cvtRes.Add(new ObjectWrapper(VALVARIAPlotResource.McSource_Class));
                    }
                }
                return cvtRes;
            }
            catch
            {
                return DefualtRes;
            }
        }

        // No need to implement converting back
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, because any write back throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps one wrapper to a new wrapper that carries the matching resource text; the source
    /// converter delegates to it.
    /// </summary>
    [ValueConversion(typeof(ObjectWrapper), typeof(ObjectWrapper))]
    public class SelectedMCSourceLocalizer : IValueConverter
    {

        /// <summary>
        /// Both fallbacks hold the class text. They are separate instances, and each is reused for
        /// every fallback result in its direction.
        /// </summary>
        private ObjectWrapper DefCvtRes = new ObjectWrapper(VALVARIAPlotResource.McSource_Class);
        private ObjectWrapper DefCvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McSource_Class);
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Null passes through as null. A non-null value that is not a wrapper becomes null
                // at the cast, throws at DisplayName and ends in the catch with the class
                // fallback.
                if (value == null) return null;
                ObjectWrapper sourceObj = value as ObjectWrapper;
                ObjectWrapper cvtRes = null;
                // String.Equals here and == in ConvertBack both compare ordinally, so the two
                // directions match texts the same way; unmatched text yields the shared fallback
                // instead of a new wrapper.
                if (String.Equals(sourceObj.DisplayName, VALVARIAPlotResource.McSource_Class))
                {
                    cvtRes = new ObjectWrapper(VALVARIAPlotResource.McSource_Class);
                }
                else if (String.Equals(sourceObj.DisplayName, VALVARIAPlotResource.McSource_WholeCrude))
                {
                    cvtRes = new ObjectWrapper(VALVARIAPlotResource.McSource_WholeCrude);
                }
                else
                {
                    cvtRes = DefCvtRes;
                }
                return cvtRes;
            }
            catch
            {
                return DefCvtRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Null again gives null, but the source converter never sends it, because it
                // returns Binding.DoNothing first.
                if (value == null) return null;
                ObjectWrapper cvtBackRes = null;
                ObjectWrapper targetObj = value as ObjectWrapper;
                if (targetObj.DisplayName == VALVARIAPlotResource.McSource_Class)
                {
                    cvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McSource_Class);
                }
                else if (targetObj.DisplayName == VALVARIAPlotResource.McSource_WholeCrude)
                {
                    cvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McSource_WholeCrude);
                }
                else
                {
                    cvtBackRes = DefCvtBackRes;
                }
                return cvtBackRes;
            }
            catch
            {
                return DefCvtBackRes;
            }
        }
    }

    /// <summary>
    /// List form of the x type mapping: the normal boiling point and standard liquid density texts
    /// are kept, and every other item becomes carbon number. For example, the texts density, foo
    /// and boiling point come out as density, carbon number and boiling point.
    /// </summary>
    [ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
    public class XTypeListLocalizer : IValueConverter
    {

        /// <summary>
        /// Returned when the input is not a list or holds a null item; it lists all three x types
        /// in the same order as the helper's list.
        /// </summary>
        private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper> {
            new ObjectWrapper(VALVARIAPlotResource.McXType_CarbonNumber),
            new ObjectWrapper(VALVARIAPlotResource.McXType_NormalBoilingPoint),
            new ObjectWrapper(VALVARIAPlotResource.McXType_StandardLiquidDensity)
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                List<ObjectWrapper> cvtRes = new List<ObjectWrapper>();
                var enumerable = value as List<ObjectWrapper>;
                foreach (ObjectWrapper obj in enumerable)
                {
                    if(obj.DisplayName == VALVARIAPlotResource.McXType_NormalBoilingPoint)
                    {
                        cvtRes.Add(new ObjectWrapper(VALVARIAPlotResource.McXType_NormalBoilingPoint));
                    }
                else if(obj.DisplayName == VALVARIAPlotResource.McXType_StandardLiquidDensity)
                    {
                        cvtRes.Add(new ObjectWrapper(VALVARIAPlotResource.McXType_StandardLiquidDensity));
                    }
                    else
                    {
                        cvtRes.Add(new ObjectWrapper(VALVARIAPlotResource.McXType_CarbonNumber));
                    }
                }
                return cvtRes;
            }
            catch
            {
                return DefualtRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, like the source list localizer.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps a single x type wrapper for the x type converter; every fallback here is a carbon
    /// number wrapper.
    /// </summary>
    [ValueConversion(typeof(ObjectWrapper), typeof(ObjectWrapper))]
    public class SelectedMCXTypeLocalizer : IValueConverter
    {
        private ObjectWrapper DefCvtRes = new ObjectWrapper(VALVARIAPlotResource.McXType_CarbonNumber);
        private ObjectWrapper DefCvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McXType_CarbonNumber);
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Null maps to null; only Convert checks for it.
                if (value == null) return null;
                ObjectWrapper xTypeObj = value as ObjectWrapper;
                ObjectWrapper cvtRes = null;
                if (String.Equals(xTypeObj.DisplayName, VALVARIAPlotResource.McXType_CarbonNumber))
                {
                    cvtRes = new ObjectWrapper(VALVARIAPlotResource.McXType_CarbonNumber);
                }
                else if (String.Equals(xTypeObj.DisplayName, VALVARIAPlotResource.McXType_NormalBoilingPoint))
                {
                    cvtRes = new ObjectWrapper(VALVARIAPlotResource.McXType_NormalBoilingPoint);
                }
                else if (String.Equals(xTypeObj.DisplayName, VALVARIAPlotResource.McXType_StandardLiquidDensity))
                {
                    cvtRes = new ObjectWrapper(VALVARIAPlotResource.McXType_StandardLiquidDensity);
                }
            else
                {
                    // Unmatched text gets the back-direction default, which carries the same
                    // carbon number text as DefCvtRes, so the result looks the same either way.
                    cvtRes = DefCvtBackRes;
                }
                return cvtRes;
            }
            catch
            {
                return DefCvtRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // With no null check, a null or non-wrapper value throws at DisplayName and ends
                // in the catch with the carbon number fallback.
                ObjectWrapper cvtBackRes = null;
                ObjectWrapper targetObj = value as ObjectWrapper;
                if (targetObj.DisplayName == VALVARIAPlotResource.McXType_CarbonNumber)
                {
                    cvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McXType_CarbonNumber);
                }
                else if (targetObj.DisplayName == VALVARIAPlotResource.McXType_NormalBoilingPoint)
                {
                    cvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McXType_NormalBoilingPoint);
                }
                else if (targetObj.DisplayName == VALVARIAPlotResource.McXType_StandardLiquidDensity)
                {
                    cvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McXType_StandardLiquidDensity);
                }
                else
                {
                    cvtBackRes = DefCvtBackRes;
                }
                return cvtBackRes;
            }
            catch
            {
                return DefCvtBackRes;
            }

        }
    }


    #endregion



}
