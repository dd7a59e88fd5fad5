// Stand-in for Infragistics' XamComboEditor and its SelectionChangedEventArgs
// (Infragistics.Controls.Editors). The module reads SelectedItems and listens to SelectionChanged,
// which is raised whenever SelectedItems changes.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    public class XamComboEditor : Control
    {
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();

        public XamComboEditor()
        {
            _selectedItems.CollectionChanged += (sender, e) =>
            {
                EventHandler<SelectionChangedEventArgs> handler = SelectionChanged;
                if (handler != null)
                {
                    handler(this, new SelectionChangedEventArgs());
                }
            };
        }

        public bool AllowMultipleSelection { get; set; }

        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }
}
