using System.ComponentModel;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// A PNA class of the mol-dist plots: its key name and whether its series are shown.
    /// </summary>
    public class PNAClass : INotifyPropertyChanged
    {
        private string name;
        private bool ischecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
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
