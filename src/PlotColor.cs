/*
 * Stores plot colors for three groups of series (input, calc and curve) in string-keyed
 * dictionaries, plus one guide-point color, and answers lookups by DataSeriesType.
 * UpdateColor4Type adds or overwrites an entry, and GetColor4Type reads it back, falling back to
 * Colors.Transparent. IsExistColor4Type treats a missing entry and a Transparent entry the same
 * way, as no color. IsExistColor checks whether a given color is already used anywhere. The
 * dictionaries have public setters, so callers can swap or share them; only IsExistColor checks
 * them for null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Media;

namespace BelneLia.TorroRex.PlotScreen
{
    public class PlotColor
    {
        public static string INPUT_STRING = "INPUT";
        public static string CALC_STRING = "CALC";
        public static string CURVE_STRING = "CURVE";
        public static string GRAPH_GUIDEPOINTS = "GUIDE";

        /// <summary>
        /// Input-series colors keyed by parameter string. The setter replaces the whole dictionary
        /// and may store null, which IsExistColor skips but the per-type methods would dereference.
        /// </summary>
        private Dictionary<string, Color> _InputColorDict = new Dictionary<string, Color>();
        public Dictionary<string, Color> InputColorDict
        {
            get { return _InputColorDict; }
            set { _InputColorDict = value; }
        }

        private Dictionary<string, Color> _CalcColorDict = new Dictionary<string, Color>();

        public Dictionary<string, Color> CalcColorDict
        {
            get { return _CalcColorDict; }
            set { _CalcColorDict = value; }
        }

        private Dictionary<string, Color> _CurveColorDict = new Dictionary<string, Color>();

        public Dictionary<string, Color> CurveColorDict
        {
            get { return _CurveColorDict; }
            set { _CurveColorDict = value; }
        }

        /// <summary>
        /// Color.FromRgb gives full alpha, so the guide color starts as opaque black.
        /// IsExistColor(Colors.Black) is therefore true even when all three dictionaries are empty.
        /// </summary>
        private Color _GuidePointsColor = Color.FromRgb(0, 0, 0);
        public Color GuidPointsColor
        {
            get { return _GuidePointsColor; }
            set { _GuidePointsColor = value; }
        }

        #region public method
        /// <summary>
        /// Returns true if clr equals the guide color or any stored value, using Color equality
        /// across all channels. Each break leaves only its own loop, so later dictionaries are
        /// still scanned. Result is never reset to false once it is true, so the outcome does not
        /// depend on which group matched.
        /// </summary>
        public bool IsExistColor(Color clr)
        {
            bool result = false;
            if (clr == GuidPointsColor)
            {
                result = true;
            }
            if (InputColorDict != null && InputColorDict.Count > 0)
            {
                foreach (var item in InputColorDict)
                {
                    var temp = item.Value;
                    if (item.Value == clr)
                    {
                        result = true;
                        break;
                    }
                }
            }

            if (CalcColorDict != null && CalcColorDict.Count > 0)
            {
                foreach (var item in CalcColorDict)
                {
                    var temp = item.Value;
                    if (item.Value == clr)
                    {
                        result = true;
                        break;
                    }
                }
            }

            if (CurveColorDict != null && CurveColorDict.Count > 0)
            {
                foreach (var item in CurveColorDict)
                {
                    var temp = item.Value;
                    if (item.Value == clr)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Transparent is the "no color" marker, so a key explicitly set to Transparent reports
        /// false, the same as a missing key. For input, calc and curve, parameterString must be
        /// non-null, because Dictionary.ContainsKey throws ArgumentNullException on a null key.
        /// Guide always reports true, and any other enum value reports false.
        /// </summary>
        public bool IsExistColor4Type(DataSeriesType dst, string parameterString = null)
        {
            bool result = false;
            switch (dst)
            {
                case DataSeriesType.input:
                    if (InputColorDict.ContainsKey(parameterString))
                    {
                        if (InputColorDict[parameterString] == Colors.Transparent)
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case DataSeriesType.clac:
                    if (CalcColorDict.ContainsKey(parameterString))
                    {
                        if (CalcColorDict[parameterString] == Colors.Transparent)
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case DataSeriesType.curve:
                    if (CurveColorDict.ContainsKey(parameterString))
                    {
                        if (CurveColorDict[parameterString] == Colors.Transparent)
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case DataSeriesType.guide:
                    result = true;
                    break;
                default:
                    break;
            };
            return result;
        }

        /// <summary>
        /// A null or empty parameterString makes every branch a no-op, so nothing is stored without
        /// a key. An existing key is overwritten rather than duplicated. Storing Colors.Transparent
        /// keeps the key but makes IsExistColor4Type report false for it.
        /// </summary>
        public void UpdateColor4Type(DataSeriesType dst, Color clr, string parameterString = null)
        {
            switch (dst)
            {
                case DataSeriesType.input:
                    if (!String.IsNullOrEmpty(parameterString))
                    {
                        if (InputColorDict.ContainsKey(parameterString))
                        {
                            InputColorDict[parameterString] = clr;
                        }
                        else
                        {
                            // This branch runs only when the key is absent, so Add cannot throw
                            // for a duplicate key.
                            InputColorDict.Add(parameterString, clr);
                        }
                    }
                    break;
                case DataSeriesType.clac:
                    if (!String.IsNullOrEmpty(parameterString))
                    {
                        if (CalcColorDict.ContainsKey(parameterString))
                        {
                            CalcColorDict[parameterString] = clr;
                        }
                        else
                        {
                            CalcColorDict.Add(parameterString, clr);
                        }
                    }
                    break;
                case DataSeriesType.curve:
                    if (!String.IsNullOrEmpty(parameterString))
                    {
                        if (CurveColorDict.ContainsKey(parameterString))
                        {
                            CurveColorDict[parameterString] = clr;
                        }
                        else
                        {
                            CurveColorDict.Add(parameterString, clr);
                        }
                    }
                    break;
                case DataSeriesType.guide:
                    // The guide color is a single value and the key is never stored, yet a
                    // non-empty parameterString is still required. For example,
                    // UpdateColor4Type(DataSeriesType.guide, Colors.Red) with no key leaves the
                    // guide color unchanged.
                    if (!String.IsNullOrEmpty(parameterString))
                    {
                        GuidPointsColor = clr;
                    }
                    break;
                default:
                    break;
            };
        }

        /// <summary>
        /// Starts from Colors.Transparent, so an unknown key or an unmatched enum value returns
        /// Transparent. Callers cannot tell a missing key from a stored Transparent, which matches
        /// how IsExistColor4Type treats both. A null parameterString throws for input, calc and
        /// curve, but not for guide, which ignores the key.
        /// </summary>
        public Color GetColor4Type(DataSeriesType dst, string parameterString = null)
        {
            Color clr = Colors.Transparent;
            switch (dst)
            {
                case DataSeriesType.input:
                    if (InputColorDict.ContainsKey(parameterString))
                    {
                        clr = InputColorDict[parameterString];
                    }
                    break;
                case DataSeriesType.clac:
                    if (CalcColorDict.ContainsKey(parameterString))
                    {
                        clr = CalcColorDict[parameterString];
                    }
                    break;
                case DataSeriesType.curve:
                    if (CurveColorDict.ContainsKey(parameterString))
                    {
                        clr = CurveColorDict[parameterString];
                    }
                    break;
                case DataSeriesType.guide:
                    clr = GuidPointsColor;
                    break;
                default:
                    break;
            };
            return clr;
        }
        #endregion
    }
}
