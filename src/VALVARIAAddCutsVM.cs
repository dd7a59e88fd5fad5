/*
 * Backs a grid dialog for editing plot cuts: rows of a name, a lower temperature and an upper
 * temperature, all in one shared temperature unit. The constructor resolves the unit table,
 * current case and property list from the parent view model's container. BuildData then fills
 * RawData from the passed cuts or from the predefined ones, appends a blank entry row, and binds
 * the records to a BindingDataTable exposed as Table. ValidateInputValue and ValidateTable
 * normalize and check rows and drive EnableOK. Backup snapshots the rows so IsCutsUpdated can
 * compare against them and Restore can reload them, while RestoreDefaultData reloads the
 * predefined cuts converted into the selected unit. CutUnit is shared state: CreateBindingFields
 * overwrites it on every table build, and the temperature column tag holds that same object.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.Utility;


#pragma warning disable CS0169
namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIAAddCutsVM : VALVARIABasicViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Single unit for every cut temperature. The same instance is handed to the temperature
        /// columns' tag in CreateBindingFields, so a change to Unit here is visible through that
        /// tag too.
        /// </summary>
        private ComponentPropertyValueAndUnit _cutUnit = new ComponentPropertyValueAndUnit();
        public ComponentPropertyValueAndUnit CutUnit 
        {
            get { return _cutUnit; }
            set 
            {
                _cutUnit = value;
                OnPropertyChanged("CutUnit");
            }
        }

        /// <summary>
        /// Current case, read by CreateBindingFields.
        /// </summary>
        private IValvariaCase _valvariaCase;

        private IValvariaUnitTable _UnitTable;
        /// <summary>
        /// Set only by the constructor here, and unlike the other properties it raises no change
        /// notification.
        /// </summary>
        public IValvariaUnitTable UnitTable
        {
            get
            {
                return _UnitTable;
            }
            set
            {
                if (_UnitTable != value)
                {
                    _UnitTable = value;
                }
            }
        }

        public List<IValvariaPropertyGroup> PropertyGroups;
        public IValvariaPropertyList PropertyList;
        public bool NeedToRestore;

        /// <summary>
        /// Cuts to load on the next BuildBindingData. That method empties this list after copying
        /// it, so later builds fall back to the predefined cuts.
        /// </summary>
        private List<PlotCut> _PreviousCutsList;

        /// <summary>
        /// Each record holds three columns (name, lower temperature, upper temperature) with the
        /// source PlotCut as Tag. The build and restore methods append one blank entry row last,
        /// which CutsList, Backup, IsCutsUpdated and ValidateTable leave out.
        /// </summary>
        private VALVARIADataCollection _rawData = new VALVARIADataCollection();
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
        /// Set by ValidateTable to whether every row before the blank one is valid.
        /// </summary>
        private bool _EnableOK = true;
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

        private bool _EnableDefault = true;
        public bool EnableDefault
        {
            get
            {
                return _EnableDefault;
            }
            set
            {
                _EnableDefault = value;
                OnPropertyChanged("EnableDefault");
            }
        }


        /// <summary>
        /// Names of the units in the Temperature dimension; CreateBindingFields keeps a cut unit
        /// only if it appears here.
        /// </summary>
        private List<string> _UnitList = new List<string>();
        public List<string> UnitList
        {
            get
            {
                return _UnitList;
            }
            set
            {
                _UnitList = value;
            }
        }

        /// <summary>
        /// Parent view model passed to the constructor; its Container supplies the unit table, the
        /// document and the property list.
        /// </summary>
        private VALVARIABasicViewModel _ViewModel;
        public VALVARIABasicViewModel ViewModel
        {
            get
            {
                return _ViewModel;
            }
            set
            {
                _ViewModel = value;
            }
        }

        public VALVARIAAddCutsVM(VALVARIAPlotParentViewModel VM, List<PlotCut> cutslist)
        {
            ViewModel = VM;
            UnitTable = VM.Container.Resolve<IValvariaUnitTable>();
            _valvariaCase = VM.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            // Kept by reference, so the BuildData call at the end of the constructor, through
            // BuildBindingData, empties the caller's list.
            _PreviousCutsList = cutslist;

            // PropertyGroups gets its own list, so adding or removing entries in it leaves the
            // resolved group list unchanged.
            var group = VM.Container.Resolve<IValvariaPropertyList>().GroupList;
            PropertyGroups = new List<IValvariaPropertyGroup>();
            foreach (var item in group.Groups)
            {
                PropertyGroups.Add(item);
            }
            PropertyList = VM.Container.Resolve<IValvariaPropertyList>();

            UnitList = new List<string>();
            // Filled before BuildData because CreateBindingFields checks the cut unit against this
            // list.
            foreach (var item in this.UnitTable.FindDimension("Temperature").Values)
            {
                this.UnitList.Add(item.Name);
            }
            // Provisional: CreateBindingFields resets CutUnit.Unit from the first cut's unit, or
            // to C when that is empty or not in UnitList.
            if (cutslist != null && cutslist.Count > 0)
            {
                this.CutUnit.Unit = cutslist.First().Unit;
            }
            else
            {
                this.CutUnit.Unit = string.Empty;
            }

            BuildData();
        }

        #region "DataChange tracking"

        /// <summary>
        /// Snapshot written by Backup with the blank row removed; IsCutsUpdated compares against it
        /// and Restore reloads it.
        /// </summary>
        private List<PlotCut> _bkpCuts = new List<PlotCut>();
        private string _bkpCutsUnit = string.Empty;

        /// <summary>
        /// True when the rows differ from the last Backup: in count, in unit, or in any name or
        /// temperature text, row by row. Example: a backup of 3 cuts against 4 records (3 plus
        /// blank) passes the count check, while 5 records returns true at once.
        /// </summary>
        public bool IsCutsUpdated
        {
            get
            {
               
                bool updated = false;
                if ((RawData.DataRecords.Count - 1) != _bkpCuts.Count)
                {
                    return true;
                }

                if (!string.Equals(this.CutUnit.Unit, this._bkpCutsUnit))
                {
                    return true;
                }

                for (int i = 0; i < _bkpCuts.Count; i++)
                {
                   // Compares the text now in each cell with strings Backup built through the same
                   // ToString calls, so untouched rows match.
                   VALVARIADataRecord record = RawData.DataRecords[i]; 
                    if (!record.DataColumns[0].ToString().Equals(_bkpCuts[i].Name))
                    {
                        return true;
                    }
                    if (!record.DataColumns[1].ToString().Equals(_bkpCuts[i].LowerTemperature))
                    {
                        return true;
                    }
                    if (!record.DataColumns[2].ToString().Equals(_bkpCuts[i].UpperTemperature))
                    {
                        return true;
                    }
                }
                return updated;
            }
        }

        /// <summary>
        /// Builds new PlotCut objects from every row but the trailing blank one, each given the
        /// current CutUnit.Unit; changing the returned list does not touch the rows.
        /// </summary>
        public List<PlotCut> CutsList
        {
            get
            {
                List<PlotCut> retCuts = new List<PlotCut>();
                for (int i = 0; i < RawData.DataRecords.Count - 1; i++)
                {
                    VALVARIADataRecord record = RawData.DataRecords[i];
                    PlotCut plotCut = new PlotCut(record.DataColumns[0].ToString(), record.DataColumns[1].ToString(), record.DataColumns[2].ToString(), this.CutUnit.Unit);
                    retCuts.Add(plotCut);
                }
                return retCuts;
            }
        }

        /// <summary>
        /// Reloads the predefined cuts, treating their numeric temperatures as C and converting
        /// them into the currently selected unit, then rebuilds Table.
        /// </summary>
        public void RestoreDefaultData()
        {
            //User restore to default values
            //get current case temperature unit

            IValvariaUnitValue unitDefaultNeed = UnitTable.FindDimension("Temperature").FindValue("C");  //for default cut temperature
            // Looked up before CreateBindingFields runs, because that call overwrites CutUnit.Unit
            // with the predefined cuts' unit or C; the assignment after the loop restores the
            // selected unit.
            IValvariaUnitValue unitChanged = UnitTable.FindDimension("Temperature").FindValue(CutUnit.Unit);

            RawData.Clear();
            ObservableCollection<PlotCut> cuts = PlotPredefinedValues.ClonePredefinedCuts();
            BindingDataTable table = new BindingDataTable(CreateBindingFields(cuts.First().Unit));

            foreach (var item in cuts)
            {
                item.Unit = unitChanged.Name;

                // IBP and FBP markers stay as text. Only numbers are converted, by way of SI:
                // parse, convert from C to SI, then from SI to the selected unit.
                if (!string.Equals("ibp", item.LowerTemperature.ToString().ToLowerInvariant()))
                {
                    // double.Parse uses the current culture and throws on text that is not a
                    // number.
                    double a = double.Parse(item.LowerTemperature.ToString());

                    double k = unitDefaultNeed.ConvertToSI(a);
                    a = unitChanged.ConvertSIToThis(k);

                    item.LowerTemperature = a.ToString();
                }

                if (!string.Equals("fbp", item.UpperTemperature.ToString().ToLowerInvariant()))
                {
                    double a = double.Parse(item.UpperTemperature.ToString());
                    double k = unitDefaultNeed.ConvertToSI(a);
                    a = unitChanged.ConvertSIToThis(k);

                    item.UpperTemperature = a.ToString();
                }

                VALVARIADataRecord recoder = new VALVARIADataRecord() ;
                recoder.Tag = item;
                recoder.DataColumns.Add(item.Name);
                recoder.DataColumns.Add(item.LowerTemperature);
                recoder.DataColumns.Add(item.UpperTemperature);
                this.RawData.DataRecords.Add(recoder);
            }
            this.CutUnit.Unit = unitChanged.Name;
            // The blank row is added after the cuts and before binding and validation, in the same
            // order BuildBindingData uses.
            AddBlankRow();
            table.ItemsSource = this.RawData.DataRecords;
            ValidateTable();
            this.Table = table;
        }

        /// <summary>
        /// Rebuilds the rows from the Backup snapshot. It needs at least one backed-up cut, because
        /// First() throws on an empty list.
        /// </summary>
        public void Restore()
        {
            BindingDataTable table = new BindingDataTable(CreateBindingFields(_bkpCuts.First().Unit));
            RawData.Clear();

            foreach (var item in _bkpCuts)
            {
                VALVARIADataRecord recoder = new VALVARIADataRecord();
                VALVARIADataTag tag = new VALVARIADataTag();
                tag.UnitTable = UnitTable;
                tag.DataType = VALVARIADataColumnType.Number;

                recoder.Tag = item;
                recoder.DataColumns.Add(item.Name);
                recoder.DataColumns.Add(item.LowerTemperature);
                recoder.DataColumns.Add(item.UpperTemperature);
                this.RawData.DataRecords.Add(recoder);
            }
            // Set after CreateBindingFields, which may have replaced the unit with C.
            this.CutUnit.Unit = _bkpCuts.First().Unit;
            AddBlankRow();
            table.ItemsSource = this.RawData.DataRecords;
            ValidateTable();
            this.Table = table;
        }

        /// <summary>
        /// Copies every row into a PlotCut with the current unit, then drops the last copy, which
        /// is the blank entry row.
        /// </summary>
        public void Backup()
        {
            _bkpCuts.Clear();
            foreach (var item in this.RawData.DataRecords)
            {
                PlotCut cut = new PlotCut(item.DataColumns[0].ToString(), item.DataColumns[1].ToString(), item.DataColumns[2].ToString(), this.CutUnit.Unit);
                _bkpCuts.Add(cut);
            }
            //merely exclude the last blank row
            if (_bkpCuts.Count > 0 )
            {
                _bkpCuts.Remove(_bkpCuts.Last());
            }
            // An empty or whitespace-only unit is stored as C.
            if (string.IsNullOrEmpty(this.CutUnit.Unit) || string.IsNullOrWhiteSpace(this.CutUnit.Unit))
            {
                _bkpCutsUnit = "C";
            }
            else
            {
                _bkpCutsUnit = this.CutUnit.Unit;
            }
           
        }

        /// <summary>
        /// Rows are matched by PlotCut.Equals on the record Tag. If several match, the last one is
        /// removed.
        /// </summary>
        public void DeletePlotCut(PlotCut pc)
        {
            if (this.RawData.DataRecords != null && this.RawData.DataRecords.Count >= 0)
            {
                VALVARIADataRecord recordToDel = null;
                foreach (VALVARIADataRecord onerecord in this.RawData.DataRecords)
                {
                    // Tag is cast with as, so a record whose tag is not a PlotCut passes null to
                    // Equals.
                    if (pc.Equals(onerecord.Tag as PlotCut))
                    {
                        recordToDel = onerecord;
                    }
                }

                if (recordToDel != null)
                {
                    this.RawData.DataRecords.Remove(recordToDel);
                    // Table itself is not replaced; raising its change notification lets bindings
                    // refresh after the removal.
                    OnPropertyChanged("Table");
                }
            }          
        }

        /// <summary>
        /// Takes the unit from the first cut, so lpc must not be empty. The list is copied, so
        /// BuildData, which clears _PreviousCutsList, leaves the caller's list intact.
        /// </summary>
        public void UpdateUnitAndPreviousCutsList(List<PlotCut> lpc)
        {
            this.CutUnit.Unit = lpc.First().Unit;
            this._PreviousCutsList = lpc.ToList();
            BuildData();
        }
        #endregion



        #region "Wzd's Binding"

        private DataTable _table;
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
        /// Replacing Table raises its change notification so the grid rebinds.
        /// </summary>
        public override void BuildData()
        {
            Table = BuildBindingData();
        }

        /// <summary>
        /// Clears RawData and refills it from _PreviousCutsList when that has cuts, otherwise from
        /// a clone of the predefined cuts. It then appends the blank row, binds the records, runs
        /// ValidateTable and returns the table. Creating the binding fields first also sets
        /// CutUnit.Unit from the first cut.
        /// </summary>
        public DataTable BuildBindingData()
        {
            RawData.Clear();
            BindingDataTable table;

            //Check previous cut
            if (_PreviousCutsList != null && _PreviousCutsList.Count > 0)
            {
                //copy previous cut to data table
                table = new BindingDataTable(CreateBindingFields(_PreviousCutsList.First().Unit));
                foreach (var item in _PreviousCutsList)
                {
                    VALVARIADataRecord recordNew = new VALVARIADataRecord();
                    recordNew.DataColumns.Add(item.Name);
                    recordNew.DataColumns.Add(item.LowerTemperature);
                    recordNew.DataColumns.Add(item.UpperTemperature);
                    // The Tag keeps the PlotCut so DeletePlotCut and ValidateInputValue can find
                    // this row again.
                    recordNew.Tag = item;
                    RawData.DataRecords.Add(recordNew);
                }

                AddBlankRow();               
                
                //bind table
                table.ItemsSource = RawData.DataRecords;
               
                //clear previous cut to be used by next time
                _PreviousCutsList.Clear();
                // Validation runs on the final row set, including the blank row that ValidateTable
                // skips.
                ValidateTable();
                return table;
            }
            else
            {
                //copy from default cut template
                ObservableCollection<PlotCut> cuts = PlotPredefinedValues.ClonePredefinedCuts();
                // As in the other branch, the first predefined cut's unit sets CutUnit.Unit,
                // falling back to C.
                table = new BindingDataTable(CreateBindingFields(cuts.First().Unit));
                foreach (var item in cuts)
                {
                    VALVARIADataRecord recordNew = new VALVARIADataRecord();

                    VALVARIADataTag tag = new VALVARIADataTag();
                    tag.UnitTable = UnitTable;
                    tag.DataType = VALVARIADataColumnType.Number;

                    recordNew.Tag = item;
                    recordNew.DataColumns.Add(item.Name);
                    recordNew.DataColumns.Add(item.LowerTemperature);
                    recordNew.DataColumns.Add(item.UpperTemperature);
                    RawData.DataRecords.Add(recordNew);
                }
                AddBlankRow();

                //bind table
                table.ItemsSource = RawData.DataRecords;
                ValidateTable();

                return table;
                
            }
        }

        /// <summary>
        /// Builds the three grid columns, bound to DataColumns by index [0], [1] and [2]. As a side
        /// effect it sets CutUnit.Unit to UnitString when that names a unit in UnitList, and
        /// otherwise to C; an empty string or a name missing from the Temperature dimension gives
        /// C.
        /// </summary>
        private IEnumerable<BindingDataColumn> CreateBindingFields(string UnitString)
        {
            var retList = new List<BindingDataColumn>();

            string currentTemperatureUnit = VALVARIAUtility.GetCurrentUnitFromCase(_valvariaCase, "Temperature").Name;

            BindingDataColumn cutName = new BindingDataColumn("[0]")
            {
                Header = Localization.VALVARIABasicScreensResource.Name,
                DefaultDataType = DataRow.StringType,
                Width = 120,
                Tag = null,
                CanSorting = false,
                BindingMode = BindingMode.TwoWay
            };
            retList.Add(cutName);
            
            if (!string.IsNullOrEmpty(UnitString) && UnitList.Contains(UnitString))
            {
                CutUnit.Unit = UnitString;
            }
            else
            {
                CutUnit.Unit = "C";
            }


            // One tag instance is shared by both temperature columns and holds a reference to the
            // CutUnit object itself rather than its current unit string.
            VALVARIADataTag tag = new VALVARIADataTag();
            tag.UnitTable = UnitTable;
            tag.DataType = VALVARIADataColumnType.Number;
            tag.TemperatureUnitForPIMS = CutUnit;

            BindingDataColumn columnIBP = new BindingDataColumn("[1]")
            {
                Header = Localization.VALVARIABasicScreensResource.TextIBP,
                DefaultDataType = DataRow.StringType,
                Width = 100,
                Tag = tag,
                CanSorting = false,
                BindingMode = BindingMode.TwoWay
            };
            retList.Add(columnIBP);

            BindingDataColumn columnFBP = new BindingDataColumn("[2]")
            {
                Header = Localization.VALVARIABasicScreensResource.TextFBP,
                DefaultDataType = DataRow.StringType,
                Width = 100,
                Tag = tag,
                CanSorting = false,
                BindingMode = BindingMode.TwoWay
            };
            retList.Add(columnFBP);
            return retList;
        }
        #endregion

        #region "validate check"

        /// <summary>
        /// Appends an empty entry row with a fresh PlotCut tag and stores that tag in LastRowTag,
        /// so callers can tell the entry row apart from real cuts.
        /// </summary>
        public void AddBlankRow()
        {
            VALVARIADataRecord recordNew = new VALVARIADataRecord();
            PlotCut blankCut = new PlotCut();
            LastRowTag = blankCut;
            recordNew.Tag = blankCut;
            recordNew.DataColumns.Add(string.Empty);
            recordNew.DataColumns.Add(string.Empty);
            recordNew.DataColumns.Add(string.Empty);
            RawData.DataRecords.Add(recordNew);
        }

        private PlotCut _LastRowTag = new PlotCut();
        public PlotCut LastRowTag
        {
            get
            {
                return _LastRowTag;
            }

            set
            {
                _LastRowTag = value;               
            }
        }

        

        /// <summary>
        /// Decimal separator of the current culture, read on each access.
        /// </summary>
        private string CurrentDecimalSymbol
        {
            get
            {
                return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            }
        }

        /// <summary>
        /// Turns every '.' and ',' into the current culture's decimal separator before parsing;
        /// with '.' as the separator, "12,5" becomes "12.5". Text with neither character is
        /// returned unchanged.
        /// </summary>
        private string UpdateTheDecimalSymbol(string oldString)
        {
            string newString = oldString;
            if (oldString.Contains('.') || oldString.Contains(','))
            {
                newString = oldString.Replace(".", CurrentDecimalSymbol);
                newString = newString.Replace(",", CurrentDecimalSymbol);
            }
            return newString;
        }

        /// <summary>
        /// Validates and normalizes the row whose Tag equals plotcutTag, and fills Tips with one
        /// message per column (name, lower, upper), left empty when that column is fine. A null
        /// tag, or a tag with no matching row, counts as valid. Unlike DeletePlotCut, it stops at
        /// the first matching row.
        /// </summary>
        public bool ValidateInputValue(PlotCut plotcutTag, out List<string> Tips)
        {
            bool bValid = true;
            Tips = new List<string> { string.Empty, string.Empty, string.Empty };
            if (plotcutTag == null)
            {
                return bValid;
            }

            VALVARIADataRecord recordNeedValidated = null;
            foreach (VALVARIADataRecord onerecord in RawData.DataRecords)
            {
                if (plotcutTag.Equals(onerecord.Tag as PlotCut))
                {
                    recordNeedValidated = onerecord;
                    break;
                }
            }

            if (recordNeedValidated == null)
            {
                return true;
            }

            bool isNameValid = true;
            bool isIBPValid = true;
            bool isFBPValid = true;

            #region "Name validate"
            //Name can not empty
            string name = recordNeedValidated.DataColumns[0].ToString().Trim();
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
            {
                Tips[0]= (Localization.VALVARIAPlotResource.AddCutsValidateString7);
                isNameValid = false;
            }
            #endregion

            #region "Temperature value validate and check"
            double ibp;
            if (!recordNeedValidated.DataColumns[1].ToString().ToLowerInvariant().Equals("ibp"))
            {
                // The cell is rewritten in place: the separator is fixed first, and if the text
                // then parses, it is replaced by the number's own ToString. With '.' as the
                // separator, "12,50" is stored as "12.5".
                recordNeedValidated.DataColumns[1] = UpdateTheDecimalSymbol(recordNeedValidated.DataColumns[1].ToString());
                if (!double.TryParse(recordNeedValidated.DataColumns[1].ToString(), out ibp))
                {
                    Tips[1] = (Localization.VALVARIAPlotResource.AddCutsValidateString1);
                    isIBPValid = false;
                }
                else 
                {
                    recordNeedValidated.DataColumns[1] = ibp.ToString(); //always store real number in data column
                }
            }
            else
            {
                recordNeedValidated.DataColumns[1] = "IBP";   //re-write string as ibp, may be user type "IbP"
            }

            double fbp;
            if (!recordNeedValidated.DataColumns[2].ToString().ToLowerInvariant().Equals("fbp"))
            {
                recordNeedValidated.DataColumns[2] = UpdateTheDecimalSymbol(recordNeedValidated.DataColumns[2].ToString());
                if (!double.TryParse(recordNeedValidated.DataColumns[2].ToString(), out fbp))
                {
                    Tips[2] = (Localization.VALVARIAPlotResource.AddCutsValidateString2);
                    isFBPValid = false;
                }
                else 
                {
                    recordNeedValidated.DataColumns[2] = fbp.ToString(); //always store real number in data column
                }
            }
            else
            {
                recordNeedValidated.DataColumns[2] = "FBP";   //re-write string as fbp, may be user type "FbP"
            }

            // Order is checked only when both cells are numbers, so an IBP or FBP marker skips it.
            // Values within 0.000001 count as equal: IBP 100 with FBP 100.0000005 gets the
            // equal-value messages, and IBP 200 with FBP 150 gets the order messages.
            if (double.TryParse(recordNeedValidated.DataColumns[1].ToString(), out ibp) && double.TryParse(recordNeedValidated.DataColumns[2].ToString(), out fbp))
            {
                if (Math.Abs(ibp - fbp) < 0.000001)
                {
                    Tips[1] = (Localization.VALVARIAPlotResource.AddCutsValidateString5);
                    Tips[2] = (Localization.VALVARIAPlotResource.AddCutsValidateString6);
                    isFBPValid = false;
                    isIBPValid = false;
                }
                else if (ibp - fbp > 0.000001)
                {
                    Tips[1] = (Localization.VALVARIAPlotResource.AddCutsValidateString3);
                    Tips[2] = (Localization.VALVARIAPlotResource.AddCutsValidateString4);
                    isFBPValid = false;
                    isIBPValid = false;
                }
                else
                {
                    // Reached only when both values parsed, so no parse message is being cleared.
                    Tips[1] = string.Empty;
                    Tips[2] = string.Empty;
                }
            }

            #endregion

            if (isNameValid && isIBPValid && isFBPValid)
            {
                bValid = true;
            }
            else
            {
                bValid = false;
            }
            return bValid;
        }

        /// <summary>
        /// Checks every row but the last, which is the blank entry row, and sets EnableOK, stopping
        /// at the first invalid row. A valid row has a non-blank name, and each temperature is
        /// either its marker or a number. With only the blank row, or no rows at all, the loop
        /// never runs and EnableOK becomes true. Cells are not rewritten here.
        /// </summary>
        public void ValidateTable()
        {
            //first deduct the last blank record in table
            bool isTableValid = true;
            for (int i = 0; i < RawData.DataRecords.Count - 1; i++)
            {
                VALVARIADataRecord record = RawData.DataRecords[i];
                
                //At least one character not whitespace
                string name = record.DataColumns[0].ToString().Trim();
                if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
                {
                    isTableValid = false;
                    break;
                }

                // The marker test compares lower-cased text, so "IbP" passes here without being
                // rewritten.
                double ibp;
                if (!record.DataColumns[1].ToString().ToLowerInvariant().Equals("ibp"))
                {
                    if (!double.TryParse(record.DataColumns[1].ToString(), out ibp))
                    {
                        isTableValid = false;
                        break;
                    }
                }


                double fbp;
                if (!record.DataColumns[2].ToString().ToLowerInvariant().Equals("fbp"))
                {
                    if (!double.TryParse(record.DataColumns[2].ToString(), out fbp))
                    {
                        isTableValid = false;
                        break;
                    }
                }

                //Valid values but ibp>=fbp
                if (double.TryParse(record.DataColumns[1].ToString(), out ibp) && double.TryParse(record.DataColumns[2].ToString(), out fbp) && ibp>=fbp)
                {
                    // Equal values fail here by exact comparison, without the 0.000001 tolerance
                    // that ValidateInputValue uses.
                    isTableValid = false;
                    break;
                }
            }
            EnableOK = isTableValid;
        }

        /// <summary>
        /// Ignores a null or empty list; otherwise removes each cut through DeletePlotCut, which
        /// raises a Table change for each removed row.
        /// </summary>
        public void RemoveSelectedRows(List<PlotCut> pcl)
        {
            if (pcl == null || pcl.Count == 0)
            {
                return;
            }
            foreach (PlotCut pc in pcl)
            {
                this.DeletePlotCut(pc);
            }
        }

        #endregion
        /// <summary>
        /// Hides the base class event with new. Because the class lists INotifyPropertyChanged
        /// itself, subscribers through that interface, such as WPF bindings, attach to this event,
        /// and OnPropertyChanged raises only this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }


    }
}
#pragma warning restore CS0169
