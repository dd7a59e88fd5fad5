// Stand-in for Infragistics' XamComboEditor and its SelectionChangedEventArgs
// (Infragistics.Controls.Editors): a ListBox of its ItemsSource, picking one item, or several when
// AllowMultipleSelection is set. The module reads SelectedItems and listens to SelectionChanged,
// which is raised whenever the selection changes.
using System;
using System.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    public class XamComboEditor : ListBox
    {
        public bool AllowMultipleSelection
        {
            get { return SelectionMode == SelectionMode.Multiple; }
            set { SelectionMode = value ? SelectionMode.Multiple : SelectionMode.Single; }
        }

        public new event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            EventHandler<SelectionChangedEventArgs> handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, new SelectionChangedEventArgs());
            }
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }
}
