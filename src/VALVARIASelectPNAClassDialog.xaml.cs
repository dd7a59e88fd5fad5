using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIASelectPNAClassDialog.xaml. The DataContext is a plot view
    /// model that is an IPNAClass. Each class gets a check box labelled with its display text; the
    /// boxes work on copies, and OK assigns a new PNAClasses collection, because only that setter
    /// shows and hides the class series. Cancel leaves the view model as it was.
    /// </summary>
    public partial class VALVARIASelectPNAClassDialog : Window
    {
        private IPNAClass _ViewModel;

        public VALVARIASelectPNAClassDialog()
        {
            InitializeComponent();
            this.DataContextChanged += VALVARIASelectPNAClassDialog_DataContextChanged;
        }

        private void VALVARIASelectPNAClassDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            lb_PNAClasses.Items.Clear();
            _ViewModel = e.NewValue as IPNAClass;
            if (_ViewModel == null || _ViewModel.PNAClasses == null)
            {
                return;
            }

            foreach (PNAClass pnaClass in _ViewModel.PNAClasses)
            {
                CheckBox box = new CheckBox();
                box.Content = _ViewModel.GetDisplayStringByClass(pnaClass.Name);
                box.IsChecked = pnaClass.IsChecked;
                // The class key travels in the tag; the label is display text only.
                box.Tag = pnaClass.Name;
                lb_PNAClasses.Items.Add(box);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (_ViewModel != null)
            {
                ObservableCollection<PNAClass> classes = new ObservableCollection<PNAClass>();
                foreach (object item in lb_PNAClasses.Items)
                {
                    CheckBox box = item as CheckBox;
                    if (box == null)
                    {
                        continue;
                    }
                    classes.Add(new PNAClass() { Name = box.Tag as string, IsChecked = box.IsChecked == true });
                }
                _ViewModel.PNAClasses = classes;
            }
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
