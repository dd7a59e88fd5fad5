/*
 * Backs a grid for choosing one temperature cut: each row holds a check flag, a name, and IBP and
 * FBP text, with a PlotCut in its Tag. The constructor takes its services and starting values from
 * a VALVARIAPlotParentViewModel. BuildData then fills RawData with a checked user-defined row,
 * followed by an unchecked row for each cut of the first selected assay. Edits go through
 * RawData_PropertyChanged, which keeps a single row checked, copies temperatures into the checked
 * row's tag and calls ValidateTable to set EnableOK. Backup snapshots the checked row and unit so
 * that IsDefineCutUpdated can compare against it and Restore can rebuild from it; DefineCut reads
 * the checked row back as a new PlotCut.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Threading;
    using BelneLia.TorroRex.GridControls;
    using BelneLia.TorroRex.GridControls.Bindings;
    using BelneLia.TorroRex.Localization;
    using BelneLia.TorroRex.Utility;
    using Unity;

    /// <summary>The viewmodel behind the view-DefineCutCustomizing.</summary>
    public class VALVARIADefineCutVM : VALVARIABasicViewModel, INotifyPropertyChanged
    {
        /// <summary>Property of CutUnit.</summary>
        private ComponentPropertyValueAndUnit _cutUnit = new ComponentPropertyValueAndUnit();

        /// <summary>a sceen can touch all of the pre situation which also contain some information and rules used in define cut.</summary>
        private PlotCut _PreviousCut;

        /// <summary> bool EnableOK. </summary>
        private bool _EnableOK = true;

        /// <summary>bool Enablekey. </summary>
        private bool _EnableDefault = true;

        /// <summary>a list of various unit.</summary>
        private System.Collections.Generic.List<string> _UnitList = new System.Collections.Generic.List<string>();

        /// <summary> Gets or sets the collection of data. </summary>
        private VALVARIADataCollection _rawData = new VALVARIADataCollection();

        /// <summary>table.</summary>
        private BelneLia.TorroRex.GridControls.DataTable _table;

        /// <summary>List<ValvariaPropertyClass> for Filter.</summary>
        private List<ValvariaPropertyClass> _propFilter = new List<ValvariaPropertyClass>() { default(ValvariaPropertyClass) };

        /// <summary>back up part the define cut used to check the data changing of the customized cut.</summary>
        private PlotCut _bkpDefineCut = new PlotCut();

        /// <summary>Back up the unit of BKPDefineCut.</summary>
        private string _bkpCutsUnit = string.Empty;

        /// <summary> Is there a need to restore the default value.</summary>
        public bool NeedToRestore = false;

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Initializes a new instance of the <see cref="VALVARIADefineCutVM" /> class.</summary>
        /// <param name="_VM">The that is used to initialize the class.</param>
        public VALVARIADefineCutVM(VALVARIABasicViewModel _VM)
        {
            // Attached once, for the life of the view model. BuildBindingData, Restore and
            // RestoreDefaultData clear and refill this same RawData instance rather than replacing
            // it, so the handler stays attached across rebuilds.
            this.RawData.PropertyChanged += this.RawData_PropertyChanged;
            // The argument must be a VALVARIAPlotParentViewModel. Any other type leaves VM null,
            // and the next line throws.
            var VM = _VM as VALVARIAPlotParentViewModel;
            // The unit table has to be resolved before the unit list is filled below and before
            // CreateBindingFields puts it into the temperature column tag.
            this.UnitTable = VM.Container.Resolve<IValvariaUnitTable>();
            this.InitPropertyGroups(VM);
            this.PropertyList = VM.Container.Resolve<IValvariaPropertyList>();

            // Seeds the user-defined row. BuildBindingData uses this cut only if both of its
            // temperatures are non-blank, and then clears the field.
            this._PreviousCut = VM.DefinedCut;

            // Get the values for the DefineCut screen from the plot view model
            this.ViewModel = VM;
            // BuildBindingData indexes element 0 of this list, so the parent must supply at least
            // one selected assay.
            this.assays = VM.SelectedAssays;

            base.UnityContainer = VM.Container;

            IValvariaUnitTable unitTable = this.UnitTable;

            // UnitList ends up holding the name of every value in the Temperature dimension. The
            // constructor and CreateBindingFields accept a cut unit only if its name is in this
            // list.
            this.UnitList.Clear();
            foreach (BelneLia.TorroRex.Infrastructure.IValvariaUnitValue unit in unitTable.FindDimension("Temperature").Values)
            {
                this.UnitList.Add(unit.Name);
            }

            // BuildData, called below, sets CutUnit.Unit again through CreateBindingFields from
            // the same DefinedCut.Unit, falling back to "C". For example, a defined cut in "F"
            // that is in UnitList ends as "F", and a null DefinedCut ends as "C".
            if (VM.DefinedCut != null && this.UnitList.Contains(VM.DefinedCut.Unit))
            {
                this.CutUnit.Unit = VM.DefinedCut.Unit;
            }
            else
            {
                this.CutUnit.Unit = string.Empty;
            }

            // Must come before BuildData, because CreateBindingFields reads _valvariaCase.
            this._valvariaCase = VM.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            
            this.BuildData();
        }

        /// <summary>Occurs when [property changed].</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void RawData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications that don't come from a record, or whose property name gives no column
            // index, are ignored.
            var currentRecord = sender as VALVARIADataRecord;
            int currentColumn = VALVARIAUtility.GetDataIndexFromString(e.PropertyName);
            if (currentRecord == null || currentColumn < 0)
            {
                return;
            }

            // Column 0 holds the check flag as a boxed bool; any other content reads as not
            // checked.
            var checkedValue = currentRecord[0] as bool?;

            int currentRecordIndex = this.RawData.DataRecords.IndexOf(currentRecord);

            // When the edited row is checked, every other checked row is unchecked. This makes the
            // check column act like a radio group.
            if (checkedValue.HasValue && checkedValue.Value)
            {
                foreach (VALVARIADataRecord record in this.RawData.DataRecords)
                {
                    var checkedValueList = record[0] as bool?;
                    if (checkedValueList.HasValue && checkedValueList.Value && currentRecordIndex != this.RawData.DataRecords.IndexOf(record))
                    {
                        record[0] = false;
                    }
                }
            }
            else
            {
                // Edits to an unchecked row stop here after revalidation, so unchecking the only
                // checked row turns OK off, and only the checked row's IBP and FBP text is copied
                // into its PlotCut tag.
                this.ValidateTable();
                return;
            }

            // Every row built by this class carries a PlotCut tag. Only columns 2 and 3 are copied
            // into it, so an edited name stays in the cell text only. For example, typing 350 into
            // column 3 of the checked row sets UpperTemperature to "350".
            var currentCut = currentRecord.Tag as PlotCut;
            if (currentColumn == 2)
            {
                 currentCut.LowerTemperature = currentRecord[2].ToString();
            }
            else if (currentColumn == 3)
            {
                 currentCut.UpperTemperature = currentRecord[3].ToString();
            }

            this.ValidateTable();
        }

        private void InitPropertyGroups(VALVARIAPlotParentViewModel VM)
        {
            // Initiate property tree view
            IValvariaPropertyGroupList groups = VM.Container.Resolve<IValvariaPropertyList>().GroupList;
            // The groups are copied into a list first, so that the filter below works over a plain
            // list.
            var groupList = new List<IValvariaPropertyGroup>();
            foreach (BelneLia.TorroRex.Infrastructure.IValvariaPropertyGroup group in groups.Groups)
            {
                groupList.Add(group);
            }

            var curProp = new List<IValvariaPropertyGroup>();
            // A group is kept only if its Name is a key in the property set that
            // GetCorrectProperties builds from the parent's display source.
            var allCorrectPropList = VALVARIAPropertyFilter.GetCorrectProperties(VM.GetPropertyDisplaySource());
            foreach (var g in groupList)
            {
                if (allCorrectPropList.ContainsKey(g.Name))
                {
                    curProp.Add(g);
                }
            }

            this.PropertyGroups = curProp;
        }

        /// <summary>update the cut unit and previous cut.</summary>
        /// <param name="pc">The tag of selected rows of the define cut screen data table.</param>
        public void UpdateUnitAndPreviousCut(PlotCut pc)
        {
            // The unit is set here, but CreateBindingFields resets it during BuildData from
            // pc.Unit, falling back to "C" when pc.Unit is blank or not in UnitList.
            this.CutUnit.Unit = pc.Unit;
            // A clone is stored, so the rebuilt row's tag, and any edits to it, never touch the
            // caller's pc.
            this._PreviousCut = pc.Clone();
            this.BuildData();
        }

        /// <summary>Gets the table.</summary>
        public DataTable Table
        {
            get
            {
                return this._table;
            }

            private set
            {
                this._table = value;
                // Raises the change so the view rebinds to the newly built table.
                this.OnPropertyChanged("Table");
            }
        }

        /// <summary> Gets  the collection of data. </summary>
        public VALVARIADataCollection RawData
        {
            get
            {
                return this._rawData;
            }

            private set
            {
                this._rawData = value;
                this.OnPropertyChanged("RawData");
            }
        }

        /// <summary>operator about data in table.</summary>
        public override void BuildData()
        {
            // BuildBindingData also runs ValidateTable before the new table is published, so
            // EnableOK already matches the new rows.
            this.Table = this.BuildBindingData();
        }

        /// <summary>Builds the binding data.</summary>
        /// <returns>operator about data in table </returns>
        public DataTable BuildBindingData()
        {
            // Determine the unit corresponding to the temperature of the previous cut.
            // In scenarios where a plot scenario has no calculated results but are presented with empty result data, // the cut's calculated temperature unit will lose. 
            // As a result, the temperature unit of the blend cut will keep consistency with PIMS blend property cut.
            BindingDataTable bindingDataTable = new BindingDataTable(this.CreateBindingFields(this._PreviousCut != null ? this._PreviousCut.Unit : null));
            // Clearing the shared collection here means the rows added below replace whatever rows
            // were there before.
            this.RawData.Clear();

            PlotCut cutData;
            // Both temperatures must be non-blank. Otherwise the predefined whole-crude cut is
            // used, even if _PreviousCut is set.
            if (this._PreviousCut != null && !string.IsNullOrEmpty(this._PreviousCut.LowerTemperature) && !string.IsNullOrWhiteSpace(this._PreviousCut.LowerTemperature)
    && !string.IsNullOrEmpty(this._PreviousCut.UpperTemperature) && !string.IsNullOrWhiteSpace(this._PreviousCut.UpperTemperature))
            {
                cutData = this._PreviousCut;
                // The previous cut is used for a single build; a later rebuild without a new
                // previous cut shows the whole-crude cut.
                this._PreviousCut = null;
            }
            else
            {
                cutData = PlotPredefinedValues.ClonePredefinedWholeCrude();
            }

            VALVARIADataRecord dataRow = new VALVARIADataRecord();
            dataRow.Tag = cutData;
            // The first row starts checked, and its name cell shows the user-defined label rather
            // than cutData.Name.
            dataRow.DataColumns.Add(true);
            dataRow.DataColumns.Add(VALVARIABasicScreensResource.TextUserDefine);
            dataRow.DataColumns.Add(cutData.LowerTemperature);
            dataRow.DataColumns.Add(cutData.UpperTemperature);
            this.RawData.DataRecords.Add(dataRow);

            var assayss = this.assays.ToArray();
            // Only the first assay's characterization supplies the extra rows; other selected
            // assays are not read.
            this.Characterization = assayss[0].Characterization;
            if (this.Characterization != null && this.Characterization.Cuts.Cuts.Count() != 0)
            {
                foreach (IValvariaCutDescription cut in this.Characterization.Cuts.Cuts)
                {
                    // For a back-blend assay, cuts with an empty name are left out.
                    if (assayss[0].IsBackBlend && string.IsNullOrEmpty(cut.Name))
                    {
                        continue;
                    }

                    dataRow = new VALVARIADataRecord();
                    // Tags of the characterization rows take their unit from BkpCutsUnit, not from
                    // CutUnit.
                    PlotCut getCutData = new PlotCut(cut.Name, cut.LowerTemperature.ValueInCurrentUnitsString, cut.UpperTemperature.ValueInCurrentUnitsString, this.BkpCutsUnit);
                    dataRow.Tag = getCutData;
                    dataRow.DataColumns.Add(false);
                    dataRow.DataColumns.Add(cut.Name);
                   
                    // Adds the IBP and FBP cells, which become columns 2 and 3 after the check
                    // flag and the name.
                    this.FormatIBPAndFBP(cut, dataRow);
                    this.RawData.DataRecords.Add(dataRow);
                }
            }

            // The table binds directly to RawData.DataRecords, so later edits to these records are
            // visible through it.
            bindingDataTable.ItemsSource = this.RawData.DataRecords;

            //update and verify OK button's status
            this.ValidateTable();
            return bindingDataTable;
        }

        private void FormatIBPAndFBP(IValvariaCutDescription cut, VALVARIADataRecord datarow)
        {
            // An exact "-12345" lower bound is shown as the IBP label instead of a number.
            if (string.Equals(cut.LowerTemperature.ValueInCurrentUnitsString, "-12345"))
            {
                datarow.DataColumns.Add(VALVARIABasicScreensResource.TextIBP);
            }
            else
            {
                // Other values are formatted with four decimals in the current culture. For
                // example, 350.5 becomes "350.5000", or "350,5000" where "," is the decimal
                // separator.
                datarow.DataColumns.Add(cut.LowerTemperature.ValueInCurrentUnits.ToString("0.0000"));
            }

            // Likewise, an exact "12345" upper bound is shown as the FBP label.
            if (string.Equals(cut.UpperTemperature.ValueInCurrentUnitsString, "12345"))
            {
                datarow.DataColumns.Add(VALVARIABasicScreensResource.TextFBP);
            }
            else
            {
                datarow.DataColumns.Add(cut.UpperTemperature.ValueInCurrentUnits.ToString("0.0000"));
            }
        }

        /// <summary>Creates the binding fields.</summary>
        /// <param name="UnitString">The unit string.</param>
        /// <returns>Set of columns.</returns>
        private IEnumerable<BindingDataColumn> CreateBindingFields(string UnitString)
        {
            // Column paths "[0]" to "[3]" index a record's cells: check flag, name, IBP and FBP,
            // matching the order in which the rows add their cells.
            var listFieldList = new List<BindingDataColumn>();
            var temperatureUnit = VALVARIAUtility.GetCurrentUnitFromCase(this._valvariaCase, "Temperature").Name;

            // Add the check column
            VALVARIADataColumnWithSetting truncolumn = new VALVARIADataColumnWithSetting("[0]")
            {
                DefaultDataType = DataRow.BooleanType,
                Width = 60.0,
                BindingMode = BindingMode.TwoWay,
                IsReadOnly = false,
                IsChecked = false
            };
            listFieldList.Add(truncolumn);

            // namecolumn
            BindingDataColumn namecolumn = new BindingDataColumn("[1]")
            {
                Header = VALVARIABasicScreensResource.Name,
                DefaultDataType = DataRow.StringType,
                Width = 120,
                Tag = null,
                CanSorting = false,
                BindingMode = BindingMode.TwoWay,
                CellContentHorizontalAlignment = HorizontalAlignment.Left
            };
            listFieldList.Add(namecolumn);

            // A unit is kept only if it is a known temperature unit; a null, empty or unknown unit
            // makes CutUnit "C".
            if (!string.IsNullOrEmpty(UnitString) && this.UnitList.Contains(UnitString))
            {
                this.CutUnit.Unit = UnitString;
            }
            else
            {
                this.CutUnit.Unit = "C";
            }

            // BindingDataTemperatureColumn ibpcolumn
            var tag = new VALVARIADataTag
            {
                UnitTable = this.UnitTable,
                DataType = VALVARIADataColumnType.TemperartureColumn,
                TemperatureUnitForPIMS = this.CutUnit
            };

            BindingDataColumn ibpcolumn = new BindingDataColumn("[2]")
            {
                Header = VALVARIABasicScreensResource.TextIBP,
                DefaultDataType = DataRow.StringType,
                Width = 100,
                Tag = tag,
                CanSorting = false,
                BindingMode = BindingMode.TwoWay,
                CellContentHorizontalAlignment = HorizontalAlignment.Right
            };
            listFieldList.Add(ibpcolumn);

            BindingDataColumn fbpcolumn = new BindingDataColumn("[3]")
            {
                Header = VALVARIABasicScreensResource.TextFBP,
                DefaultDataType = DataRow.StringType,
                Width = 100,
                Tag = tag,
                CanSorting = false,
                BindingMode = BindingMode.TwoWay,
                CellContentHorizontalAlignment = HorizontalAlignment.Right
            };
            listFieldList.Add(fbpcolumn);

            return listFieldList;
        }

       

        /// <summary>Gets the property data.</summary>
        /// <returns>set of property group.</returns>
        public IEnumerable<IValvariaPropertyGroup> GetPropertyGroup()
        {
            // Starts from the groups that InitPropertyGroups kept, then appends groups from the
            // full property list that pass the class filter.
            List<IValvariaPropertyGroup> groupList = new List<IValvariaPropertyGroup>(this.PropertyGroups);
            // PropFilter starts with one default(ValvariaPropertyClass) entry, so until it is
            // replaced only properties of that class match.
            foreach (IValvariaPropertyGroup propertyGroup in this.PropertyList.GroupList.Groups)
            {
                // A group passes if any of its properties has a class contained in PropFilter.
                if (propertyGroup.Properties.FirstOrDefault(p =>
                {
                    return this.PropFilter.Contains(p.PropertyClass);
                }) != null)
                {
                    groupList.Add(propertyGroup);
                }
            }

            return groupList;
        }

        /// <summary> Gets or sets the PropertyFilter </summary>
        public List<ValvariaPropertyClass> PropFilter
        {
            get
            {
                return this._propFilter;
            }

            set
            {
                this._propFilter = value;
            }
        }

        /// <summary>Restore temperature to default value.</summary>
        public void RestoreDefaultData()
        {
            // The unit shown before the reset is looked up first, because BuildData resets
            // CutUnit.Unit from the whole-crude cut's unit.
            IValvariaUnitValue UnitToBeShow = this.UnitTable.FindDimension("Temperature").FindValue(this.CutUnit.Unit);
            this.RawData.Clear();

            PlotCut gg = PlotPredefinedValues.ClonePredefinedWholeCrude().Clone();

            // BuildBindingData picks this cut for the first row only if both of its temperatures
            // are non-blank.
            this._PreviousCut = gg;

            this.BuildData();
            // Puts back the unit the user had, after the rebuild changed it.
            this.CutUnit.Unit = UnitToBeShow.Name;
        }

        public void Restore()
        {
            // The columns and CutUnit take the backed-up unit, or "C" if that unit is blank or not
            // in UnitList.
            BindingDataTable bindingDataTable = new BindingDataTable(this.CreateBindingFields(this._bkpCutsUnit));
            this.RawData.Clear();

            // A copy of the backup becomes the row tag, so edits to the row leave the backup
            // intact for IsDefineCutUpdated.
            PlotCut cutData = this._bkpDefineCut.Clone();

            VALVARIADataRecord dataRow = new VALVARIADataRecord();
            dataRow.Tag = cutData;
            // The restored row is unchecked, so the ValidateTable call below turns EnableOK off.
            dataRow.DataColumns.Add(false);
            // The cells show the backup's own text, so IsDefineCutUpdated compares equal until the
            // user edits them.
            dataRow.DataColumns.Add(this._bkpDefineCut.Name);
            dataRow.DataColumns.Add(this._bkpDefineCut.LowerTemperature);
            dataRow.DataColumns.Add(this._bkpDefineCut.UpperTemperature);
            this.RawData.DataRecords.Add(dataRow);

            bindingDataTable.ItemsSource = this.RawData.DataRecords;

            // update and verify OK button's status
            this.ValidateTable();
            // Published after validation, the same order BuildData follows.
            this.Table = bindingDataTable;
        }

        public void Backup()
        {
            // The check cell is read as text through bool.TryParse. If several rows are checked,
            // the last one wins; if none is checked, the previous backup stays.
            for (int index = 0; index < this.RawData.DataRecords.Count; index++)
            {
                bool ischecked = false;
                if (bool.TryParse(this.RawData.DataRecords[index][0].ToString(), out ischecked) && ischecked)
                {
                    var record = this.RawData.DataRecords[index];
                    // A blank unit is stored as "C", which is also the fallback
                    // CreateBindingFields uses.
                    if (string.IsNullOrEmpty(this.CutUnit.Unit) || string.IsNullOrWhiteSpace(this.CutUnit.Unit))
                    {
                        this._bkpCutsUnit = "C";
                    }
                    else
                    {
                        this._bkpCutsUnit = this.CutUnit.Unit;
                    }

                    // The backup copies the cell text rather than the row's tag, so a label such
                    // as IBP is kept as text.
                    PlotCut temp = new PlotCut(record.DataColumns[1].ToString(), record.DataColumns[2].ToString(), record.DataColumns[3].ToString(), this._bkpCutsUnit);
                    this._bkpDefineCut = temp;
                }
            }
        }

        public string BkpCutsUnit
        {
            get
            {
                return this._bkpCutsUnit;
            }

            set
            {
                this._bkpCutsUnit = value;
            }
        }

        /// <summary>
        /// Reports a change of unit, or of the first checked row's name, IBP or FBP text, compared
        /// with the last Backup.
        /// </summary>
        public bool IsDefineCutUpdated
        {
            get
            {
                bool IsUpdate = false;
                bool ischecked = false;
                // A unit change counts on its own, even when no row is checked.
                if (!string.Equals(this.CutUnit.Unit, this._bkpCutsUnit))
                {
                    return true;
                }

                // No checked row means there is nothing to compare, so the result is false.
                var result = this.RawData.DataRecords.ToList().Find(r => bool.TryParse(r[0].ToString(), out ischecked) && ischecked);
                if (result == null)
                {
                    return false;
                }

                // The comparisons are exact and ordinal on the cell text, so "350" and "350.0000"
                // count as different.
                if (!result.DataColumns[1].ToString().Equals(this._bkpDefineCut.Name))
                {
                    return true;
                }

                if (!result.DataColumns[2].ToString().Equals(this._bkpDefineCut.LowerTemperature))
                {
                    return true;
                }

                if (!result.DataColumns[3].ToString().Equals(this._bkpDefineCut.UpperTemperature))
                {
                    return true;
                }

                return IsUpdate;
            }
        }

        /// <summary>
        ///  Gets the Define Cut.
        /// </summary>
        public PlotCut DefineCut
        {
            get
            {
                bool check = false;
                // The check cell is parsed from its text, and the first checked row is used.
                var checkedRecords = from row in this.RawData.DataRecords where bool.TryParse(row.DataColumns[0].ToString(), out check) && check != false select row;
                if (checkedRecords.Count() == 0)
                {
                    return null;
                }

                var record = checkedRecords.First();
                // Built fresh from the cell text in the current CutUnit unit. It is not the row's
                // Tag, so the caller gets an independent object.
                PlotCut definecutcurrent = new PlotCut(record.DataColumns[1].ToString(), record.DataColumns[2].ToString(), record.DataColumns[3].ToString(), this.CutUnit.Unit);
                return definecutcurrent;
            }
        }

        /// <summary>
        /// Leaves EnableOK true when the first checked row that passes is reached; if no checked
        /// row passes, it ends false. Rows after a passing row are not visited.
        /// </summary>
        public void ValidateTable()
        {
            bool enableOk = true;
            for (int i = 0; i < this.RawData.DataRecords.Count; i++)
            {
                var record = this.RawData.DataRecords[i];
                var checkedValue = record.DataColumns[0] as bool?;
                if (checkedValue.HasValue && checkedValue.Value)
                {
                    // A checked row passes in one of four forms: two numbers with IBP below FBP,
                    // both strictly inside ±12345; the text IBP or ibp with a numeric FBP below
                    // 12345; a numeric IBP above -12345 with the text FBP or fbp; or both labels.
                    // For example, "100" and "350" pass, "350" and "100" fail, and "Ibp" fails
                    // because of its case.
                    double ibpValue, fbpValue;
                    // -12345 and 12345 are the bounds of the default wide cut.

                    if (double.TryParse(record.DataColumns[2].ToString(), out ibpValue) && double.TryParse(record.DataColumns[3].ToString(), out fbpValue) && ibpValue < fbpValue && ibpValue > -12345 && fbpValue < 12345 ||
                        (string.Equals(record.DataColumns[2].ToString(), "IBP") || string.Equals(record.DataColumns[2].ToString(), "ibp")) && double.TryParse(record.DataColumns[3].ToString(), out fbpValue) && fbpValue < 12345 ||
                        double.TryParse(record.DataColumns[2].ToString(), out ibpValue) && ibpValue > -12345 && (string.Equals(record.DataColumns[3].ToString(), "FBP") || string.Equals(record.DataColumns[3].ToString(), "fbp")) ||
                        (string.Equals(record.DataColumns[2].ToString(), "IBP") || string.Equals(record.DataColumns[2].ToString(), "ibp")) && (string.Equals(record.DataColumns[3].ToString(), "FBP") || string.Equals(record.DataColumns[3].ToString(), "fbp")))
                    {
                        // enableOk is never changed from true, so this sets OK on.
                        this.EnableOK = enableOk;
                        return;
                    }

                    this.EnableOK = false;
                }
                else
                {
                    // Each unchecked row turns OK off, and so does a checked row that fails. An
                    // empty table leaves it untouched.
                    this.EnableOK = false;
                }
            }
        }

        public IValvariaUnitTable UnitTable
        {
            get
            {
                return this._UnitTable;
            }

            set
            {
                // The value is only stored; no change notification is raised.
                if (this._UnitTable != value)
                {
                    this._UnitTable = value;
                }
            }
        }

        public IValvariaPropertiesForCutsTable Characterization
        {
            get
            {
                return this._characterization;
            }

            set
            {
                this._characterization = value;
            }
        }

        public ComponentPropertyValueAndUnit CutUnit
        {
            get
            {
                return this._cutUnit;
            }

            set
            {
                // This setter notifies the view, but the column tags built earlier keep a
                // reference to the old object.
                this._cutUnit = value;
                this.OnPropertyChanged("CutUnit");
            }
        }

        private string CurrentDecimalSymbol
        {
            // The number decimal separator of the current culture, as used by double.TryParse and
            // ToString here.
            get { return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator; }
        }

        private string UpdateTheDecimalSymbol(string oldString)
        {
            double doubleValue = 0;
            string newString = oldString;
            // Both "." and "," become the current culture's number decimal separator before
            // parsing. With "," as that separator, "350.5" becomes "350,5" and then "350,5000".
            // Text that does not parse is returned with only the replacement applied, so "IBP"
            // comes back unchanged.
            if (oldString.Contains(".") || oldString.Contains(","))
            {
                //Replace the "." or "," according to the modified decimal symbol
                newString = oldString.Replace(".", this.CurrentDecimalSymbol);
                newString = newString.Replace(",", this.CurrentDecimalSymbol);   
            }

            if (double.TryParse(newString, out doubleValue))
            {
                // Parsable text is normalized to four decimals, for example "350.5" becomes
                // "350.5000" when "." is the decimal separator.
                newString = doubleValue.ToString("0.0000", CultureInfo.CurrentCulture);
                return newString;
            }

            return newString;
        }

        /// <summary>
        /// Checks the row whose tag matches plotcutTag. It returns per-column messages in Tips,
        /// indexed like the columns, with index 0 always empty.
        /// </summary>
        public bool ValidateInputValue(PlotCut plotcutTag, out List<string> Tips)
        {
            bool IsValidateSuccess = true;
            // Feedback message for each column
            Tips = new List<string>() { string.Empty, string.Empty, string.Empty, string.Empty };

            // A null tag, or a tag that matches no row, counts as valid, and every tip stays
            // empty.
            if (plotcutTag == null)
            {
                return IsValidateSuccess;
            }

            VALVARIADataRecord record = null;

            foreach (VALVARIADataRecord currentRecord in this.RawData.DataRecords)
            {
                // Rows are matched with PlotCut.Equals against each row's tag; the first match is
                // used.
                if (plotcutTag.Equals(currentRecord.Tag as PlotCut))
                {
                    record = currentRecord;
                    break;
                }
            }

            if (record == null)
            {
                return true;
            }

            bool iscutname = true;
            // The name is trimmed first, so a name made only of spaces fails.
            string cutname = record.DataColumns[1].ToString().Trim();
            if (string.IsNullOrEmpty(cutname) || string.IsNullOrWhiteSpace(cutname))
            {
                Tips[1] = VALVARIAPlotResource.DefineCutValidateString1;
                iscutname = false;
            }

            bool isibp = true;
            // The normalized text is written back into the cell, so checking a row can change what
            // it shows.
            record.DataColumns[2] = this.UpdateTheDecimalSymbol(record.DataColumns[2].ToString());
            double ibpValue;
            // IBP accepts a number or the text IBP or ibp; any other case, such as "Ibp", fails.
            if (record.DataColumns[2] != null && !double.TryParse(record.DataColumns[2].ToString(), out ibpValue)
            && !string.Equals(record.DataColumns[2].ToString(), "IBP")
            && !string.Equals(record.DataColumns[2].ToString(), "ibp"))
            {
                Tips[2] = VALVARIAPlotResource.DefineCutValidateString2;//define cut IBP range correctness
                isibp = false;
            }

            bool isfbp = true;
            record.DataColumns[3] = this.UpdateTheDecimalSymbol(record.DataColumns[3].ToString());
            double fbpValue;
            // FBP accepts a number or the text FBP or fbp.
            if (record.DataColumns[3] != null && !double.TryParse(record.DataColumns[3].ToString(), out fbpValue)
                && !string.Equals(record.DataColumns[3].ToString(), "FBP")
                && !string.Equals(record.DataColumns[3].ToString(), "fbp"))
            {
                Tips[3] = VALVARIAPlotResource.DefineCutValidateString3;//define cut FBP range correctness
                isfbp = false;
            }

            // Order and range are checked only when both cells are numeric; a label on either side
            // skips them.
            if (double.TryParse(record.DataColumns[2].ToString(), out ibpValue) && double.TryParse(record.DataColumns[3].ToString(), out fbpValue))
            {
                // Values within 1e-06 count as equal, for example 350 and 350.0000001, and both
                // cells are flagged.
                if (Math.Abs(ibpValue - fbpValue) < 1e-06)
                {
                    Tips[2] = VALVARIAPlotResource.DefineCutValidateString6;
                    Tips[3] = VALVARIAPlotResource.DefineCutValidateString7;
                    isibp = false;
                    isfbp = false;
                }
                else if (ibpValue - fbpValue > 1e-06)
                {
                    Tips[2] = VALVARIAPlotResource.DefineCutValidateString4;
                    Tips[3] = VALVARIAPlotResource.DefineCutValidateString5;
                    isibp = false;
                    isfbp = false;
                }
                else if (ibpValue < -12345d)
                {
                    Tips[2] = VALVARIABasicScreensResource.DefineCutValidateString6;
                    isibp = false;
                }
                else if (fbpValue > 12345d)
                {
                    Tips[3] = VALVARIABasicScreensResource.DefineCutValidateString7;
                    isfbp = false;
                }
                else
                {
                    // Both numbers passed here, so their tips are cleared; isibp and isfbp are
                    // still true in this branch.
                    Tips[2] = string.Empty;
                    Tips[3] = string.Empty;
                }
            }

            // Success needs the name, IBP and FBP checks all to pass.
            if (iscutname && isibp && isfbp)
            {
                IsValidateSuccess = true;
            }
            else
            {
                IsValidateSuccess = false;
            }

            return IsValidateSuccess;
        }
       
        public bool EnableOK
        {
            get
            {
                return this._EnableOK;
            }

            set
            {
                this._EnableOK = value;
                // Notifies the view so the OK button follows ValidateTable.
                this.OnPropertyChanged("EnableOK");
            }
        }

        public bool EnableDefault
        {
            get
            {
                return this._EnableDefault;
            }

            set
            {
                this._EnableDefault = value;
                this.OnPropertyChanged("EnableDefault");
            }
        }

        /// <summary>
        /// Set by InitPropertyGroups in the constructor and read by GetPropertyGroup.
        /// </summary>
        public List<IValvariaPropertyGroup> PropertyGroups;
        /// <summary>
        /// Resolved in the constructor; GetPropertyGroup reads its GroupList.
        /// </summary>
        public IValvariaPropertyList PropertyList;
        public List<string> UnitList
        {
            get
            {
                return this._UnitList;
            }

            set
            {
                this._UnitList = value;
            }
        }

        /// <summary>
        /// Set from the parent's SelectedAssays; only the first element is read.
        /// </summary>
        public List<IValvariaAssay> assays { get; set; }
        private BelneLia.TorroRex.UI.Infrastructure.VALVARIABasicViewModel _ViewModel;

        /// <summary>
        /// The new modifier hides the base member, so code that reaches this view model through a
        /// VALVARIABasicViewModel reference sees the base ViewModel, not this field.
        /// </summary>
        public new BelneLia.TorroRex.UI.Infrastructure.VALVARIABasicViewModel ViewModel
        {
            get { return this._ViewModel; }
            set { this._ViewModel = value; }
        }

        /// <summary>Raises the PropertyChanged event.</summary>
        /// <param name="property">The name of the changed property.</param>
        private void OnPropertyChanged(string property)
        {
            // Raises nothing when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        
        private IValvariaUnitTable _UnitTable;

        private IValvariaPropertiesForCutsTable _characterization;
        /// <summary>Valvaria Case.</summary>
        private IValvariaCase _valvariaCase;
    }
}
