/*
 * Backs a dialog for picking a plot property and, where the property takes one, its parameter
 * name, value, unit and estimation method. The constructor deep-copies the caller's map of group
 * names to property names. It adds each group's formula properties and a combined All entry, then
 * selects the first group and property as defaults. setProp later moves the selection to an
 * existing PlotProperty, and getProperty packs the current selection back into one. Each lookup
 * helper turns a property name into a property object through the filter dictionary and the
 * property list resolved from the global Unity container, and each property setter raises
 * PropertyChanged and re-queries DetermineButtonStatusCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using System.ComponentModel;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.Localization;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIANewPropertyParameterControlViewModel : INotifyPropertyChanged
    {
        #region private property
        /// <summary>
        /// Unit set of the document's current case, captured once in the constructor; the default
        /// property and parameter units are read from it by dimension name.
        /// </summary>
        private IValvariaUnitSet _CurrentUnits;

        /// <summary>
        /// Working map from group name to sorted property names, including the All key; every
        /// name-to-property lookup in this class starts here.
        /// </summary>
        private Dictionary<string, List<string>> _PropertyFilterDictionary;
        public Dictionary<string, List<string>> PropertyFilterDictionary
        {
            get { return _PropertyFilterDictionary; }
            set { _PropertyFilterDictionary = value; }
        }

        /// <summary>
        /// Holds a deep copy of the constructor's argument; updateUserAddedProps then extends and
        /// sorts this same dictionary and assigns it to PropertyFilterDictionary, so both
        /// properties end up referring to one dictionary object.
        /// </summary>
        private Dictionary<string, List<string>> _OriginalPropertyFilterDictionary;
        public Dictionary<string, List<string>> OriginalPropertyFilterDictionary
        {
            get { return _OriginalPropertyFilterDictionary; }
            set { _OriginalPropertyFilterDictionary = value; }
        }

        public List<PlotProperty> listOriginalProperty = new List<PlotProperty>();
        /// <summary>
        /// Filled by initializeGroupPropertyDictionary with each filtered group mapped to those of
        /// its properties whose names appear in that group's filter list.
        /// </summary>
        private Dictionary<IValvariaPropertyGroup, List<IValvariaProperty>> _GroupPropListDict = new Dictionary<IValvariaPropertyGroup, List<IValvariaProperty>>();
        /// <summary>
        /// Backing field for Y2Visibility; its default is Visibility.Visible, so the second check
        /// in CanExecuteDetermineButtonStatusCommand runs until Y2Visibility is set to Collapsed.
        /// </summary>
        private Visibility Visibility;
        #endregion

        #region public property
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) Y2Visibility
        /// </summary>
        public Visibility Y2Visibility
        {
            get { return Visibility; }
            set
            {
                Visibility = value;
                OnPropertyChanged("Y2Visibility");
            }
        }

        private List<string> _GroupList = new List<string>();
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) GroupList
        /// </summary>
        public List<string> GroupList
        {
            get { return _GroupList; }
            set
            {
                _GroupList = value;
                OnPropertyChanged("GroupList");
            }
        }

        private string _GroupItem = string.Empty;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) GroupItem
        /// </summary>
        public string GroupItem
        {
            get { return _GroupItem; }
            set
            {
                // Only this setter skips an unchanged value; the other setters raise
                // PropertyChanged and re-query the command even when the value is the same.
                if (_GroupItem == value)
                {
                    return;
                }
                _GroupItem = value;
                OnPropertyChanged("GroupItem");
            }
        }

        /// <summary>
        /// After getPropertyListByGroup this holds the same List instance stored in
        /// PropertyFilterDictionary, so changing or sorting it changes that filter entry too.
        /// </summary>
        private List<string> _PropList = new List<string>();
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) PropList
        /// </summary>
        public List<string> PropList
        {
            get { return _PropList; }
            set
            {
                _PropList = value;
                OnPropertyChanged("PropList");
            }
        }

        private string _PropItem = string.Empty;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) PropItem
        /// </summary>
        public string PropItem
        {
            get { return _PropItem; }
            set
            {
                _PropItem = value;
                OnPropertyChanged("PropItem");
            }
        }

        private List<string> _PropUnitList = new List<string>();
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) PropUnitList
        /// </summary>
        public List<string> PropUnitList
        {
            get { return _PropUnitList; }
            set
            {
                _PropUnitList = value;
                OnPropertyChanged("PropUnitList");
            }
        }

        private string _PropUnitItem = string.Empty;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) PropUnitItem
        /// </summary>
        public string PropUnitItem
        {
            get { return _PropUnitItem; }
            set
            {
                _PropUnitItem = value;
                OnPropertyChanged("PropUnitItem");
            }
        }

        private string _ParaName;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) ParaName
        /// </summary>
        public string ParaName
        {
            get { return _ParaName; }
            set
            {
                _ParaName = value;
                OnPropertyChanged("ParaName");
            }
        }

        private ValvariaValueType _ParaType;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) ParaType
        /// </summary>
        public ValvariaValueType ParaType
        {
            get { return _ParaType; }
            set
            {
                _ParaType = value;
                OnPropertyChanged("ParaType");
            }
        }

        private string _ParaValue;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) ParaValue
        /// </summary>
        public string ParaValue
        {
            get { return _ParaValue; }
            set
            {
                _ParaValue = value;
                OnPropertyChanged("ParaValue");
            }
        }

        private List<string> _ParaUnitList = new List<string>();
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) ParaUnitList
        /// </summary>
        public List<string> ParaUnitList
        {
            get { return _ParaUnitList; }
            set
            {
                _ParaUnitList = value;
                OnPropertyChanged("ParaUnitList");
            }
        }

        private string _ParaUnitItem = string.Empty;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) ParaUnitItem
        /// </summary>
        public string ParaUnitItem
        {
            get { return _ParaUnitItem; }
            set
            {
                _ParaUnitItem = value;
                OnPropertyChanged("ParaUnitItem");
            }
        }

        /// <summary>
        /// MethodList and MethodItem are null for properties outside the Distillation and Index
        /// groups.
        /// </summary>
        private List<string> _MethodList = new List<string>();
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) MethodList
        /// </summary>
        public List<string> MethodList
        {
            get { return _MethodList; }
            set
            {
                _MethodList = value;
                OnPropertyChanged("MethodList");
            }
        }

        private string _MethodItem = string.Empty;
        /// <summary>
        /// 24.File New Property/Paramter (VALVARIA_Screen_022.bmp) MethodItem
        /// </summary>
        public string MethodItem
        {
            get { return _MethodItem; }
            set
            {
                _MethodItem = value;
                OnPropertyChanged("MethodItem");
            }
        }
        #endregion
        public VALVARIANewPropertyParameterControlViewModel(Dictionary<string, List<string>> FilterDictionary)
        {
            // The current case is read once, so unit defaults reflect the case active when the
            // dialog is built.
            var theCase = VALVARIAGlobalObjectAccessor.Instance.UnityContainer.Resolve<IValvariaDocument>().GetCurrentCase();
            _CurrentUnits = theCase.CurrentUnits;
            // Copying keeps the caller's lists untouched by the additions and sorting done below.
            this.OriginalPropertyFilterDictionary = this.DeepCopyDict(FilterDictionary);
            // The command is created before any property is set so OnPropertyChanged can raise
            // CanExecuteChanged from the first assignment in setDefaultSettings.
            this.DetermineButtonStatusCommand = new DelegateCommand<object>(this.ExecuteDetermineButtonStatusCommand, this.CanExecuteDetermineButtonStatusCommand);
            // Order matters: the filter dictionary must be complete before the group dictionary
            // and the default selection read it.
            updateUserAddedProps();
            initializeGroupPropertyDictionary();
            setDefaultSettings();
        }

        /// <summary>
        /// Copies each list into a new List&lt;string&gt; under the same key, so adding or sorting
        /// names in the copy leaves the source lists unchanged. A null source dictionary or a null
        /// list value throws.
        /// </summary>
        private Dictionary<string, List<string>> DeepCopyDict(
            Dictionary<string, List<string>> oriDict)
        {
            var result = new Dictionary<string, List<string>>();

            foreach(var item in oriDict)
            {
                var list = new List<string>();
                item.Value.ForEach(s =>
                {
                    list.Add(s);
                });
                result.Add(item.Key, list);
            }

            return result;
        }

        /// <summary>
        /// Adds every formula property of each group from the global property list to that group's
        /// name list, creating the entry when the group is not yet a key. For example, an entry X
        /// mapped to [B, A] with formula property C in group X becomes [A, B, C]. A name already
        /// present is appended again, since AddRange does not check for duplicates.
        /// </summary>
        private void updateUserAddedProps()
        {

            var result = this.OriginalPropertyFilterDictionary;
            var list = UnityContainerExtensions.
                                Resolve<BelneLia.TorroRex.Infrastructure.IValvariaPropertyList>(
                                BelneLia.TorroRex.Utility.VALVARIAGlobalObjectAccessor.Instance.UnityContainer)
                                .GroupList;

            foreach (var group in list.Groups)
            {
                if (group.Properties != null)
                {
                    if (group.Properties.Count(p => p.IsFormula) > 0)
                    {
                        var formulaProps = (group.Properties.Where(p => p.IsFormula) != null) ? group.Properties.Where(p => p.IsFormula).ToList() : new List<IValvariaProperty>();
                        if (formulaProps.Count > 0)
                        {
                            var formulaPropsName = new List<string>();

                            formulaProps.ForEach(p =>
                            {
                                formulaPropsName.Add(p.Name);
                            });

                            if (result.ContainsKey(group.Name))
                            {
                                var propertyListinResult = result[group.Name];
                                propertyListinResult.AddRange(formulaPropsName);
                                propertyListinResult.Sort();
                                result[group.Name] = propertyListinResult;
                            }
                            else
                            {
                                formulaPropsName.Sort();
                                result.Add(group.Name, formulaPropsName);
                            }
                        }
                    }
                }
            }


            // From here PropertyFilterDictionary and OriginalPropertyFilterDictionary are the same
            // object, so the All entry added below appears in both.
            PropertyFilterDictionary = result;

            // The All list concatenates every group's list, so a name listed under two groups
            // appears twice in it.
            var allPropertyList = new List<string>();
            foreach (var item in PropertyFilterDictionary)
            {
                if (item.Value != null)
                {
                    foreach (var property in item.Value)
                    {
                        allPropertyList.Add(property);
                    }

                }
            }
            allPropertyList.Sort();

            // Dictionary.Add throws ArgumentException if the filter passed in already had a key
            // equal to the All text.
            PropertyFilterDictionary.Add(VALVARIAPlotResource.Text_SelectPropertyDlg_All, allPropertyList);

            // Sorting every list with the default string comparer also orders the groups that
            // gained no formula properties, giving each dropdown an alphabetical order.
            var keys = PropertyFilterDictionary.Keys.ToList();
            if (keys != null && keys.Count > 0)
            {
                keys.ForEach(key =>
                {
                    var valueList = PropertyFilterDictionary[key];
                    valueList.Sort();
                    PropertyFilterDictionary[key] = valueList;
                });
            }


        }

        /// <summary>
        /// Keeps only the groups of the global property list whose names are filter keys, and maps
        /// each to the properties whose names appear in its filter list. The All key matches no
        /// real group unless a group has that exact name.
        /// </summary>
        private void initializeGroupPropertyDictionary()
        {
            var allPropGroupList = UnityContainerExtensions.Resolve<BelneLia.TorroRex.Infrastructure.IValvariaPropertyList>(BelneLia.TorroRex.Utility.VALVARIAGlobalObjectAccessor.Instance.UnityContainer)
                                                                                              .GroupList;

            List<IValvariaPropertyGroup> selectedPropGroupList = new List<IValvariaPropertyGroup>();

            foreach (IValvariaPropertyGroup propGroup in allPropGroupList.Groups)
            {
                if (PropertyFilterDictionary.ContainsKey(propGroup.Name))
                {
                    selectedPropGroupList.Add(propGroup);
                }
            }

            List<string> groupList = new List<string>();

            foreach (IValvariaPropertyGroup group in selectedPropGroupList)
            {
                List<IValvariaProperty> selectedPropList = new List<IValvariaProperty>();

                foreach (IValvariaProperty prop in group.Properties)
                {
                    if (PropertyFilterDictionary != null)
                    {
                        if (PropertyFilterDictionary[group.Name].Contains(prop.Name))
                        {
                            selectedPropList.Add(prop);
                        }
                    }
                    else
                    {
                        selectedPropList.Add(prop);
                    }
                }
                groupList.Add(group.Name);
                _GroupPropListDict.Add(group, selectedPropList);
            }
        }

        /// <summary>
        /// Selects the first group, which getGroupList always places as the All entry, then the
        /// alphabetically first property in it, and fills units, parameter fields and methods from
        /// that property. First() throws InvalidOperationException if the All property list is
        /// empty.
        /// </summary>
        private void setDefaultSettings()
        {
            this.GroupList = getGroupList();
            this.GroupItem = this.GroupList.First();
            this.PropList = getPropertyListByGroup(this.GroupItem);
            this.PropItem = this.PropList.First();
            this.PropUnitList = getUnitListByProperty(this.PropItem);
            // Null when the property has no unit dimension.
            this.PropUnitItem = getCurrentUnitByProperty(this.PropItem);
            this.ParaName = getParaNameByProperty(this.PropItem);
            this.ParaUnitList = getParaUnitsByProperty(this.PropItem);
            this.ParaUnitItem = getDefaultParaUnitByProperty(this.PropItem);
            this.ParaValue = getDefaultParaValueByProperty(this.PropItem);
            // ParaType is assigned after ParaValue, so the last command re-query sees the value
            // and the type of the same property.
            this.ParaType = getValvariaValueTypeByProperty(this.PropItem);

            string groupName = GetGroupNameByProperty(this.PropItem);
            // Only properties whose filter group is named Distillation or Index offer estimation
            // methods; for any other property both method fields are set to null.
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                this.MethodList = getMethodsByProperty(this.PropItem);
                this.MethodItem = getDefaultMethodByProperty(this.PropItem);
            }
            else
            {
                this.MethodList = null;
                this.MethodItem = null;
            }

            this.GroupList = getGroupList();
            this.GroupItem = this.GroupList.First();
            this.PropList = getPropertyListByGroup(this.GroupItem);
            this.PropItem = this.PropList.First();
            this.PropUnitList = getUnitListByProperty(this.PropItem);
            this.PropUnitItem = getCurrentUnitByProperty(this.PropItem);
            this.ParaName = getParaNameByProperty(this.PropItem);
            this.ParaUnitList = getParaUnitsByProperty(this.PropItem);
            this.ParaUnitItem = getDefaultParaUnitByProperty(this.PropItem);
            this.ParaValue = getDefaultParaValueByProperty(this.PropItem);
            this.ParaType = getValvariaValueTypeByProperty(this.PropItem);

            groupName = GetGroupNameByProperty(this.PropItem);
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                this.MethodList = getMethodsByProperty(this.PropItem);
                this.MethodItem = getDefaultMethodByProperty(this.PropItem);
            }
            else
            {
                this.MethodList = null;
                this.MethodItem = null;
            }
        }

        /// <summary>
        /// Returns every filter key sorted, then moves the All key to index 0. For example, keys
        /// sorted as [Density, Distillation, All text] become [All text, Density, Distillation];
        /// Remove and Insert keep the other keys in their relative order.
        /// </summary>
        private List<string> getGroupList()
        {
            List<string> groupList = new List<string>();
            foreach (var item in this.PropertyFilterDictionary)
            {
                groupList.Add(item.Key);
            }
            groupList.Sort();
            //Move 'All' group to [0]
            var allStr = VALVARIAPlotResource.Text_SelectPropertyDlg_All;
            groupList.Remove(allStr);
            groupList.Insert(0, allStr);
            return groupList;
        }


        /// <summary>
        /// Moves the selection to an existing PlotProperty, taking its stored unit, parameter unit,
        /// value and method where they are set and the property's defaults where they are empty. It
        /// returns without any change when prop is null, has no property name, or names a property
        /// not found under any non-All filter key.
        /// </summary>
        public void setProp(PlotProperty prop)
        {
            if (prop == null || string.IsNullOrEmpty(prop.Property))
            {
                return;
            }

            //Check the property really existed or not as it may deleted in PC12
            if (getPropertyInstanceByName(prop.Property) == null)
            {
                return;
            }

            // A stored group that is not a filter key falls back to the group name the property
            // object reports.
            if (this.GroupList.Contains(prop.Group))
            {
                this.GroupItem = prop.Group;
            }
            else
            {
                this.GroupItem = getPropertyInstanceByName(prop.Property).GroupName;
            }
            // PropList is replaced before PropItem is set so the selected name is present in the
            // list the view binds to.
            this.PropList = getPropertyListByGroup(this.GroupItem);
            this.PropItem = prop.Property;
            this.PropUnitList = getUnitListByProperty(this.PropItem);
            if (!string.IsNullOrEmpty(prop.Unit))
            {
                this.PropUnitItem = prop.Unit;
            }
            else
            {
                this.PropUnitItem = getCurrentUnitByProperty(this.PropItem);
            }
            this.ParaName = getParaNameByProperty(this.PropItem);
            this.ParaUnitList = getParaUnitsByProperty(this.PropItem);
            // ParaType is set before ParaValue here, so the intermediate command check runs with
            // the new type and the previous value.
            this.ParaType = getValvariaValueTypeByProperty(this.PropItem);
            if (!string.IsNullOrEmpty(prop.ParaUnitValue))
            {
                this.ParaUnitItem = prop.ParaUnitValue;
            }
            else
            {
                this.ParaUnitItem = this.getDefaultParaUnitByProperty(this.PropItem);
            }
            if (!string.IsNullOrEmpty(prop.ParaValue))
            {
                this.ParaValue = prop.ParaValue;
            }
            else
            {
                this.ParaValue = this.getDefaultParaValueByProperty(this.PropItem);
            }

            // The method decision uses the group found for the property name rather than
            // GroupItem.
            var groupName = this.GetGroupNameByProperty(prop.Property);
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                this.MethodList = getMethodsByProperty(this.PropItem);
                if (!string.IsNullOrEmpty(prop.Method))
                {
                    this.MethodItem = prop.Method;
                }
                else
                {
                    this.MethodItem = this.getDefaultMethodByProperty(this.PropItem);
                }
            }
            else
            {
                this.MethodList = null;
                this.MethodItem = null;
            }
        }

        #region public methods
        /// <summary>
        /// Returns the first key, in dictionary enumeration order, whose list contains the name, or
        /// an empty string when none does. Unlike getPropertyInstanceByName it does not skip the
        /// All key.
        /// </summary>
        public string GetGroupNameByProperty(string propname)
        {
            foreach (string GroupName in this.PropertyFilterDictionary.Keys)
            {
                if (this.PropertyFilterDictionary[GroupName].Contains(propname))
                {
                    return GroupName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy; an unknown group name throws
        /// KeyNotFoundException.
        /// </summary>
        public List<string> getPropertyListByGroup(string groupString)
        {
            return PropertyFilterDictionary[groupString];
        }

        /// <summary>
        /// Lists the name of every unit in the property's unit dimension, sorted; the result is
        /// empty when the property has no units. The name must resolve, because the lookup result
        /// is dereferenced.
        /// </summary>
        public List<string> getUnitListByProperty(string propertyString)
        {
            List<string> result = new List<string>();
            IValvariaUnitDimension theUnits = this.getPropertyInstanceByName(propertyString).Units;
            if (theUnits != null)
            {
                foreach (var value in theUnits.Values)
                {
                    result.Add(value.Name);
                }
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Returns the current case's unit for the property's dimension, or null for a property
        /// without units.
        /// </summary>
        public string getCurrentUnitByProperty(string propertyString)
        {
            var prop = this.getPropertyInstanceByName(propertyString);
            if (prop.Units != null)
            {
                return _CurrentUnits.GetUnitValueForDimension(prop.UnitDimensionName).Name;
            }
            return null;
        }

        /// <summary>
        /// True only for the Real and Integer parameter types, the two that
        /// CanExecuteDetermineButtonStatusCommand parses.
        /// </summary>
        public Boolean IsParaTypeAvailableForProperty(string propertyString)
        {
            switch (this.getPropertyInstanceByName(propertyString).ParameterType)
            {
                case ValvariaValueType.Real:
                case ValvariaValueType.Integer:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Resolves the name in two steps: the filter dictionary supplies the group name, then
        /// FindPropertyFromGroupByName searches that group in the global property list.
        /// </summary>
        private IValvariaProperty getPropertyInstanceByName(string propertyString)
        {
            String allStr = VALVARIAPlotResource.Text_SelectPropertyDlg_All;
            // The All key is skipped so the name resolves to a real group. When no other key
            // lists the name, the key is null and an unknown name returns null.
            var groupName = this.PropertyFilterDictionary.FirstOrDefault(
                                p => p.Value.Contains(propertyString) && p.Key != allStr).Key;
            return FindPropertyFromGroupByName(groupName, propertyString);
        }

        /// <summary>
        /// Throws NullReferenceException for a name that does not resolve, as do the other getters
        /// here that dereference the lookup result.
        /// </summary>
        public ValvariaValueType getValvariaValueTypeByProperty(string propertyString)
        {
            return this.getPropertyInstanceByName(propertyString).ParameterType;
        }

        /// <summary>
        /// Convert.ToString formats the numeric default with the current culture; any other
        /// parameter type yields null.
        /// </summary>
        public string getDefaultParaValueByProperty(string propertyString)
        {
            var prop = this.getPropertyInstanceByName(propertyString);
            if (prop.ParameterType == ValvariaValueType.Integer
                || prop.ParameterType == ValvariaValueType.Real)
            {
                return Convert.ToString(prop.ParameterDefaultValue);
            }
            return null;
        }

        /// <summary>
        /// Works like getUnitListByProperty but reads the parameter's unit dimension, and the names
        /// keep the dimension's own order instead of being sorted.
        /// </summary>
        public List<string> getParaUnitsByProperty(string propertyString)
        {
            List<string> result = new List<string>();
            IValvariaUnitDimension theUnits = this.getPropertyInstanceByName(propertyString).ParameterUnits;
            if (theUnits != null)
            {
                foreach (var value in theUnits.Values)
                {
                    result.Add(value.Name);
                }
            }
            return result;
        }

        public string getParaNameByProperty(string propertyString)
        {
            return this.getPropertyInstanceByName(propertyString).ParameterName;
        }

        /// <summary>
        /// Mirrors getCurrentUnitByProperty for the parameter dimension: the current case's unit,
        /// or null when the parameter has no units.
        /// </summary>
        public string getDefaultParaUnitByProperty(string propertyString)
        {
            var prop = this.getPropertyInstanceByName(propertyString);
            if (prop.ParameterUnits != null)
            {
                return _CurrentUnits.GetUnitValueForDimension(prop.ParameterUnitDimensionName).Name;
            }
            return null;
        }

        /// <summary>
        /// Copies the estimation method names into a sorted list; a property with no methods gives
        /// an empty list.
        /// </summary>
        public List<string> getMethodsByProperty(string propertyString)
        {
            List<string> result = new List<string>();
            IEnumerable<string> methods = this.getPropertyInstanceByName(propertyString).EstimationMethods;
            if (methods != null)
            {
                foreach (var value in methods)
                {
                    result.Add(value);
                }
            }
            result.Sort();
            return result;
        }

        public string getDefaultMethodByProperty(string propertyString)
        {
            return this.getPropertyInstanceByName(propertyString).EstimationMethod;
        }
        #endregion

        /// <summary>
        /// Resolves the global property list on every call and returns the first property with the
        /// given name in the first group whose name equals groupName and whose Properties is not
        /// null. It returns null when no such group or property exists.
        /// </summary>
        private IValvariaProperty FindPropertyFromGroupByName(string groupName, string propName)
        {
            var list = UnityContainerExtensions.
                                Resolve<BelneLia.TorroRex.Infrastructure.IValvariaPropertyList>(
                                BelneLia.TorroRex.Utility.VALVARIAGlobalObjectAccessor.Instance.UnityContainer)
                                .GroupList;

            foreach (var group in list.Groups)
            {
                if (group.Name == groupName
                    && group.Properties != null)
                {
                    if (group.Properties.Count(p => p.Name == propName) > 0)
                    {
                        return group.Properties.First(p => p.Name == propName);
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Builds a new PlotProperty from the current selection on each call; null unit and method
        /// fields pass through as null.
        /// </summary>
        public PlotProperty getProperty()
        {
            return new PlotProperty
            {
                Group = this.GroupItem,
                Property = this.PropItem,
                ParaName = this.ParaName,
                ParaUnitValue = this.ParaUnitItem,
                ParaValue = this.ParaValue,
                Unit = this.PropUnitItem,
                Method = this.MethodItem
            };
        }

        /// <summary>
        /// A new one-element list is created on each read, so changes to the list do not reach the
        /// view model.
        /// </summary>
        public List<PlotProperty> ResultPropertyList
        {
            get
            {
                return new List<PlotProperty> { this.getProperty() };
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Re-queries DetermineButtonStatusCommand after every change so the bound button's enabled
        /// state follows the fields; the type test is false until the constructor assigns the
        /// command.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            if (this.DetermineButtonStatusCommand is DelegateCommand<object>)
                ((DelegateCommand<object>)this.DetermineButtonStatusCommand).RaiseCanExecuteChanged();
        }

        #region Commands
        public System.Windows.Input.ICommand DetermineButtonStatusCommand
        {
            get;
            private set;
        }

        private void ExecuteDetermineButtonStatusCommand(object args)
        {

        }

        /// <summary>
        /// Enables the button when the parameter value suits ParaType. Integer values must pass
        /// Int32.TryParse and Real values must pass Double.TryParse with the current culture, an
        /// empty value fails for either type, and any other type passes. For example, with ParaType
        /// Integer "12" passes while "1.5" and an empty string fail; with Real, "1.5" passes under
        /// a culture whose decimal separator is a period.
        /// </summary>
        private Boolean CanExecuteDetermineButtonStatusCommand(object args)
        {
            Boolean isYValueFieldRight = false;
            if (this.ParaType == ValvariaValueType.Real || this.ParaType == ValvariaValueType.Integer)
            {
                if (string.IsNullOrEmpty(this.ParaValue))
                {
                    return false;
                }
                if (this.ParaType == ValvariaValueType.Integer)
                {
                    Int32 result;
                    if (Int32.TryParse(this.ParaValue, out result))
                    {
                        isYValueFieldRight = true;
                    }
                    else
                    {
                        isYValueFieldRight = false;
                    }
                }
                if (this.ParaType == ValvariaValueType.Real)
                {
                    Double result;
                    if (Double.TryParse(this.ParaValue, out result))
                    {
                        isYValueFieldRight = true;
                    }
                    else
                    {
                        isYValueFieldRight = false;
                    }
                }
            }
            else
            {
                isYValueFieldRight = true;
            }

            // With the secondary section collapsed, only the first check decides.
            if (this.Y2Visibility == Visibility.Collapsed)
            {
                //secondary property section invisible
                return isYValueFieldRight;
            }

            // When the secondary section is visible, the same test is run again on ParaType and
            // ParaValue, and both results must be true.
            Boolean isY2ValueFieldRight = false;
            if (this.ParaType == ValvariaValueType.Real || this.ParaType == ValvariaValueType.Integer)
            {
                if (string.IsNullOrEmpty(this.ParaValue))
                {
                    return false;
                }
                if (this.ParaType == ValvariaValueType.Integer)
                {
                    Int32 result;
                    if (Int32.TryParse(this.ParaValue, out result))
                    {
                        isY2ValueFieldRight = true;
                    }
                    else
                    {
                        isY2ValueFieldRight = false;
                    }
                }
                if (this.ParaType == ValvariaValueType.Real)
                {
                    Double result;
                    if (Double.TryParse(this.ParaValue, out result))
                    {
                        isY2ValueFieldRight = true;
                    }
                    else
                    {
                        isY2ValueFieldRight = false;
                    }
                }
            }
            else
            {
                isY2ValueFieldRight = true;
            }

            return isYValueFieldRight && isY2ValueFieldRight;

        }
        #endregion
    }
}
