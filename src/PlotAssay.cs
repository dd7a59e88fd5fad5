/*
 * Holds one assay entry's name, checked flag and Guid, and raises PropertyChanged whenever Name or
 * IsChecked is set so data bindings can refresh.
 */
using System;
using System.ComponentModel;

namespace BelneLia.TorroRex.PlotScreen
{
    public class PlotAssay : INotifyPropertyChanged
    {
        private string name;
        private bool ischecked;
        public Guid uuid;

        public event PropertyChangedEventHandler PropertyChanged;

        public PlotAssay()
        {

        }

        /// <summary>
        /// Assigns through the properties, but no handler can be subscribed during construction, so
        /// no event is raised here.
        /// </summary>
        public PlotAssay(string n, bool check, Guid id)
        {
            Name = n;
            IsChecked = check;
            uuid = id;

        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The event fires on every set, even when the new value equals the old one.
                name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }
        public bool IsChecked
        {
            get
            {
                return ischecked;
            }
            set
            {
                ischecked = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }

    }
}
