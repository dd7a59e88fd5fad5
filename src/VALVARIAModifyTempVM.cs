/*
 * Backs a one-column grid for editing a list of temperature cut points. The constructor converts
 * the incoming temperatures to the current case's temperature unit and builds RawData. RawData
 * holds one record per temperature, tagged with its PlotTemperaturePara, plus a trailing blank row
 * for new input. Every loop that reads values stops before that last record, so the blank row must
 * stay last. ValidateInputValue and ValidateTable check edits and set EnableOK, and
 * TemperatureParaList reads the values back out in CutUnit's unit. Backup snapshots the rows so
 * that IsModifyTempUpdated can compare against the snapshot and Restore can rebuild the grid from
 * it.
 */
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Unity;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// View model that raises its own PropertyChanged for its bound properties and keeps every row
    /// under the single unit name held in CutUnit.
    /// </summary>
    public class VALVARIAModifyTempVM : VALVARIABasicViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        #region Data members

        // Current temperature cut point unit
        private ComponentPropertyValueAndUnit _cutUnit = new ComponentPropertyValueAndUnit();
        /// <summary>
        /// Resolved from the container in the constructor and used there to convert incoming
        /// temperatures to SI; also handed to the grid column's tag.
        /// </summary>
        private IValvariaUnitTable _UnitTable;

        // list of available property groups
        public List<IValvariaPropertyGroup> PropertyGroups;

        // List containing the groups, properties and property IDs
        public IValvariaPropertyList PropertyList;

        private bool _EnableOK = true;
        private bool _EnableDefault = true;

        /// <summary>
        /// Temperatures waiting to be loaded into the grid; BuildBindingData consumes the list and
        /// sets this field to null, so each later rebuild needs a fresh list from
        /// UpdateUnitAndPreviousTemperatureParaList.
        /// </summary>
        private List<PlotTemperaturePara> _PreviousTemperatureParaList;
        private DataTable _table;
        private VALVARIADataCollection _rawData = new VALVARIADataCollection();

        /// <summary>
        /// Snapshot filled by Backup, one entry per non-blank row, read by Restore and
        /// IsModifyTempUpdated.
        /// </summary>
        private List<PlotTemperaturePara> _bkpModifyTempPara = new List<PlotTemperaturePara>();
        public bool NeedToRestore = false;

        #endregion

        #region Properties

        /// <summary>
        /// Its Unit is overwritten by CreateBindingFields on every build or restore, and this same
        /// instance is given to the column tag as TemperatureUnitForPIMS.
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

        public IValvariaUnitTable UnitTable
        {
            get
            {
                return _UnitTable;
            }
            set
            {
                // Assigns only when the reference changes and raises no PropertyChanged, unlike
                // the other properties.
                if (_UnitTable != value)
                {
                    _UnitTable = value;
                }
            }
        }

        /// <summary>
        /// OK button enabled flag
        /// </summary>
        public bool EnableOK
        {
            get
            {
                return _EnableOK;
            }
            // Set only by ValidateTable; the notification fires on every assignment, even when the
            // value does not change.
            private set
            {
                _EnableOK = value;
                OnPropertyChanged("EnableOK");
            }
        }

        /// <summary>
        /// Default button enabled flag
        /// </summary>
        public bool EnableDefault
        {
            get
            {
                return _EnableDefault;
            }
            private set
            {
                _EnableDefault = value;
                OnPropertyChanged("EnableDefault");
            }
        }

        /// <summary>
        /// Property used for binding the grid
        /// </summary>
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
        /// Property used for binding the grid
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

        /// <summary>
        /// Rebuilt on each read. It walks every record but the trailing blank one, keeps those
        /// whose text parses as a double and stamps each with CutUnit.Unit. For records "100",
        /// "abc" and "", the result holds one entry, 100: "abc" is dropped and the blank row is
        /// never visited.
        /// </summary>
        public List<PlotTemperaturePara> TemperatureParaList
        {
            get
            {
                List<PlotTemperaturePara> tempTemperaturePara = new List<PlotTemperaturePara>();
                for (int i = 0; i < RawData.DataRecords.Count - 1; i++)
                {
                    double value;
                    if (double.TryParse(RawData.DataRecords[i].DataColumns[0].ToString(), out value))
                    {
                        PlotTemperaturePara ptp = new PlotTemperaturePara();
                        ptp.Value = value;
                        ptp.Unit = CutUnit.Unit;
                        tempTemperaturePara.Add(ptp);
                    }
                }
                return tempTemperaturePara;
            }
        }

        #endregion

        #region Constructor and initiliazation methods

        /// <summary>
        /// The loop rewrites each PlotTemperaturePara of the caller's list in place. Its value goes
        /// to SI through the unit table entry named by its own Unit, then from SI into the case's
        /// current temperature unit, whose name replaces Unit. This must happen before BuildData,
        /// because BuildBindingData takes the column unit from the first entry.
        /// </summary>
        public VALVARIAModifyTempVM(VALVARIAPlotParentViewModel VM, List<PlotTemperaturePara> previoustemperaturelist)
        {
            UnitTable = VM.Container.Resolve<IValvariaUnitTable>();

            InitPropertyGroups(VM);
            PropertyList = VM.Container.Resolve<IValvariaPropertyList>();
            _PreviousTemperatureParaList = previoustemperaturelist;

            IValvariaUnitValue uv = VM.Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");

            foreach (PlotTemperaturePara ptpTemp in _PreviousTemperatureParaList)
            {
                double Value = UnitTable.FindDimension("Temperature").FindValue(ptpTemp.Unit).ConvertToSI(ptpTemp.Value);

                ptpTemp.Value = uv.ConvertSIToThis(Value);
                ptpTemp.Unit = uv.Name;
            }

            BuildData();
        }

        /// <summary>
        /// Init property groups
        /// </summary>
        private void InitPropertyGroups(VALVARIAPlotParentViewModel VM)
        {
            //copy all properties
            IValvariaPropertyGroupList allGroups = VM.Container.Resolve<IValvariaPropertyList>().GroupList;
            List<IValvariaPropertyGroup> allGroupsCopy = new List<IValvariaPropertyGroup>();
            foreach (IValvariaPropertyGroup group in allGroups.Groups)
            {
                allGroupsCopy.Add(group);
            }

            // Keeps, in their original order, only the groups whose Name is a key of the
            // dictionary the filter returns for the parent's display source; the dictionary's
            // property lists are not used here.
            List<IValvariaPropertyGroup> correctGropuList = new List<IValvariaPropertyGroup>();
            Dictionary<string, List<string>> correctPropertyDict = new Dictionary<string, List<string>>();
            correctPropertyDict = VALVARIAPropertyFilter.GetCorrectProperties(VM.GetPropertyDisplaySource());

            foreach (var group in allGroupsCopy)
            {
                if (correctPropertyDict.ContainsKey(group.Name))
                {
                    correctGropuList.Add(group);
                }
            }

            PropertyGroups = correctGropuList;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Build the data
        /// </summary>
        public override void BuildData()
        {
            Table = BuildBindingData();
        }

        /// <summary>
        /// Build data for grid binding
        /// </summary>
        /// <returns></returns>
        public DataTable BuildBindingData()
        {
            string UnitString = string.Empty;
            // An empty list keeps the current CutUnit.Unit. Otherwise the list's unit, the case
            // unit after the constructor's conversion, becomes CutUnit.Unit.
            if (_PreviousTemperatureParaList.Count <= 0)
                UnitString = CutUnit.Unit;
            else
                UnitString = _PreviousTemperatureParaList[0].Unit;
            // Creating the fields also writes UnitString into CutUnit.Unit, so the unit is settled
            // before any row is read back.
            BindingDataTable dataTable = new BindingDataTable(CreateBindingFields(UnitString));
            // RawData is cleared and refilled in place rather than replaced, so the collection
            // instance stays the same across rebuilds.
            RawData.Clear();

            for (int i = 0; i < _PreviousTemperatureParaList.Count; i++)
            {
                PlotTemperaturePara pt = _PreviousTemperatureParaList[i];
                VALVARIADataRecord row = new VALVARIADataRecord();
                // The tag is the PlotTemperaturePara object itself; ValidateInputValue and
                // DeleteTemperaturePara find rows by comparing against it with Equals.
                row.Tag = pt;
                row.DataColumns.Add(pt.Value);

                RawData.DataRecords.Add(row);
            }
            // The blank row goes after all values, since every reading loop stops before the last
            // record.
            AddBlankRow();
            dataTable.ItemsSource = RawData.DataRecords;
            // Marks the list as consumed; a list has to be supplied again before BuildBindingData
            // can run, because the next call reads its Count.
            _PreviousTemperatureParaList = null;
            // Sets EnableOK for the new rows; with an empty list only the blank row exists and OK
            // ends up disabled.
            ValidateTable();
            return dataTable;
        }

        /// <summary>
        /// Create binding fields
        /// </summary>
        private IEnumerable<BindingDataColumn> CreateBindingFields(string UnitString)
        {
            List<BindingDataColumn> columns = new List<BindingDataColumn>();
            CutUnit.Unit = UnitString;

            VALVARIADataTag XTag = new VALVARIADataTag
            {
                UnitTable = UnitTable,
                DataType = VALVARIADataColumnType.NonymRealValue,
                TemperatureUnitForPIMS = CutUnit
            };

            // The binding path "[0]" addresses the first entry of each record's DataColumns, the
            // only column any method here reads or writes.
            BindingDataColumn xColumn = new BindingDataColumn("[0]")
            {
                Header = VALVARIABasicScreensResource.TextTemperature,
                DefaultDataType = DataRow.StringType,
                Width = 140,
                Tag = XTag,
                CanSorting = false
            };
            // make XUnit updatedable
            xColumn.BindingMode = BindingMode.TwoWay;
            columns.Add(xColumn);

            return columns;
        }

        /// <summary>
        /// Update the previous temperature list and rebuild the data.
        /// </summary>
        public void UpdateUnitAndPreviousTemperatureParaList(List<PlotTemperaturePara> lpc)
        {
            if (lpc.Count <= 0)
                CutUnit.Unit = CutUnit.Unit;
            // ToList copies the list itself, not the PlotTemperaturePara objects, so the rebuilt
            // rows keep the caller's objects as their tags.
            _PreviousTemperatureParaList = lpc.ToList();
            BuildData();
        }

        /// <summary>
        /// Mirrors BuildBindingData but rebuilds from the Backup snapshot and assigns Table
        /// directly. Values come back in the snapshot's unit, which CreateBindingFields makes the
        /// current CutUnit.Unit. An empty snapshot leaves the grid with only the blank row.
        /// </summary>
        public void Restore()
        {
            string UnitString = string.Empty;
            if (_bkpModifyTempPara.Count <= 0)
                UnitString = CutUnit.Unit;
            else
                UnitString = _bkpModifyTempPara[0].Unit;
            BindingDataTable dataTable = new BindingDataTable(CreateBindingFields(UnitString));
            RawData.Clear();

            for (int i = 0; i < _bkpModifyTempPara.Count; i++)
            {
                PlotTemperaturePara pt = _bkpModifyTempPara[i];
                VALVARIADataRecord row = new VALVARIADataRecord();
                row.Tag = pt;
                row.DataColumns.Add(pt.Value);

                RawData.DataRecords.Add(row);
            }
            AddBlankRow();
            dataTable.ItemsSource = RawData.DataRecords;
            _PreviousTemperatureParaList = null;
            ValidateTable();
            Table = dataTable;
        }

        /// <summary>
        /// Copies every record except the trailing blank one, each with the current CutUnit.Unit.
        /// double.Parse throws a FormatException if any of those rows holds text that is not a
        /// number, so the table is expected to be valid when this runs.
        /// </summary>
        public void Backup()
        {
            _bkpModifyTempPara.Clear();
            for (int i = 0; i < RawData.DataRecords.Count - 1; i++)
            {
                VALVARIADataRecord row = (VALVARIADataRecord)RawData.DataRecords[i];
                PlotTemperaturePara pt = new PlotTemperaturePara();
                pt.Value = double.Parse(row.DataColumns[0].ToString());
                pt.Unit = CutUnit.Unit;
                _bkpModifyTempPara.Add(pt);
            }
        }
        /// <summary>
        /// Reports a change when the row count, the unit or any value differs from the Backup
        /// snapshot, or when any non-blank position is empty; text that does not parse is not
        /// counted as a change. Example: with a backup of 100 and 200 and rows "100", "250" plus
        /// the blank row, the counts 3 and 2+1 match and the units match, but 250 differs from 200,
        /// so it returns true.
        /// </summary>
        public bool IsModifyTempUpdated
        {
            get
            {
                bool isModified = false;
                if (RawData.DataRecords.Count != _bkpModifyTempPara.Count + 1)
                    return true;

                string bkpModifyTempParaUnit = string.Empty;
                if (_bkpModifyTempPara.Count <= 0)
                    bkpModifyTempParaUnit = CutUnit.Unit;
                else
                    bkpModifyTempParaUnit = _bkpModifyTempPara[0].Unit;
                
                if (!string.Equals(bkpModifyTempParaUnit, CutUnit.Unit))
                    return true;
                                
                for(int i = 0; i < RawData.DataRecords.Count - 1; i++)
                {
                    if (string.IsNullOrEmpty(RawData.DataRecords[i].DataColumns[0].ToString()))
                        return true;
                    double TempValue;
                    if (double.TryParse(RawData.DataRecords[i].DataColumns[0].ToString(), out TempValue) && TempValue != _bkpModifyTempPara[i].Value)
                    {
                        return true;
                    }
                }
                return isModified;
            }

        }
        /// <summary>
        /// Tag of the current blank row, replaced each time AddBlankRow runs.
        /// </summary>
        PlotTemperaturePara _LastRowTag = new PlotTemperaturePara();
        public PlotTemperaturePara LastRowTag
        {
            get { return _LastRowTag; }
            set { _LastRowTag = value; }
        }
        #region Validation functions

        /// <summary>
        /// Appends the empty-string row with a fresh tag; the other methods rely on this row being
        /// the last record.
        /// </summary>
        public void AddBlankRow()
        {
            var row = new VALVARIADataRecord();
            PlotTemperaturePara pc = new PlotTemperaturePara();
            LastRowTag = pc;
            row.Tag = pc;
            row.DataColumns.Add(string.Empty);

            RawData.DataRecords.Add(row);
        }

        /// <summary>
        /// Get current decimal symbol
        /// </summary>
        private string CurrentDecimalSymbol
        {
            get { return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator; }
        }

        /// <summary>
        /// Turns every '.' and ',' into the current culture's decimal separator before parsing.
        /// With ',' as separator, "12.5" becomes "12,5"; a string with neither character is
        /// returned unchanged.
        /// </summary>
        private string UpdateTheDecimalSymbol(string oldString)
        {
            string newString = oldString;
            //if the old string is not empty, check the decimal symbol
            if (oldString.Contains(".") || oldString.Contains(","))
            {
                newString = oldString.Replace(".", CurrentDecimalSymbol);
                newString = newString.Replace(",", CurrentDecimalSymbol);
            }
            return newString;
        }

        /// <summary>
        /// Tips always comes back with exactly one entry, which is empty when the value is valid. A
        /// null tag, or one that matches no record, counts as valid with no message.
        /// </summary>
        public bool ValidateInputValue(PlotTemperaturePara Tag, out List<string> Tips)
        {
            bool isValid = true;
            Tips = new List<string> { string.Empty };
            if (Tag == null)
            {
                return isValid;
            }
            var row = RawData.DataRecords.FirstOrDefault(dr => Tag.Equals(dr.Tag as PlotTemperaturePara));
            if (row == null)
            {
                return isValid;
            }

            // validate the x value.
            double data = double.NaN;
            bool valid = true;
            // update the decimal symbol according to the interpreted string
            row.DataColumns[0] = UpdateTheDecimalSymbol(row.DataColumns[0].ToString());
            if ((row != null) && (!double.TryParse(row.DataColumns[0].ToString(), out data)))
            {
                Tips[0] = VALVARIAPlotResource.ModifyTemperatureValidateString1;
                valid = false;
            }else if (IsValueDuplicated(data))
            {
                Tips[0] = VALVARIAPlotResource.TextDuplicatedValue;
                valid = false;
            }
            else
            {
                Tips[0] = string.Empty;
            }            

            if (valid)
            {
                isValid = true;
            }
            else
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Counts matching values across all records, including the one being checked, so a single
        /// occurrence is not a duplicate; the blank row never parses and never counts. Rows "100",
        /// "100" and "" give a count of 2 and return true. Comparison uses exact double equality,
        /// so 100 and 100.0001 are distinct.
        /// </summary>
        private bool IsValueDuplicated(double newValue)
        {
            bool isDuplicated = false;
            int count = 0;
            for (int i = 0; i < RawData.DataRecords.Count; i++)
            {
                double value;
                if (double.TryParse(RawData.DataRecords[i].DataColumns[0].ToString(), out value))
                {
                    if (value == newValue)
                    {
                        count++;
                    }
                }
            }
            if (count >= 2)
            {
                return true;
            }
            return isDuplicated;
        }

        /// <summary>
        /// Check the table, e.g all the values are legal. 
        /// </summary>
        public void ValidateTable()
        {
            // OK is enabled only if every record before the blank row parses as a number and no
            // value occurs twice. An empty cell in the middle of the table disables it, and so
            // does a table holding only the blank row.
            if (null == RawData)
            {
                EnableOK = false;
                return;
            }
            // if no rows
            if (RawData.DataRecords == null)
            {
                EnableOK = false;
                return;
            }
            // if only one row
            if (RawData.DataRecords.Count == 1)
            {
                EnableOK = false;
                return;
            }
            // if there is any row does not have the right value
            for (int i = 0; i < RawData.DataRecords.Count - 1; i++)
            {
                double data = double.NaN;
                VALVARIADataRecord row = RawData.DataRecords[i];
                if ((row != null) && (!double.TryParse(row.DataColumns[0].ToString(), out data)))
                {
                    EnableOK = false;
                    if (i == RawData.DataRecords.Count - 1 && string.IsNullOrEmpty(row.DataColumns[0].ToString()))
                    {
                        EnableOK = true;
                    }
                    return;
                }
                if (IsValueDuplicated(data))
                {
                    EnableOK = false;
                    return;
                }
            }

            EnableOK = true;
        }
        #endregion
        #region REMOVE ROWS
        /// <summary>
        /// Remove the cut rows
        /// </summary>
        /// <param name="pcl">The row tags to remove</param>
        public void RemoveSelectedRows(List<PlotTemperaturePara> pcl)
        {
            // Deletes each tag in turn and validates once at the end, so EnableOK reflects the
            // table after all removals.
            if ((pcl == null) || (pcl.Count == 0))
            {
                return;
            }

            foreach (PlotTemperaturePara tag in pcl)
            {
                DeleteTemperaturePara(tag);
            }

            ValidateTable();
        }

        /// <summary>
        /// Remove the row tagged with the given temperature
        /// </summary>
        /// <param name="pc"></param>
        public void DeleteTemperaturePara(PlotTemperaturePara pc)
        {
            // Removes at most one record per call; when several tags equal pc, the foreach keeps
            // the last match. A pc that matches no tag leaves the records untouched and raises
            // nothing.
            if (RawData.DataRecords != null)
            {
                if (RawData.DataRecords.Count >= 0)
                {
                    VALVARIADataRecord selectedRow = null;
                    foreach (VALVARIADataRecord row in RawData.DataRecords)
                    {
                        if (pc.Equals(row.Tag as PlotTemperaturePara))
                        {
                            selectedRow = row;
                        }
                    }

                    if (selectedRow != null)
                    {
                        RawData.DataRecords.Remove(selectedRow);
                        // Raised although Table still holds the same object, so that the row
                        // change is signalled under the Table name.
                        OnPropertyChanged("Table");
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Implement INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
