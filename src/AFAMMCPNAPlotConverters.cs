/*
 * WPF value converters that rebuild the plot's Y-format and Y-basis selections as new
 * ObjectWrapper instances whose display names come from VALVARIAPlotResource. The two list
 * converters map every item of a bound list onto a known resource name. The two selected-item
 * converters map a single wrapper in both directions. Where a conversion runs inside a try, a
 * failed cast or DisplayName access is not rethrown: the converter returns its own default
 * instead, Differential for format and Mole for basis. The list converters are one-way and throw
 * NotSupportedException from ConvertBack.
 */
using BelneLia.TorroRex.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace BelneLia.TorroRex.PlotScreen
{
	[ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
	public class YFormatListLocalizer : IValueConverter
	{
		/// <summary>
		/// Returned as the same list instance on every failed Convert, for example when value is
		/// null or is not a List&lt;ObjectWrapper&gt;.
		/// </summary>
		private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper>()
		{
			new ObjectWrapper(VALVARIAPlotResource.McYFormat_Differential),
			new ObjectWrapper(VALVARIAPlotResource.McYFormat_Integral)
		};
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				List<ObjectWrapper> rtList = new List<ObjectWrapper>();
				List<ObjectWrapper> listValue = (List<ObjectWrapper>)value;
				// Anything that is not exactly the Integral name, including a null DisplayName,
				// becomes Differential, so an input of [Integral, "x"] yields [Integral,
				// Differential] and the output keeps the input's length.
				foreach (var v in listValue)
				{
					if (v.DisplayName == VALVARIAPlotResource.McYFormat_Integral)
					{
						rtList.Add(new ObjectWrapper(VALVARIAPlotResource.McYFormat_Integral));
						continue;
					}
					rtList.Add(new ObjectWrapper(VALVARIAPlotResource.McYFormat_Differential));
				}
				return rtList;
			}
			catch
			{
				return DefualtRes;
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}


	[ValueConversion(typeof(ObjectWrapper), typeof(ObjectWrapper))]
	public class SelectedMCYFormatLocalizer : IValueConverter
	{
		/// <summary>
		/// Both defaults are Differential; the same instance is returned for unmatched names and
		/// for any exception.
		/// </summary>
		private ObjectWrapper DefCvtRes         = new ObjectWrapper(VALVARIAPlotResource.McYFormat_Differential);
		private ObjectWrapper DefCvtBackRes     = new ObjectWrapper(VALVARIAPlotResource.McYFormat_Differential);
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// A null binding value passes through as null rather than the default.
				if (value == null)
				{
					return null;
				}
				// If value is not an ObjectWrapper, the as-cast gives null and the DisplayName
				// access below throws, which lands in the catch and returns DefCvtRes.
				ObjectWrapper objValue = value as ObjectWrapper;
				ObjectWrapper logResult = null;

				if (string.Equals(objValue.DisplayName, VALVARIAPlotResource.McYFormat_Differential))
				{
					logResult = new ObjectWrapper(VALVARIAPlotResource.McYFormat_Differential);
				}
				else if (string.Equals(objValue.DisplayName, VALVARIAPlotResource.McYFormat_Integral))
				{
					logResult = new ObjectWrapper(VALVARIAPlotResource.McYFormat_Integral);
				}
				else
				{
					logResult = DefCvtRes;
				};

				return logResult;
			}
			catch {         return DefCvtRes; }
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				ObjectWrapper logResult = null;
				// Unlike Convert there is no null check here, so a null value also reaches the
				// catch and yields DefCvtBackRes.
				ObjectWrapper wrapperObject = value as ObjectWrapper;
				
				if (wrapperObject.DisplayName== VALVARIAPlotResource.McYFormat_Differential)
				{
					logResult =  new ObjectWrapper(VALVARIAPlotResource.McYFormat_Differential);
				}
				else if (wrapperObject.DisplayName == VALVARIAPlotResource.McYFormat_Integral)
				{
					logResult = new ObjectWrapper(VALVARIAPlotResource.McYFormat_Integral);
				}
				else
				{
					logResult = DefCvtBackRes;
				};

				return logResult;
			}
			catch { return DefCvtBackRes; }
		}
	}


	[ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
	public class YBasisListLocalizer : IValueConverter
	{
		private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper>()
		{
			new ObjectWrapper(VALVARIAPlotResource.McYBasis_Mole),
			new ObjectWrapper(VALVARIAPlotResource.McYBasis_Mass),
			new ObjectWrapper(VALVARIAPlotResource.McYBasis_Volume)
		};
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				List<ObjectWrapper> rtList = new List<ObjectWrapper>();
				List<ObjectWrapper> listValue = (List<ObjectWrapper>)value;
				// Mass and Volume are kept and every other name falls to Mole, so [Volume, "kg",
				// Mass] becomes [Volume, Mole, Mass].
				foreach (var v in listValue)
				{
					if (v.DisplayName == VALVARIAPlotResource.McYBasis_Mass)
					{
						rtList.Add(new ObjectWrapper(VALVARIAPlotResource.McYBasis_Mass));
						continue;
					}
					else if(v.DisplayName == VALVARIAPlotResource.McYBasis_Volume)
					{
						rtList.Add(new ObjectWrapper(VALVARIAPlotResource.McYBasis_Volume));
						continue;
					}
                    else
                    {
						rtList.Add(new ObjectWrapper(VALVARIAPlotResource.McYBasis_Mole));
					}

				}
				return rtList;
			}
			catch
			{
				return DefualtRes;
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}


    [ValueConversion(typeof(ObjectWrapper), typeof(ObjectWrapper))]
    public class SelectedMCYBasisLocalizer : IValueConverter
    {
        private ObjectWrapper DefCvtRes = new ObjectWrapper(VALVARIAPlotResource.McYBasis_Mole);
        private ObjectWrapper DefCvtBackRes = new ObjectWrapper(VALVARIAPlotResource.McYBasis_Mole);
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return null;
                }
                ObjectWrapper objValue = value as ObjectWrapper;
                ObjectWrapper logResult = null;

                // Any non-empty display name is copied into a new wrapper without checking it
                // against the basis resources; only null or empty names fall back to Mole.
                if (!string.IsNullOrEmpty(objValue.DisplayName))
                {
                    logResult = new ObjectWrapper(objValue.DisplayName);
                }
                else
                {
                    logResult = DefCvtRes;
                };

                return logResult;
            }
            catch { return DefCvtRes; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ObjectWrapper logResult = null;
                // A null or non-wrapper value makes the DisplayName access throw, and the catch
                // returns the Mole default.
                ObjectWrapper wrapperObject = value as ObjectWrapper;

                if (!string.IsNullOrEmpty(wrapperObject.DisplayName))
                {
                    logResult = new ObjectWrapper(wrapperObject.DisplayName);
                }
                else
                {
                    logResult = DefCvtBackRes;
                };

                return logResult;
            }
            catch { return DefCvtBackRes; }
        }
    }
}
