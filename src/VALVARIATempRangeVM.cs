/*
 * Holds a plot temperature range for editing as one grid row of two text cells, min then max, with
 * a selectable temperature unit. The constructor resolves the unit table and property list,
 * converts any previous range into the case's current temperature unit, picks the display unit
 * (falling back to "C") and calls BuildData. BuildData and Restore rebuild Table over RawData and
 * recompute EnableOK. Backup snapshots the row and unit into _bkpTempRange, which Restore rolls
 * back to and IsTempRangeUpdated compares against. ValidateInputValue rewrites the cells in place
 * and returns a message for each cell.
 */
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BelneLia.TorroRex.PlotScreen
{
    #region VALVARIATempRangeVM
    /// <summary>
    /// After the constructor's BuildData, RawData holds one record, so IsTempRangeUpdated,
    /// TemperatureRange, Backup and ValidateInputValue can read it with First(); they would throw
    /// if it were ever emptied without being refilled.
    /// </summary>
    public class VALVARIATempRangeVM : VALVARIABasicViewModel, INotifyPropertyChanged
    {
        #region Public properties
        /// <summary>
        /// The class changes CutUnit.Unit on this same instance rather than replacing it, and
        /// CreateBindingFields puts this instance into the column tag, so the columns see each unit
        /// change.
        /// </summary>
        public ComponentPropertyValueAndUnit CutUnit
        {
            get
            {
                return _cutUnit;
            }
            set
            {
                _cutUnit = value;
                OnPropertyChanged("CutUnit");
            }
        }

        private IValvariaUnitTable _UnitTable;
        public IValvariaUnitTable UnitTable
        {
            get
            {
                return _UnitTable;
            }
            set
            {
                // Only a different reference is stored, and no change notification is raised.
                if (_UnitTable != value)
                {
                    _UnitTable = value;
                }
            }
        }

        /// <summary>
        /// PropertyGroups is a separate list filled once in the constructor from the resolved group
        /// list, so later changes to that group list do not appear here.
        /// </summary>
        public List<IValvariaPropertyGroup> PropertyGroups;
        public IValvariaPropertyList PropertyList;

        public List<string> UnitList
        {
            get
            {
                return _UnitList;
            }
            set { _UnitList = value; }
        }

        /// <summary>
        /// Compares the current row and unit against the snapshot taken by Backup; it returns false
        /// only when the unit matches and both reformatted values equal the snapshot's text.
        /// </summary>
        public bool IsTempRangeUpdated
        {
            get
            {
                bool result = true;
                PlotTemperatureRange ptr = new PlotTemperatureRange();

                // A unit change alone counts as an update, whatever the values are.
                if (!string.Equals(CutUnit.Unit, _bkpTempRange.Unit))
                {
                    return true;
                }

                double dmin;
                double dmax;
                // Both cells must parse for ptr to get them, written in double.ToString form; for
                // example, cells "100" and "350" against a snapshot of "100" and "350" in the same
                // unit give false.
                if (double.TryParse(RawData.DataRecords.First().DataColumns[0].ToString(), out dmin) && double.TryParse(RawData.DataRecords.First().DataColumns[1].ToString(), out dmax))
                {
                    ptr.Min = dmin.ToString();
                    ptr.Max = dmax.ToString();
                }

                if (ptr.Min == _bkpTempRange.Min && ptr.Max == _bkpTempRange.Max)
                {
                    return false;
                }

                return result;
            }
        }

        /// <summary>
        /// Builds a new range object on every read from the trimmed cell text and the current unit;
        /// a cell may hold the markers "IBP" or "FBP" rather than a number.
        /// </summary>
        public PlotTemperatureRange TemperatureRange
        {
            get
            {
                PlotTemperatureRange ptr = new PlotTemperatureRange();
                ptr.Min = RawData.DataRecords.First().DataColumns[0].ToString().Trim();
                ptr.Max = RawData.DataRecords.First().DataColumns[1].ToString().Trim();
                ptr.Unit = CutUnit.Unit;

                return ptr;
            }
        }

        /// <summary>
        /// Set by RefreshEnableOK after each rebuild or restore.
        /// </summary>
        public bool EnableOK
        {
            get
            {
                return _EnableOK;
            }
            set
            {
                _EnableOK = value;
                OnPropertyChanged("EnableOK");
            }
        }
        #endregion

        /// <summary>
        /// Temperature Range for plot
        /// </summary>
        #region Datasource

        public DataTable Table
        {
            get
            {
                return _table;
            }
            private set
            {
                _table = value;
                OnPropertyChanged("Table");
            }
        }
        /// <summary>
        /// Its DataRecords list is reused as the grid's ItemsSource on every rebuild, because the
        /// code clears and refills it rather than replacing it, and the TwoWay columns write edits
        /// back into those records.
        /// </summary>
        public VALVARIADataCollection RawData
        {
            get
            {
                return _rawData;
            }
            private set
            {
                _rawData = value;
                OnPropertyChanged("RawData");
            }
        }

        #endregion

        #region Private fields
        private DataTable _table;
        private ComponentPropertyValueAndUnit _cutUnit = new ComponentPropertyValueAndUnit();
        private List<string> _UnitList = new List<string>();
        private PlotTemperatureRange _bkpTempRange = new PlotTemperatureRange();
        private bool _EnableOK = true;
        private VALVARIADataCollection _rawData = new VALVARIADataCollection();
        public bool NeedToRestore;

        /// <summary>
        /// Used once by the next BuildBindingData, which clears it, so later rebuilds fall back to
        /// the predefined range unless UpdateUnitAndPreviousTemperatureRange supplies a new one.
        /// </summary>
        private PlotTemperatureRange _PreviousTemperatureRange;
        #endregion

        #region Constructor
        public VALVARIATempRangeVM(VALVARIAPlotParentViewModel VM, PlotTemperatureRange previoustemperaturerange)
        {
            UnitTable = VM.Container.Resolve<IValvariaUnitTable>();

            IValvariaPropertyGroupList GroupList = VM.Container.Resolve<IValvariaPropertyList>().GroupList;
            PropertyGroups = new List<IValvariaPropertyGroup>();
            foreach (IValvariaPropertyGroup tempIPG in GroupList.Groups)
            {
                PropertyGroups.Add(tempIPG);
            }

            PropertyList = VM.Container.Resolve<IValvariaPropertyList>();

            _PreviousTemperatureRange = previoustemperaturerange;

            // The unit currently set for temperature in the active case is the unit a previous
            // range is converted into.
            var curUnit = VM.Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            if (_PreviousTemperatureRange != null)
            {
                // If the previous unit name is not in the table, previousUnit is null, no
                // conversion happens, and the unit name is still replaced below.
                IValvariaUnitValue previousUnit = UnitTable.FindDimension("Temperature").FindValue(_PreviousTemperatureRange.Unit);
                double value;
                if (previousUnit != null && previousUnit.Name != curUnit.Name)
                {
                    // Values pass through SI: they are converted to SI from the old unit, then
                    // from SI to the current one. Cells that do not parse, such as "IBP", keep
                    // their text.
                    if (double.TryParse(_PreviousTemperatureRange.Min, out value))
                    {
                        _PreviousTemperatureRange.Min = curUnit.ConvertSIToThis(previousUnit.ConvertToSI(value)).ToString();
                    }
                    if (double.TryParse(_PreviousTemperatureRange.Max, out value))
                    {
                        _PreviousTemperatureRange.Max = curUnit.ConvertSIToThis(previousUnit.ConvertToSI(value)).ToString();
                    }
                }
                // This writes the range, converted to the case's current temperature unit, into the
                // caller's range object, which is the same instance tested below, so that unit is
                // chosen when it is in UnitList.
                _PreviousTemperatureRange.Unit = curUnit.Name;
            }
            // UnitList holds the name of every value in the temperature dimension and is the set
            // that CreateBindingFields checks unit names against.
            UnitList = new List<string>();
            foreach (IValvariaUnitValue uvCurr in UnitTable.FindDimension("Temperature").Values)
            {
                UnitList.Add(uvCurr.Name);
            }

            // A current unit name missing from UnitList, or no previous range at all, leads to
            // "C".
            if (previoustemperaturerange != null && UnitList.Contains(previoustemperaturerange.Unit))
            {
                CutUnit.Unit = previoustemperaturerange.Unit;
            }
            else
            {
                CutUnit.Unit = "C";
            }

            // BuildData runs CreateBindingFields, which makes the same unit choice again from
            // _PreviousTemperatureRange.
            BuildData();
        }

        /// <summary>
        /// Update data after unit conversion
        /// </summary>
        /// <param name="ptr"> The result of user convert</param>
        public void UpdateUnitAndPreviousTemperatureRange(PlotTemperatureRange ptr)
        {
            // CreateBindingFields overwrites this choice during BuildData, falling back to "C" if
            // ptr.Unit is empty or not in UnitList.
            CutUnit.Unit = ptr.Unit;
            // A copy is stored, so clearing or changing the stored range later leaves the caller's
            // object untouched.
            _PreviousTemperatureRange = new PlotTemperatureRange() { Min = ptr.Min, Max = ptr.Max, Unit = ptr.Unit };
            BuildData();
        }
        #endregion

        public override void BuildData()
        {
            // Table is replaced first, so EnableOK is then computed from the new row.
            Table = BuildBindingData();
            RefreshEnableOK();
        }
        #region  PlotTemperatureRange Screen
        public DataTable BuildBindingData()
        {

            // CreateBindingFields runs first because it sets CutUnit.Unit, which the column tag
            // carries.
            var tmpTable = new BindingDataTable(CreateBindingFields(_PreviousTemperatureRange != null ? _PreviousTemperatureRange.Unit : null));

            // Clearing before the add keeps exactly one record in the list.
            RawData.Clear();
            // Has previous Range
            if (_PreviousTemperatureRange != null)
            {
                VALVARIADataRecord ar = new VALVARIADataRecord();
                VALVARIADataTag tg = new VALVARIADataTag() { DataType = VALVARIADataColumnType.EditColumn, UnitTable = UnitTable };
                ar.Tag = tg;
                ar.DataColumns.Add(_PreviousTemperatureRange.Min);
                ar.DataColumns.Add(_PreviousTemperatureRange.Max);
                RawData.DataRecords.Add(ar);

                tmpTable.ItemsSource = RawData.DataRecords;
                // Clearing the previous range here means only the first rebuild after a set uses
                // it.
                _PreviousTemperatureRange = null;
                return tmpTable;

            }
            else  //No previous range 
            {

                // With no previous range, the predefined Min and Max are shown under "C", because
                // null was passed to CreateBindingFields.
                PlotTemperatureRange ptr = PlotPredefinedValues.PredefinedTemperatureRange;
                VALVARIADataRecord ar = new VALVARIADataRecord();
                VALVARIADataTag tg = new VALVARIADataTag() { DataType = VALVARIADataColumnType.EditColumn, UnitTable = UnitTable };
                ar.Tag = tg;
                ar.DataColumns.Add(ptr.Min);//IBP
                ar.DataColumns.Add(ptr.Max); //FBP
                RawData.DataRecords.Add(ar);

                tmpTable.ItemsSource = RawData.DataRecords;
                return tmpTable;

            }

        }

        /// <summary>
        /// Besides building the two columns, this sets CutUnit.Unit: a UnitString that is non-empty
        /// and in UnitList is used, otherwise "C". For example, "F" is used only if UnitList
        /// contains "F".
        /// </summary>
        private IEnumerable<BindingDataColumn> CreateBindingFields(String UnitString)
        {
            List<BindingDataColumn> tmpColumnsList = new List<BindingDataColumn>();
            if (!String.IsNullOrEmpty(UnitString) && UnitList.Contains(UnitString))
            {
                CutUnit.Unit = UnitString;
            }
            else
            {
                CutUnit.Unit = "C";
            }
            // Both columns share this one tag, and it holds the CutUnit instance itself, not a
            // copy of its unit name.
            VALVARIADataTag tg = new VALVARIADataTag() { DataType = VALVARIADataColumnType.EditColumn, UnitTable = UnitTable, TemperatureUnitForPIMS = CutUnit };

            // The paths "[0]" and "[1]" name positions 0 and 1, the same order in which Min and
            // Max are added to each record.
            var col = new BindingDataColumn("[0]")
            {
                Header = VALVARIABasicScreensResource.Text_Min,
                DefaultDataType = DataRow.StringType,
                Width = 100.0,
                Tag = tg,
                CanSorting = false,
                BindingMode = System.Windows.Data.BindingMode.TwoWay

            };
            tmpColumnsList.Add(col);

            var col2 = new BindingDataColumn("[1]")
            {
                Header = VALVARIABasicScreensResource.Text_Max,
                DefaultDataType = DataRow.StringType,
                Width = 100.0,
                Tag = tg,
                CanSorting = false,
                BindingMode = System.Windows.Data.BindingMode.TwoWay
            };
            tmpColumnsList.Add(col2);
            return tmpColumnsList;
        }
        #endregion

        /// <summary>
        /// Rebuilds the table from the Backup snapshot in the same way BuildBindingData builds it
        /// from a previous range, including the unit choice with its "C" fallback.
        /// </summary>
        public void Restore()
        {
            BindingDataTable table = new BindingDataTable(CreateBindingFields(_bkpTempRange.Unit));

            RawData.Clear();
            PlotTemperatureRange ptr = _bkpTempRange;
            VALVARIADataRecord ar = new VALVARIADataRecord();
            VALVARIADataTag tg = new VALVARIADataTag() { DataType = VALVARIADataColumnType.EditColumn, UnitTable = UnitTable };
            ar.Tag = tg;
            ar.DataColumns.Add(ptr.Min);
            ar.DataColumns.Add(ptr.Max);
            RawData.DataRecords.Add(ar);

            table.ItemsSource = RawData.DataRecords;
            RefreshEnableOK();

            // Table is assigned last, after the row is refilled and EnableOK is refreshed.
            Table = table;
        }

        /// <summary>
        /// Reads the first record as it stands, untrimmed, so it needs a prior BuildData; Restore
        /// and IsTempRangeUpdated use this snapshot.
        /// </summary>
        public void Backup()
        {
            PlotTemperatureRange ptr = new PlotTemperatureRange();
            ptr.Min = RawData.DataRecords.First().DataColumns[0].ToString();
            ptr.Max = RawData.DataRecords.First().DataColumns[1].ToString();
            ptr.Unit = this.CutUnit.Unit;
            _bkpTempRange = ptr;
        }

        public void RefreshEnableOK()
        {
            double result;
            // Example: Min "ibp" and Max "350.5" enable OK, while an empty Min or a Max of "fbp2"
            // disables it; the first failing record stops the loop.
            foreach (VALVARIADataRecord tmpR in RawData.DataRecords)
            {
                // A cell holding "IBP" (min) or "FBP" (max) is accepted as a marker value.
                if (string.IsNullOrEmpty(tmpR.DataColumns[0].ToString()) || string.IsNullOrEmpty(tmpR.DataColumns[1].ToString()) ||
                (!Double.TryParse(tmpR.DataColumns[1].ToString(), out result) && !tmpR.DataColumns[1].ToString().ToLowerInvariant().Equals("fbp")) ||
                (!Double.TryParse(tmpR.DataColumns[0].ToString(), out result) && !tmpR.DataColumns[0].ToString().ToLowerInvariant().Equals("ibp")))
                {
                    EnableOK = false;
                    return;
                }
            }

            EnableOK = true;
        }

        private string CurrentDecimalSymbol
        { get { return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator; } }


        /// <summary>
        /// Replaces every "." and "," with the current culture's decimal separator; with "," as
        /// separator, "37.5" becomes "37,5", and with ".", "37,5" becomes "37.5".
        /// </summary>
        private string UpdateTheDecimalSymbol(string oldString)
        {
            string newString = oldString;
            if (oldString.Contains(".") || oldString.Contains(","))
            {
                newString = oldString.Replace(".", CurrentDecimalSymbol);
                newString = newString.Replace(",", CurrentDecimalSymbol);
            }

            return newString;
        }

        #region ValidateInputValue
        /// <summary>
        /// Tips has two slots, index 0 for min and index 1 for max, and an empty string means no
        /// message for that cell.
        /// </summary>
        public bool ValidateInputValue(PlotCut plotcutTag, out List<string> Tips)
        {
            bool result = true;
            //result=true means could apply, false means could not apply
            Tips = new List<string>() { string.Empty, string.Empty };
            VALVARIADataRecord targetRowData = null;
            // Get the first row dada
            targetRowData = RawData.DataRecords.First();
            if (targetRowData == null)
                return true;
            double staValue;
            bool stadigital = true;
            // A non-marker cell is normalized and written back into the row, so the grid shows the
            // rewritten text. A marker in any case is rewritten as uppercase "IBP" or "FBP".
            if (!targetRowData.DataColumns[0].ToString().ToLowerInvariant().Equals("ibp"))
            {
                targetRowData.DataColumns[0] = UpdateTheDecimalSymbol(targetRowData.DataColumns[0].ToString());
                if (!double.TryParse(targetRowData.DataColumns[0].ToString(), out staValue))
                {
                    Tips[0] = VALVARIAPlotResource.TemperatureRangeValidateString1;
                    stadigital = false;
                }
            }
            else
                targetRowData.DataColumns[0] = "IBP";
            double endValue;
            bool enddigital = true;
            if (!targetRowData.DataColumns[1].ToString().ToLowerInvariant().Equals("fbp"))
            {
                targetRowData.DataColumns[1] = UpdateTheDecimalSymbol(targetRowData.DataColumns[1].ToString());
                if (!double.TryParse(targetRowData.DataColumns[1].ToString(), out endValue))
                {
                    Tips[1] = VALVARIAPlotResource.TemperatureRangeValidateString2;
                    enddigital = false;
                }
            }
            else
                targetRowData.DataColumns[1] = "FBP";
            // The order check runs only when both cells are numeric, so a marker in either cell
            // skips it.
            if (double.TryParse(targetRowData.DataColumns[0].ToString(), out staValue) && double.TryParse(targetRowData.DataColumns[1].ToString(), out endValue))
            {
                // Values within 1e-06 count as equal and are rejected: 100 and 100.0000005 differ
                // by 5e-07. A min above the max by more than that is rejected with other messages:
                // 200 and 100 fail this way.
                if (Math.Abs(staValue - endValue) < 1e-06)
                {
                    Tips[0] = VALVARIAPlotResource.TemperatureRangeValidateString5;
                    Tips[1] = VALVARIAPlotResource.TemperatureRangeValidateString6;
                    stadigital = false;
                    enddigital = false;
                }
                else if (staValue - endValue > 1e-06)
                {
                    Tips[0] = VALVARIAPlotResource.TemperatureRangeValidateString3;
                    Tips[1] = VALVARIAPlotResource.TemperatureRangeValidateString4;
                    stadigital = false;
                    enddigital = false;
                }
                else
                {
                    // A valid numeric pair clears any message set for a cell above.
                    Tips[0] = string.Empty;
                    Tips[1] = string.Empty;
                }
            }
            // The range can be applied only when neither cell was flagged, either as unparseable
            // or by the order check.
            if (stadigital && enddigital)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read once and tested for null, so a notification with no subscribers does
        /// nothing.
        /// </summary>
        void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
    #endregion
}
