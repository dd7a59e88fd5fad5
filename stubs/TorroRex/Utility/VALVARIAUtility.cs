// Stand-in for the host's utility helpers: VALVARIAUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.Controls.Plot;
using Unity;

namespace BelneLia.TorroRex.Utility
{
    public static class VALVARIAUtility
    {
        private static readonly Regex DataIndexPattern = new Regex(@"^\[(\d+)\]$");

        private static readonly Regex PrintfPattern = new Regex(@"^%([-+0]*)(\d*)(?:\.(\d+))?([fFeEgGdi])$");

        public static IValvariaUnitValue GetCurrentUnitFromCase(IValvariaCase valvariaCase, string dimension)
        {
            if (valvariaCase == null || valvariaCase.CurrentUnits == null)
            {
                return null;
            }
            return valvariaCase.CurrentUnits.GetUnitValueForDimension(dimension);
        }

        public static int GetDataIndexFromString(string propertyName)
        {
            Match match = DataIndexPattern.Match(propertyName ?? string.Empty);
            int index;
            if (match.Success && int.TryParse(match.Groups[1].Value, out index))
            {
                return index;
            }
            return -1;
        }

        public static string GetPropertyValueFormat(IValvariaProperty property)
        {
            return string.IsNullOrEmpty(property.ValueFormat) ? "%.4f" : property.ValueFormat;
        }

        public static object GetFormatDisplayValue(double value, string format)
        {
            Match match = PrintfPattern.Match(format ?? string.Empty);
            if (!match.Success)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            string flags = match.Groups[1].Value;
            int width = match.Groups[2].Length > 0 ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
            int precision = match.Groups[3].Length > 0 ? int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture) : 6;
            char conversion = match.Groups[4].Value[0];

            string text;
            switch (conversion)
            {
                case 'e':
                case 'E':
                    text = value.ToString("0." + new string('0', precision) + conversion + "+00", CultureInfo.CurrentCulture);
                    break;
                case 'g':
                case 'G':
                    text = value.ToString("G" + Math.Max(precision, 1), CultureInfo.CurrentCulture);
                    break;
                case 'd':
                case 'i':
                    text = Math.Round(value).ToString("F0", CultureInfo.CurrentCulture);
                    break;
                default:
                    text = value.ToString("F" + precision, CultureInfo.CurrentCulture);
                    break;
            }

            if (flags.Contains("+") && value >= 0)
            {
                text = "+" + text;
            }
            if (text.Length < width)
            {
                if (flags.Contains("-"))
                {
                    text = text.PadRight(width);
                }
                else if (flags.Contains("0"))
                {
                    int signLength = text.StartsWith("-") || text.StartsWith("+") ? 1 : 0;
                    text = text.Substring(0, signLength) + new string('0', width - text.Length) + text.Substring(signLength);
                }
                else
                {
                    text = text.PadLeft(width);
                }
            }
            return text;
        }

        public static IValvariaViewModel FindCutCrudesViewModel(IUnityContainer container, string pimsBranch)
        {
            // The host registers the cut-crudes view model of a PIMS branch under this name followed by the branch.
            string name = "VALVARIACutCrudesViewModel" + pimsBranch;
            if (container == null || !container.IsRegistered<IValvariaViewModel>(name))
            {
                return null;
            }
            return container.Resolve<IValvariaViewModel>(name);
        }

        public static IDataSeries CreateDataSeries(IUnityContainer container, Graph graph)
        {
            return graph.NewDataSeries();
        }

        public static bool ComparePropertyInstance(IValvariaPropertyInstance first, IValvariaPropertyInstance second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null || first.Property == null || second.Property == null)
            {
                return false;
            }
            return string.Equals(first.Property.Name, second.Property.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(first.Description, second.Description, StringComparison.Ordinal);
        }

        public static List<PlotProperty> ParameterConvertToPlotProperty(List<VALVARIAPropertyParameter> parameters)
        {
            List<PlotProperty> properties = new List<PlotProperty>();
            if (parameters == null)
            {
                return properties;
            }
            foreach (VALVARIAPropertyParameter parameter in parameters)
            {
                if (parameter == null)
                {
                    continue;
                }
                PlotProperty property = new PlotProperty();
                property.Group = parameter.Group;
                property.Property = parameter.PropertyName;
                property.Unit = parameter.UnitValue;
                property.ParaName = parameter.ParameterName;
                property.ParaValue = parameter.ParameterValue == null ? null : parameter.ParameterValue.ToString();
                property.ParaUnitValue = parameter.ParameterUnitValue;
                property.DimensionName = parameter.DimensionName;
                property.Method = parameter.Method;
                properties.Add(property);
            }
            return properties;
        }
    }
}
