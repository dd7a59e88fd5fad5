/*
 * Maps PNA property names to each other and to plot colors. The three-entry general, by-volume and
 * by-weight lists share one position order, as do the eight-entry display and hyphenated sub-class
 * lists. A name's index in one list picks the matching entry in another list or in a color list.
 * The neighbour lookups instead walk the list order, and the lower lookup skips classes that are
 * missing or unchecked. MCPNA_DS_Tag bundles an assay with a data series name and an input-data
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BelneLia.TorroRex.PlotScreen
{
    public class MCPNA_VMDataHelper
    {
        /// <summary>
        /// Each get builds a new list, so a caller can change the returned list without affecting
        /// later lookups. Its order is the index shared with VolPropertyList, WtPropertyList and
        /// TotalPNAPredefinedColors.
        /// </summary>
        public List<string> GeneralPNAPropertyList
        {
            get
            {
                return new List<string>
                {
                   "Aromatics",
                   "Naphthenes",
                   "Paraffins"
                };
            }
        }
        public List<string> VolPropertyList
        {
            get
            {
                return new List<string> { "AromByVol", "NaphthenesByVol", "ParaffinsByVol" };
            }
        }
        public List<string> WtPropertyList
        {
            get
            {
                return new List<string> { "AromByWt", "NaphthenesByWt", "ParaffinsByWt" };
            }
        }
        /// <summary>
        /// Finds prop's position in the volume or weight list and returns the general name at that
        /// position. For example, "NaphthenesByWt" is index 1 in WtPropertyList and gives
        /// "Naphthenes". A name in neither list leaves idx at -1 and returns null instead of
        /// indexing.
        /// </summary>
        public string GetGeneralPropertyNameByVolOrWtProperty(string prop)
        {
            int idx = -1;
            if (VolPropertyList.Contains(prop))
            {
                idx = VolPropertyList.IndexOf(prop);
            }
            if (WtPropertyList.Contains(prop))
            {
                idx = WtPropertyList.IndexOf(prop);
            }

            if (idx == -1)
            {
                return null;
            }
            return GeneralPNAPropertyList[idx];
        }

        /// <summary>
        /// Predefined colors for Total PNA plots
        /// </summary>
        private List<Color> _TotalPNAPredefinedColors = new List<Color> { System.Windows.Media.Colors.OliveDrab, 
                                                                          System.Windows.Media.Colors.IndianRed, 
                                                                          System.Windows.Media.Colors.SteelBlue };
        /// <summary>
        /// Returns the field itself rather than a new list, so a change a caller makes here alters
        /// the colors every later GetColorByTotalPNAName call reads.
        /// </summary>
        public List<Color> TotalPNAPredefinedColors
        {
            get { return _TotalPNAPredefinedColors; }
        }

        /// <summary>
        /// Get Color By Total PNA Name
        /// </summary>
        public Color GetColorByTotalPNAName(string TotalPNAName)
        {
            // Volume, weight and general names all map by position to the same three colors, so
            // "AromByVol", "AromByWt" and "Aromatics" each get OliveDrab. Unknown names, null
            // included, fall through to Black.
            if (VolPropertyList.Contains(TotalPNAName))
            {
                return TotalPNAPredefinedColors[VolPropertyList.IndexOf(TotalPNAName)];
            }
            if (WtPropertyList.Contains(TotalPNAName))
            {
                return TotalPNAPredefinedColors[WtPropertyList.IndexOf(TotalPNAName)];
            }
            if (GeneralPNAPropertyList.Contains(TotalPNAName))
            {
                return TotalPNAPredefinedColors[GeneralPNAPropertyList.IndexOf(TotalPNAName)];
            }
            return System.Windows.Media.Colors.Black;
        }

        /// <summary>
        /// Gives a three-state answer: null for a null, empty or unrecognised name, true for a
        /// volume name and false for a weight name. This lets callers tell "not a basis property"
        /// apart from "by weight".
        /// </summary>
        public bool? IsByVolume(string prop)
        {
            if (string.IsNullOrEmpty(prop) || (!VolPropertyList.Contains(prop) && !WtPropertyList.Contains(prop)))
            {
                return null;
            }

            if (VolPropertyList.Contains(prop))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Accepts only the six volume and weight names; general names such as "Aromatics" and all
        /// sub-class names return false.
        /// </summary>
        public bool IsQualifiedProperty(string prop)
        {
            if (VolPropertyList.Contains(prop) || WtPropertyList.Contains(prop))
            {
                return true;
            }
            return false;
        }

        #region Sub Class
        /// <summary>
        /// Sub Class PNA properties
        /// </summary>
        public List<string> SubClassPNAPropList
        {
            get
            {
                return new List<string>
            {
                "Other polynuclear aromatics",
                "Trinuclear aromatics",
                "Dinuclear aromatics",
                "Mono aromatics",
                "Poly naphthenes",
                "Mono naphthenes",
                "Iso-paraffins",
                "Normal paraffins"
            };
            }
        }

        /// <summary>
        /// Gives the hyphenated name at the same index, e.g. "Mono naphthenes" (index 5) gives
        /// "Mono-Naphthenes". Prop must be in SubClassPNAPropList; otherwise IndexOf returns -1 and
        /// the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public string SubClassPNAGetEngineUsePropName(string Prop)
        {
            var idx = SubClassPNAPropList.IndexOf(Prop);
            return SubClassPNAPropList_EngineUse[idx];
        }

        public List<string> SubClassPNAPropList_EngineUse
        {
            get
            {
                return new List<string>
            {
                "Other-Polynuclear-Aromatics",
                "Trinuclear-Aromatics",
                "Dinuclear-Aromatics",
                "Mono-Aromatics",
                "Poly-Naphthenes",
                "Mono-Naphthenes",
                "Iso-Paraffins",
                "Normal-Paraffins"
            };
            }
        }

        /// <summary>
        /// Eight colors, one per sub-class position; the fifth and seventh are built from explicit
        /// opaque RGB values instead of named colors.
        /// </summary>
        private List<Color> _subClassPredefinedColors = new List<Color> { System.Windows.Media.Colors.Green,
                                                                          System.Windows.Media.Colors.Lime,
                                                                          System.Windows.Media.Colors.Wheat,
                                                                          System.Windows.Media.Colors.YellowGreen,
                                                                          new Color() {R = 131, G = 52, B = 52, A = 255},
                                                                          System.Windows.Media.Colors.Plum,
                                                                          new Color() {R = 28, G = 67, B = 115, A = 255},
                                                                          System.Windows.Media.Colors.CornflowerBlue };
        public List<Color> subClassPredefinedColors
        {
            get { return _subClassPredefinedColors; }
        }

        /// <summary>
        /// Get Color By Sub Class Name
        /// </summary>
        public Color GetColorBySubClassName(string subClassName)
        {
            // The display and hyphenated spellings resolve to the same index, so "Iso-paraffins"
            // and "Iso-Paraffins" both return the seventh color; anything else gives Black.
            if (SubClassPNAPropList.Contains(subClassName))
            {
                return subClassPredefinedColors[SubClassPNAPropList.IndexOf(subClassName)];
            }
            if (SubClassPNAPropList_EngineUse.Contains(subClassName))
            {
                return subClassPredefinedColors[SubClassPNAPropList_EngineUse.IndexOf(subClassName)];
            }
            return System.Windows.Media.Colors.Black;
        }

        /// <summary>
        /// Returns the sub-class just before Prop, e.g. "Mono aromatics" gives "Dinuclear
        /// aromatics". The First() test keeps the first entry from reading index -1. Unlike
        /// GetLowerPropertyName, this ignores which classes are checked.
        /// </summary>
        public string GetUpperPropertyName(string Prop)
        {
            if (SubClassPNAPropList.Contains(Prop) && SubClassPNAPropList.First() != Prop)
            {
                return SubClassPNAPropList[SubClassPNAPropList.IndexOf(Prop) - 1];
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest following entry whose PNAClass, matched by exact Name, exists and is
        /// checked. It searches the general list when isTotalPNA is true and the sub-class list
        /// otherwise. Prop itself need not be checked; the last entry, unknown names and a run with
        /// no checked follower all give null.
        /// </summary>
        public string GetLowerPropertyName(string Prop, bool isTotalPNA, System.Collections.ObjectModel.ObservableCollection<PNAClass> classes)
        {
            if (isTotalPNA)
            {
                if (GeneralPNAPropertyList.Contains(Prop) && GeneralPNAPropertyList.Last() != Prop)
                {
                    // Every entry after Prop is tested in order: from "Aromatics" it checks
                    // "Naphthenes", then "Paraffins".
                    for (int idx = GeneralPNAPropertyList.IndexOf(Prop) + 1; idx < GeneralPNAPropertyList.Count; idx++)
                    {
                        var lower = GeneralPNAPropertyList[idx];
                        var item = classes.FirstOrDefault(c => c.Name == lower);
                        if (item != null && item.IsChecked)
                        {
                            return lower;
                        }
                    }
                }
                return null;
            }
            else
            {
                if (SubClassPNAPropList.Contains(Prop) && SubClassPNAPropList.Last() != Prop)
                {
                    // For example, from "Poly naphthenes" with "Mono naphthenes" unchecked, the
                    // walk goes on to "Iso-paraffins".
                    for (int idx = SubClassPNAPropList.IndexOf(Prop) + 1; idx < SubClassPNAPropList.Count; idx++)
                    {
                        var lower = SubClassPNAPropList[idx];
                        var item = classes.FirstOrDefault(c => c.Name == lower);
                        if (item != null && item.IsChecked)
                        {
                            return lower;
                        }
                    }
                }
                return null;
            }
        }

        #endregion
    }
    /// <summary>
    /// colorparam is a public field that neither constructor sets, so it keeps its default until
    /// assigned elsewhere.
    /// </summary>
    public class MCPNA_DS_Tag
    {
        public ParamForColorsAutoAssigned colorparam;

        /// <summary>
        /// This form marks the series as not input data.
        /// </summary>
        public MCPNA_DS_Tag(Infrastructure.IValvariaAssay assay, string dataSeriesName)
        {
            Assay = assay;
            DataSeriesName = dataSeriesName;
            IsInputData = false;
        }
        public MCPNA_DS_Tag(Infrastructure.IValvariaAssay assay, string dataSeriesName, bool isInputdata)
        {
            Assay = assay;
            DataSeriesName = dataSeriesName;
            IsInputData = isInputdata;
        }
        public Infrastructure.IValvariaAssay Assay { get; set; }
        public string DataSeriesName { get; set; }
        public bool IsInputData { get; set; }
    }
}
