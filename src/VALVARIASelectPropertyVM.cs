/*
 * Backs a two-axis property picker. It takes a map of group names to allowed property names,
 * merges in each formula property from the container's master group list, adds a combined list
 * under the localized All text, and exposes bindable lists and selections for a Y1 and a Y2 axis.
 * The constructor must run its steps in order, because every lookup afterwards reads
 * PropertyFilterDictionary, which only updateUserAddedProps sets. Selecting a property name
 * resolves it through that dictionary and the master list to an IValvariaProperty, which supplies
 * the unit, parameter and estimation-method fields. setY1 and setY2 load a saved PlotProperty, and
 * getY1Property, getY2Property and ResultPropertyList read the selections back. Every property
 * change re-evaluates the command's CanExecute, which validates the parameter values.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Each bindable setter raises PropertyChanged, and the same notification also refreshes the
    /// command's enabled state.
    /// </summary>
    public class VALVARIASelectPropertyVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Unit set of the current case, captured once in the constructor; default property and
        /// parameter units are read from it.
        /// </summary>
        IValvariaUnitSet _CurrentUnits;
        /// <summary>
        /// Maps each group name to its sorted property names, plus the extra All key. Every lookup
        /// reads it, and updateUserAddedProps sets it.
        /// </summary>
        Dictionary<string, List<string>> _PropertyFilterDictionary;
        /// <summary>
        /// Deep copy of the dictionary passed to the constructor, so edits made here never reach
        /// the caller's lists.
        /// </summary>
        Dictionary<string, List<string>> _OriginalPropertyFilterDictionary;

        public Dictionary<string, List<string>> PropertyFilterDictionary
        {
            get { return _PropertyFilterDictionary; }
            set { _PropertyFilterDictionary = value; }
        }

        public Dictionary<string, List<string>> OriginalPropertyFilterDictionary
        {
            get { return _OriginalPropertyFilterDictionary; }
            set { _OriginalPropertyFilterDictionary = value; }
        }
        IUnityContainer _Container;

        private IUnityContainer Container
        {
            get { return _Container; }
            set { _Container = value; }
        }

        /// <summary>
        /// Maps each filtered master group to those IValvariaProperty objects whose names appear in
        /// its filter list. It is filled once by initializeGroupPropertyDictionary, and Add throws
        /// if the same group object appears twice.
        /// </summary>
        private Dictionary<IValvariaPropertyGroup, List<IValvariaProperty>> _GroupPropListDict = new Dictionary<IValvariaPropertyGroup, List<IValvariaProperty>>();


        /// <summary>
        /// Resolves the document only to reach the current case and its units. The calls below
        /// depend on their order.
        /// </summary>
        public VALVARIASelectPropertyVM(IUnityContainer container, Dictionary<string, List<string>> FilterDictionary)
        {
            Container = container;
            var doc = Container.Resolve<IValvariaDocument>();
            var objCase = doc.GetCurrentCase();
            _CurrentUnits = objCase.CurrentUnits;

            // Copies the input first, so the merging below works on private lists.
            OriginalPropertyFilterDictionary = DeepCopyDict(FilterDictionary);
            // Created before any bindable property is set, so each OnPropertyChanged raised from
            // setDefaultSettings can already raise CanExecuteChanged.
            this.DetermineButtonStatusCommand = new DelegateCommand<object>(ExecuteDetermineButtonStatusCommand, CanExecuteDetermineButtonStatusCommand);
            // Must come before the next two calls, because both read PropertyFilterDictionary,
            // which is null until this runs.
            this.updateUserAddedProps();
            this.initializeGroupPropertyDictionary();
            // Fills both axes with the first group and its first property. First throws if either
            // list is empty.
            this.setDefaultSettings();    
        }

        /// <summary>
        /// Copies each list into a new one. Strings are immutable, so copying the lists is enough
        /// to keep the two dictionaries independent. Duplicate keys cannot occur, because the
        /// source is itself a dictionary.
        /// </summary>
        private Dictionary<string, List<string>> DeepCopyDict(Dictionary<string, List<string>> oriDict)
        {
            Dictionary<string, List<string>> newDict = new Dictionary<string, List<string>>();
            foreach (KeyValuePair<string, List<string>> pair in oriDict)
            {
                List<string> sourceList = new List<string>();
                pair.Value.ForEach(s =>
                {
                    sourceList.Add(s);
                });
                newDict.Add(pair.Key, sourceList);
            }
            return newDict;
        }

        /// <summary>
        /// Merges each formula property of the master group list into the filter lists, then adds
        /// the combined All list and sorts every list.
        /// </summary>
        private void updateUserAddedProps()
        { 
            // Same reference as OriginalPropertyFilterDictionary, so the edits below, including
            // the All key, show through both properties.
            Dictionary<string, List<string>> newPropertyFilterDictionary = OriginalPropertyFilterDictionary;
            IValvariaPropertyList masterPropertyGroupList = Container.Resolve<IValvariaPropertyList>();            
            var groupList = masterPropertyGroupList.GroupList;
            foreach (IValvariaPropertyGroup group in groupList.Groups)
            {
                // Groups without a property collection are skipped.
                if (group.Properties != null)
                {
                    if (group.Properties.Count(p=>p.IsFormula) > 0)
                    {
                        // Only properties flagged IsFormula are collected; their names, not the
                        // objects, go into the filter.
                        List<IValvariaProperty> formulaPropertyList = group.Properties.Where(p=>p.IsFormula) != null ? group.Properties.Where(p=>p.IsFormula).ToList() : new List<IValvariaProperty>();
                        if (formulaPropertyList.Count > 0)
                        {
                            List<string> userPropertyName = new List<string>();
                            formulaPropertyList.ForEach(p =>
                            {
                                userPropertyName.Add(p.Name);
                            }
                            );

                            // Appends to an existing group's list. Names already present are added
                            // again, so duplicates are possible. Example: list [B, D] plus formula
                            // A sorts to [A, B, D].
                            if (newPropertyFilterDictionary.ContainsKey(group.Name))
                            {
                                var propList = newPropertyFilterDictionary[group.Name];
                                propList.AddRange(userPropertyName);
                                propList.Sort();
                                newPropertyFilterDictionary[group.Name] = propList;
                            }
                            else
                            {
                                // A group missing from the filter gets a new entry holding only
                                // its formula names.
                                userPropertyName.Sort();
                                newPropertyFilterDictionary.Add(group.Name, userPropertyName);
                            }
                        }
                    }
                }
            }
            // From here on, every method in the class reads this dictionary.
            PropertyFilterDictionary = newPropertyFilterDictionary;
            // Builds the All list from every group's names, keeping duplicates when a name sits in
            // more than one group.
            var allList = new List<string>();
            foreach (KeyValuePair<string, List<string>> kv in PropertyFilterDictionary)
            {
                if (kv.Value != null)
                {
                    foreach (string str in kv.Value)
                    {
                        allList.Add(str);
                    }
                }
            }
            allList.Sort();
            // Dictionary.Add throws ArgumentException if the incoming filter already had a key
            // equal to the All text.
            PropertyFilterDictionary.Add(VALVARIAPlotResource.Text_SelectPropertyDlg_All, allList);
          
            // Sorts every list, including groups that received no formula properties. List.Sort
            // uses the default comparer, which compares strings by the current culture.
            List<string> key2 = PropertyFilterDictionary.Keys.ToList();
            if (key2 != null)
                if (key2.Count > 0)
                {
                    key2.ForEach(key =>
                    {
                        List<string> source = PropertyFilterDictionary[key];
                        source.Sort();
                        PropertyFilterDictionary[key] = source;
                    }
                    );
                }
          
        }

        /// <summary>
        /// Pairs each master group that has a filter key with the IValvariaProperty objects whose
        /// names its filter list holds. The All key pairs with nothing unless a master group shares
        /// its name.
        /// </summary>
        private void initializeGroupPropertyDictionary()
        {
            IValvariaPropertyList masterPropertyGroupList = Container.Resolve<IValvariaPropertyList>();
            IValvariaPropertyGroupList groupList = masterPropertyGroupList.GroupList;
            List<IValvariaPropertyGroup> groups = new List<IValvariaPropertyGroup>();
            foreach (IValvariaPropertyGroup group in groupList.Groups)
            {
                // Only groups with a filter key are kept, in master-list order.
                if (this.PropertyFilterDictionary.ContainsKey(group.Name))
                {
                    groups.Add(group);
                }
            }
            foreach (IValvariaPropertyGroup group in groups)
            {
                List<IValvariaProperty> properties = new List<IValvariaProperty>();
                // Keeps the master group's property order, not the sorted filter order.
                foreach (IValvariaProperty prop in group.Properties)
                {
                    if (this.PropertyFilterDictionary != null)
                    {
                        if (this.PropertyFilterDictionary[group.Name].Contains(prop.Name))
                        {
                            properties.Add(prop);
                        }
                    }
                    else
                    {
                        properties.Add(prop);
                    }
                }
                _GroupPropListDict.Add(group, properties);
            } 
        }

        /// <summary>
        /// Gives both axes identical defaults: the first group, which getGroupList makes the All
        /// text, and the alphabetically first name in that list. Each dependent field is then read
        /// from that property.
        /// </summary>
        private void setDefaultSettings()
        {
            GroupList_Y1 = getGroupList();
            GroupItem_Y1 = GroupList_Y1.First();
            PropList_Y1 = getPropertyListByGroup(GroupItem_Y1);
            // Alphabetically first name of the combined list; First throws if the All list is
            // empty.
            PropItem_Y1 = PropList_Y1.First();
            PropUnitList_Y1 = getUnitListByProperty(PropItem_Y1);
            PropUnitItem_Y1 = getCurrentUnitByProperty(PropItem_Y1);
            ParaName_Y1 = getParaNameByProperty(PropItem_Y1);
            ParaUnitList_Y1 = getParaUnitsByProperty(PropItem_Y1);
            ParaUnitItem_Y1 = getDefaultParaUnitByProperty(PropItem_Y1);
            ParaValue_Y1 = getDefaultParaValueByProperty(PropItem_Y1);
            ParaType_Y1 = getValvariaValueTypeByProperty(PropItem_Y1);
            string groupName = GetGroupNameByProperty(PropItem_Y1);
            // Only properties whose first matching key is Distillation or Index get an
            // estimation-method list. Every other property sets both method fields to null.
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                MethodList_Y1 = getMethodsByProperty(PropItem_Y1);
                MethodItem_Y1 = getDefaultMethodByProperty(PropItem_Y1);
            }
            else
            {
                MethodList_Y1 = null;
                MethodItem_Y1 = null;
            }

            // Repeats the Y1 steps for Y2, so both axes start with the same property.
            GroupList_Y2 = getGroupList();
            GroupItem_Y2 = GroupList_Y2.First();
            PropList_Y2 = getPropertyListByGroup(GroupItem_Y2);
            PropItem_Y2 = PropList_Y2.First();
            PropUnitList_Y2 = getUnitListByProperty(PropItem_Y2);
            PropUnitItem_Y2 = getCurrentUnitByProperty(PropItem_Y2);
            ParaName_Y2 = getParaNameByProperty(PropItem_Y2);
            ParaUnitList_Y2 = getParaUnitsByProperty(PropItem_Y2);
            ParaUnitItem_Y2 = getDefaultParaUnitByProperty(PropItem_Y2);
            ParaValue_Y2 = getDefaultParaValueByProperty(PropItem_Y2);
            ParaType_Y2 = getValvariaValueTypeByProperty(PropItem_Y2);
            groupName = GetGroupNameByProperty(PropItem_Y2);
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                MethodList_Y2 = getMethodsByProperty(PropItem_Y2);
                MethodItem_Y2 = getDefaultMethodByProperty(PropItem_Y2);               
            }
            else
            {
                MethodList_Y2 = null;
                MethodItem_Y2 = null;
            }
        }

        /// <summary>
        /// Returns the sorted keys with the All text moved to the front. Example: keys Index,
        /// Density and the All text become the All text, Density, Index.
        /// </summary>
        private List<string> getGroupList()
        {
            List<string> lstGroup = new List<string>();
            foreach (KeyValuePair<string, List<string>> kv in PropertyFilterDictionary)
            {
                lstGroup.Add(kv.Key);                
            }
            lstGroup.Sort();
            var allStr = VALVARIAPlotResource.Text_SelectPropertyDlg_All;
            // Remove then Insert keeps the All text first whatever its sort position.
            lstGroup.Remove(allStr);
            lstGroup.Insert(0, allStr);
            return lstGroup;
        }

        /// <summary>
        /// Loads a saved Y1 selection. An empty or unresolvable name returns before any field
        /// changes, leaving the current values in place.
        /// </summary>
        public void setY1(PlotProperty prop)
        {
            if (prop == null || string.IsNullOrEmpty(prop.Property))
            {
                return;
            }
            // Null when no non-"All" list holds the name, or when the master group list has no
            // match for it.
            var propInstance = getPropertyInstanceByName(prop.Property);
            if (propInstance == null)
            {
                return;
            }

            // A saved group that the list no longer offers falls back to the group named on the
            // property instance.
            if (GroupList_Y1.Contains(prop.Group))
            {
                GroupItem_Y1 = prop.Group;
            }
            else
            {
                // Repeats the lookup that already succeeded above, so the instance is not null
                // here.
                GroupItem_Y1 = getPropertyInstanceByName(prop.Property).GroupName;
            }
            PropList_Y1 = getPropertyListByGroup(GroupItem_Y1);
            PropItem_Y1 = prop.Property;
            PropUnitList_Y1 = getUnitListByProperty(PropItem_Y1);
            // Each saved value wins when it is not empty. Otherwise the code reads the default
            // from the property definition or the case's current unit set.
            if (!string.IsNullOrEmpty(prop.Unit))
            {
                PropUnitItem_Y1 = prop.Unit;
            }
            else
            {
                PropUnitItem_Y1 = getCurrentUnitByProperty(PropItem_Y1);
            }
            ParaName_Y1 = getParaNameByProperty(PropItem_Y1);
            ParaUnitList_Y1 = getParaUnitsByProperty(PropItem_Y1);
            // ParaType_Y1 is set before the parameter value, so the CanExecute check raised by
            // ParaValue_Y1 already sees the new type.
            ParaType_Y1 = getValvariaValueTypeByProperty(PropItem_Y1);
            if (!string.IsNullOrEmpty(prop.ParaUnitValue))
            {
                ParaUnitItem_Y1 = prop.ParaUnitValue;
            }
            else
            {
                ParaUnitItem_Y1 = getDefaultParaUnitByProperty(PropItem_Y1);
            }
            if (!string.IsNullOrEmpty(prop.ParaValue))
            {
                ParaValue_Y1 = prop.ParaValue;
            }
            else
            {
                ParaValue_Y1 = getDefaultParaValueByProperty(PropItem_Y1);
            }
            // Checks the key returned by GetGroupNameByProperty, which can differ from
            // GroupItem_Y1, for example when GroupItem_Y1 is the All text.
            string groupName = GetGroupNameByProperty(prop.Property);
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                MethodList_Y1 = getMethodsByProperty(PropItem_Y1);
                // A saved method is kept even if it is not in MethodList_Y1.
                if (!string.IsNullOrEmpty(prop.Method))
                {
                    MethodItem_Y1 = prop.Method;
                }
                else
                {
                    MethodItem_Y1 = getDefaultMethodByProperty(PropItem_Y1);
                }
            }
            else
            {
                MethodList_Y1 = null;
                MethodItem_Y1 = null;
            }
        }

        /// <summary>
        /// Scans the keys in the dictionary's enumeration order and returns the first key whose
        /// list contains the name, or an empty string if none does. The All key is not excluded, so
        /// it can be returned when it comes before the name's own group.
        /// </summary>
        public string GetGroupNameByProperty(string propname)
        {
            foreach (string k in this.PropertyFilterDictionary.Keys)
            {
                if (this.PropertyFilterDictionary[k].Contains(propname))
                {
                    return k;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same flow as setY1, but a missing or unresolvable property turns Y2 off instead of
        /// leaving values in place. A successful load does not set IsEnabled_Y2 back to true.
        /// </summary>
        public void setY2(PlotProperty prop)
        {
            if (prop == null || string.IsNullOrEmpty(prop.Property))
            {
                IsEnabled_Y2 = false;
                return;
            }
            var propInstance = getPropertyInstanceByName(prop.Property);
            if (propInstance == null)
            {
                IsEnabled_Y2 = false;
                return;
            }

            if (GroupList_Y2.Contains(prop.Group))
            {
                GroupItem_Y2 = prop.Group;
            }
            else
            {
                // Repeats the lookup that already succeeded above, so the instance is not null
                // here.
                GroupItem_Y2 = getPropertyInstanceByName(prop.Property).GroupName;
            }
            PropList_Y2 = getPropertyListByGroup(GroupItem_Y2);
            PropItem_Y2 = prop.Property;
            PropUnitList_Y2 = getUnitListByProperty(PropItem_Y2);
            if (!string.IsNullOrEmpty(prop.Unit))
            {
                PropUnitItem_Y2 = prop.Unit;
            }
            else
            {
                PropUnitItem_Y2 = getCurrentUnitByProperty(PropItem_Y2);
            }
            ParaName_Y2 = getParaNameByProperty(PropItem_Y2);
            ParaUnitList_Y2 = getParaUnitsByProperty(PropItem_Y2);
            // Set before the parameter value, for the same reason as in setY1.
            ParaType_Y2 = getValvariaValueTypeByProperty(PropItem_Y2);
            if (!string.IsNullOrEmpty(prop.ParaUnitValue))
            {
                ParaUnitItem_Y2 = prop.ParaUnitValue;
            }
            else
            {
                ParaUnitItem_Y2 = getDefaultParaUnitByProperty(PropItem_Y2);
            }
            if (!string.IsNullOrEmpty(prop.ParaValue))
            {
                ParaValue_Y2 = prop.ParaValue;
            }
            else
            {
                ParaValue_Y2 = getDefaultParaValueByProperty(PropItem_Y2);
            }
            // As in setY1, the method rule uses the first dictionary key holding the name, not
            // GroupItem_Y2.
            string groupName = this.GetGroupNameByProperty(prop.Property);
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                MethodList_Y2 = getMethodsByProperty(PropItem_Y2);
                if (!string.IsNullOrEmpty(prop.Method))
                {
                    MethodItem_Y2 = prop.Method;
                }
                else
                {
                    MethodItem_Y2 = getDefaultMethodByProperty(PropItem_Y2);
                }
            }
            else
            {
                MethodList_Y2 = null;
                MethodItem_Y2 = null;
            }
        }

        /// <summary>
        /// Read only by the command check: Collapsed skips Y2 validation, just as a disabled Y2
        /// does.
        /// </summary>
        Visibility _Y2Visibility;
        public Visibility Y2Visibility
        {
            get { return _Y2Visibility; }
            set
            {
                _Y2Visibility = value;
                OnPropertyChanged("Y2Visibility");
            }
        }

        // Y1
        List<string> _GroupList_Y1 = new List<string>();
        public List<string> GroupList_Y1
        {
            get { return _GroupList_Y1; }
            set
            {
                _GroupList_Y1 = value;
                OnPropertyChanged("GroupList_Y1");
            }
        }

        string _GroupItem_Y1 = string.Empty;
        /// <summary>
        /// Unlike most setters here, this one notifies only when the value actually changes.
        /// </summary>
        public string GroupItem_Y1
        {
            get { return _GroupItem_Y1; }
            set
            {
                if (_GroupItem_Y1 != value)
                {
                    _GroupItem_Y1 = value;
                    OnPropertyChanged("GroupItem_Y1");
                }
            }

        }

        List<string> _PropList_Y1 = new List<string>();
        public List<string> PropList_Y1
        {
            get { return _PropList_Y1; }
            set
            {
                _PropList_Y1 = value;
                OnPropertyChanged("PropList_Y1");
            }
        }

        string _PropItem_Y1 = string.Empty;
        public string PropItem_Y1
        {
            get { return _PropItem_Y1; }
            set
            {
                _PropItem_Y1 = value;
                OnPropertyChanged("PropItem_Y1");
            }
        }

        List<string> _PropUnitList_Y1 = new List<string>();
        public List<string> PropUnitList_Y1
        {
            get { return _PropUnitList_Y1; }
            set
            {
                _PropUnitList_Y1 = value;
                OnPropertyChanged("PropUnitList_Y1");
            }
        }

        string _PropUnitItem_Y1 = string.Empty;
        public string PropUnitItem_Y1
        {
            get { return _PropUnitItem_Y1; }
            set
            {
                _PropUnitItem_Y1 = value;
                OnPropertyChanged("PropUnitItem_Y1");
            }
        }

        string _ParaName_Y1;
        public string ParaName_Y1
        {
            get { return _ParaName_Y1; }
            set
            {
                _ParaName_Y1 = value;
                OnPropertyChanged("ParaName_Y1");
            }
        }

        ValvariaValueType _ParaType_Y1;
        public ValvariaValueType ParaType_Y1
        {
            get { return _ParaType_Y1; }
            set
            {
                _ParaType_Y1 = value;
                OnPropertyChanged("ParaType_Y1");
            }
        }

        string _ParaValue_Y1;
        public string ParaValue_Y1
        {
            get { return _ParaValue_Y1; }
            set
            {
                _ParaValue_Y1 = value;
                OnPropertyChanged("ParaValue_Y1");
            }
        }

        List<string> _ParaUnitList_Y1 = new List<string>();
        public List<string> ParaUnitList_Y1
        {
            get { return _ParaUnitList_Y1; }
            set
            {
                _ParaUnitList_Y1 = value;
                OnPropertyChanged("ParaUnitList_Y1");
            }
        }

        string _ParaUnitItem_Y1 = string.Empty;
        public string ParaUnitItem_Y1
        {
            get { return _ParaUnitItem_Y1; }
            set
            {
                _ParaUnitItem_Y1 = value;
                OnPropertyChanged("ParaUnitItem_Y1");
            }
        }

        List<string> _MethodList_Y1 = new List<string>();
        public List<string> MethodList_Y1
        {
            get { return _MethodList_Y1; }
            set
            {
                _MethodList_Y1 = value;
                OnPropertyChanged("MethodList_Y1");
            }
        }

        string _MethodItem_Y1 = string.Empty;
        public string MethodItem_Y1
        {
            get { return _MethodItem_Y1; }
            set
            {
                _MethodItem_Y1 = value;
                OnPropertyChanged("MethodItem_Y1");
            }
        }

        // Y2
        bool _IsEnabled_Y2 = true;
        /// <summary>
        /// Starts true, and within this class only setY2 sets it, turning it off. It decides
        /// whether ResultPropertyList includes Y2 and whether Y2 is validated.
        /// </summary>
        public bool IsEnabled_Y2
        {
            get { return _IsEnabled_Y2; }
            set
            {
                _IsEnabled_Y2 = value;
                OnPropertyChanged("IsEnabled_Y2");
            }
        }

        List<string> _GroupList_Y2 = new List<string>();
        public List<string> GroupList_Y2
        {
            get { return _GroupList_Y2; }
            set
            {
                _GroupList_Y2 = value;
                OnPropertyChanged("GroupList_Y2");
            }
        }

        string _GroupItem_Y2 = string.Empty;
        /// <summary>
        /// Notifies only on a real change, like GroupItem_Y1.
        /// </summary>
        public string GroupItem_Y2
        {
            get { return _GroupItem_Y2; }
            set
            {
                if (_GroupItem_Y2 != value)
                {
                    _GroupItem_Y2 = value;
                    OnPropertyChanged("GroupItem_Y2");
                }
            }
        }



        List<string> _PropList_Y2 = new List<string>();
        public List<string> PropList_Y2
        {
            get { return _PropList_Y2; }
            set
            {
                _PropList_Y2 = value;
                OnPropertyChanged("PropList_Y2");
            }
        }

        string _PropItem_Y2 = string.Empty;
        public string PropItem_Y2
        {
            get { return _PropItem_Y2; }
            set
            {
                _PropItem_Y2 = value;
                OnPropertyChanged("PropItem_Y2");
            }
        }

        List<string> _PropUnitList_Y2 = new List<string>();
        public List<string> PropUnitList_Y2
        {
            get { return _PropUnitList_Y2; }
            set
            {
                _PropUnitList_Y2 = value;
                OnPropertyChanged("PropUnitList_Y2");
            }
        }

        string _PropUnitItem_Y2 = string.Empty;
        public string PropUnitItem_Y2
        {
            get { return _PropUnitItem_Y2; }
            set
            {
                _PropUnitItem_Y2 = value;
                OnPropertyChanged("PropUnitItem_Y2");
            }
        }

        string _ParaName_Y2;
        public string ParaName_Y2
        {
            get { return _ParaName_Y2; }
            set
            {
                _ParaName_Y2 = value;
                OnPropertyChanged("ParaName_Y2");
            }
        }

        ValvariaValueType _ParaType_Y2;
        public ValvariaValueType ParaType_Y2
        {
            get { return _ParaType_Y2; }
            set
            {
                _ParaType_Y2 = value;
                OnPropertyChanged("ParaType_Y2");
            }
        }

        /// <summary>
        /// Starts as an empty string, whereas ParaValue_Y1 starts null; setDefaultSettings
        /// overwrites both.
        /// </summary>
        string _ParaValue_Y2 = string.Empty;
        public string ParaValue_Y2
        {
            get { return _ParaValue_Y2; }
            set
            {
                _ParaValue_Y2 = value;
                OnPropertyChanged("ParaValue_Y2");
            }
        }

        List<string> _ParaUnitList_Y2 = new List<string>();
        public List<string> ParaUnitList_Y2
        {
            get { return _ParaUnitList_Y2; }
            set
            {
                _ParaUnitList_Y2 = value;
                OnPropertyChanged("ParaUnitList_Y2");
            }
        }

        string _ParaUnitItem_Y2 = string.Empty;
        public string ParaUnitItem_Y2
        {
            get { return _ParaUnitItem_Y2; }
            set
            {
                _ParaUnitItem_Y2 = value;
                OnPropertyChanged("ParaUnitItem_Y2");
            }
        }

        List<string> _MethodList_Y2 = new List<string>();
        public List<string> MethodList_Y2
        {
            get { return _MethodList_Y2; }
            set
            {
                _MethodList_Y2 = value;
                OnPropertyChanged("MethodList_Y2");
            }
        }

        string _MethodItem_Y2 = string.Empty;
        public string MethodItem_Y2
        {
            get { return _MethodItem_Y2; }
            set
            {
                _MethodItem_Y2 = value;
                OnPropertyChanged("MethodItem_Y2");
            }
        }

        #region getDataFunction

        /// <summary>
        /// Returns the dictionary's own list, not a copy, so changing it changes the filter. An
        /// unknown key throws KeyNotFoundException.
        /// </summary>
        public List<string> getPropertyListByGroup(string groupString)
        {
            return _PropertyFilterDictionary[groupString];
        }

        /// <summary>
        /// Returns the names in the property's unit dimension, sorted, or an empty list when it has
        /// no dimension. The name must resolve, since the instance is dereferenced without a null
        /// check.
        /// </summary>
        public List<string> getUnitListByProperty(string propertyString)
        {
            List<string> UnitList = new List<string>();
            var prop = getPropertyInstanceByName(propertyString);
            IValvariaUnitDimension unitDimension = prop.Units;
            if (unitDimension != null)
            {
                IEnumerable<IValvariaUnitValue> values = unitDimension.Values;

                foreach (IValvariaUnitValue uv in values)
                {
                    UnitList.Add(uv.Name);
                }
            }
            UnitList.Sort();
            return UnitList;
        }

        /// <summary>
        /// Looks up the case's current unit for the property's dimension name; returns null when
        /// the property has no units.
        /// </summary>
        public string getCurrentUnitByProperty(string propertyString)
        {
            var prop = getPropertyInstanceByName(propertyString);
            if (prop.Units != null)
            {
                return this._CurrentUnits.GetUnitValueForDimension(prop.UnitDimensionName).Name;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True only for DoubleWithUnits and Integer, the same two types that the command check
        /// parses.
        /// </summary>
        public bool IsParaTypeAvailableForProperty(string propertyString)
        {
            var prop = getPropertyInstanceByName(propertyString);
            switch (prop.ParameterType)
            {
                case ValvariaValueType.DoubleWithUnits:
                case ValvariaValueType.Integer: { return true; }                
                case ValvariaValueType.Boolean:
                case ValvariaValueType.String:    
                default:{ return false; }
            }
        }

        /// <summary>
        /// Uses the first non-"All" group in dictionary order whose list holds the name. If two
        /// groups share a name, the earlier key wins. When no such group exists the key is null, no
        /// group matches it and null is returned.
        /// </summary>
        private IValvariaProperty getPropertyInstanceByName(string propertyString)
        {
            var allStr = BelneLia.TorroRex.Localization.VALVARIAPlotResource.Text_SelectPropertyDlg_All;
            var groupName = PropertyFilterDictionary.FirstOrDefault(p => { return p.Value.Contains(propertyString) && p.Key != allStr; }).Key;
            // Each lookup resolves the master list from the container again. A null group name
            // matches no group, so the result is null.
            IValvariaProperty propInstance = FindPropertyFromGroupByName(groupName, propertyString);
            return propInstance;
        }

        public ValvariaValueType getValvariaValueTypeByProperty(string propertyString)
        {
            var prop = getPropertyInstanceByName(propertyString);
            return prop.ParameterType;
        }

        /// <summary>
        /// For numeric parameter types, returns the default as text from Convert.ToString, which
        /// formats with the current culture, the same culture Double.TryParse uses in the command
        /// check. Other types get null.
        /// </summary>
        public string getDefaultParaValueByProperty(string propertyString)
        {
            var prop = getPropertyInstanceByName(propertyString);
           
            if ((prop.ParameterType == ValvariaValueType.Integer) ||
                (prop.ParameterType == ValvariaValueType.DoubleWithUnits))
            {
                return Convert.ToString(prop.ParameterDefaultValue);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike getUnitListByProperty, these names keep the dimension's own order and are not
        /// sorted.
        /// </summary>
        public List<string> getParaUnitsByProperty(string propertyString)
        {
            List<string> UnitList = new List<string>();
            var prop = getPropertyInstanceByName(propertyString);
            IValvariaUnitDimension unitDimension = prop.ParameterUnits;
            if (unitDimension != null)
            {
                IEnumerable<IValvariaUnitValue> values = unitDimension.Values;

                foreach (IValvariaUnitValue uv in values)
                {
                    UnitList.Add(uv.Name);
                }
            }

            return UnitList;
        }

        public string getParaNameByProperty(string propertyString)
        {
            var prop = getPropertyInstanceByName(propertyString);            
            return prop.ParameterName;
        }

        /// <summary>
        /// Mirrors getCurrentUnitByProperty, but for the parameter's dimension.
        /// </summary>
        public string getDefaultParaUnitByProperty(string propertyString)
        {
            var prop = getPropertyInstanceByName(propertyString);
            if (prop.ParameterUnits != null)
            {
                return this._CurrentUnits.GetUnitValueForDimension(prop.ParameterUnitDimensionName).Name;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a sorted copy of the property's estimation methods, or an empty list when it has
        /// none.
        /// </summary>
        public List<string> getMethodsByProperty(string propertyString)
        {
            List<string> methodList = new List<string>();
            var prop = getPropertyInstanceByName(propertyString);
            IEnumerable<string> methods = prop.EstimationMethods;
            if (methods != null)
            {
                foreach (string str in methods)
                {
                    methodList.Add(str);
                }
            }
            methodList.Sort();
            return methodList;
        }

        public string getDefaultMethodByProperty(string propertyString)
        {
            var prop = getPropertyInstanceByName(propertyString);
            return prop.EstimationMethod;
        }

        /// <summary>
        /// Returns the first property with that name in the first group with an exactly matching
        /// name that holds it, comparing ordinally and case-sensitively, or null.
        /// </summary>
        private IValvariaProperty FindPropertyFromGroupByName(string groupName, string propName)
        {
            IValvariaPropertyList masterPropertyGroupList = Container.Resolve<IValvariaPropertyList>();
            IValvariaPropertyGroupList groupList = masterPropertyGroupList.GroupList;

            foreach (IValvariaPropertyGroup group in groupList.Groups)
            {
                if (group.Name == groupName)
                {
                    if (group.Properties != null)
                    {
                        if (group.Properties.Count(p => p.Name == propName) > 0)
                        {
                            return group.Properties.First(p => p.Name == propName);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Snapshot of the Y1 selections as a new PlotProperty; later edits do not change it.
        /// </summary>
        public PlotProperty getY1Property()
        {
            return new PlotProperty()
            {
                Group = this.GroupItem_Y1,
                Property = this.PropItem_Y1,
                ParaName = this.ParaName_Y1,
                ParaUnitValue = this.ParaUnitItem_Y1,
                ParaValue = this.ParaValue_Y1,
                Unit = this.PropUnitItem_Y1,
                Method = this.MethodItem_Y1,
            };
        }

        public PlotProperty getY2Property()
        {
            return new PlotProperty()
            {
                Group = this.GroupItem_Y2,
                Property = this.PropItem_Y2,
                ParaName = this.ParaName_Y2,
                ParaUnitValue = this.ParaUnitItem_Y2,
                ParaValue = this.ParaValue_Y2,
                Unit = this.PropUnitItem_Y2,
                Method = this.MethodItem_Y2,
            };   
        }

        /// <summary>
        /// Always holds Y1 and adds Y2 only when IsEnabled_Y2 is true, whatever Y2Visibility is.
        /// </summary>
        public List<PlotProperty> ResultPropertyList
        {
            get
            {
                List<PlotProperty> result = new List<PlotProperty>();
                result.Add(getY1Property());
                if (IsEnabled_Y2)
                {
                    result.Add(getY2Property());
                }
                return result;
            }
        }
        #endregion


        #region IPlotPropertyCommands
        public ICommand DetermineButtonStatusCommand { get; private set; }
        /// <summary>
        /// The body is empty; only CanExecuteDetermineButtonStatusCommand carries logic.
        /// </summary>
        void ExecuteDetermineButtonStatusCommand(object args)
        {
        }

        /// <summary>
        /// True when each active axis has a usable parameter value. Integer needs Int32.TryParse to
        /// succeed, DoubleWithUnits needs Double.TryParse to succeed, and other types pass without
        /// a value. Example: Integer with "2.5" fails, while DoubleWithUnits with "2.5" passes.
        /// </summary>
        bool CanExecuteDetermineButtonStatusCommand(object args)
        {
            bool paraIsOk = false;
            if (this.ParaType_Y1 == ValvariaValueType.Integer ||
                this.ParaType_Y1 == ValvariaValueType.DoubleWithUnits)
            {
                // An empty numeric value fails at once, without looking at Y2.
                if (string.IsNullOrEmpty(this.ParaValue_Y1))
                {
                    return false;
                }
                else
                {
                    if (this.ParaType_Y1 == ValvariaValueType.Integer)
                    {
                        int num = 0;
                        if (Int32.TryParse(ParaValue_Y1, out num))
                        {
                            paraIsOk = true;
                        }
                        else
                        {
                            paraIsOk = false;
                        }
                    }

                    if (this.ParaType_Y1 == ValvariaValueType.DoubleWithUnits)
                    {
                        double num = 0.0;
                        if (Double.TryParse(ParaValue_Y1, out num))
                        {
                            paraIsOk = true;
                        }
                        else
                        {
                            paraIsOk = false;
                        }
                    }
                }
            }
            else
            {
                paraIsOk = true;
            }
            
            // When Y2 is disabled or collapsed, Y1 alone decides.
            if (!this.IsEnabled_Y2 || this.Y2Visibility == Visibility.Collapsed)
            {
                return paraIsOk;
            }

            // Applies the Y1 rules to the Y2 fields.
            bool paraIsOk_Y2 = false;
            if (this.ParaType_Y2 == ValvariaValueType.Integer ||
                this.ParaType_Y2 == ValvariaValueType.DoubleWithUnits)
            {
                if (string.IsNullOrEmpty(this.ParaValue_Y2))
                {
                    return false;
                }
                else
                {
                    if (this.ParaType_Y2 == ValvariaValueType.Integer)
                    {
                        int num = 0;
                        if (Int32.TryParse(ParaValue_Y2, out num))
                        {
                            paraIsOk_Y2 = true;
                        }
                        else
                        {
                            paraIsOk_Y2 = false;
                        }
                    }

                    if (this.ParaType_Y2 == ValvariaValueType.DoubleWithUnits)
                    {
                        double num = 0.0;
                        if (Double.TryParse(ParaValue_Y2, out num))
                        {
                            paraIsOk_Y2 = true;
                        }
                        else
                        {
                            paraIsOk_Y2 = false;
                        }
                    }
                }
            }
            else
            {
                paraIsOk_Y2 = true;
            }

            // Both axes must pass.
            return paraIsOk && paraIsOk_Y2;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Besides raising PropertyChanged, every notification re-queries the command, so the
        /// button state follows each edit.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }

            // The cast yields null if the command is not a DelegateCommand<object>; in that case
            // only PropertyChanged is raised.
            var cmd = this.DetermineButtonStatusCommand as DelegateCommand<Object>;
            if (null != cmd)
            {
                cmd.RaiseCanExecuteChanged();
            }
        }
        #endregion
    }
}
