/*
 * Hosts the bubble plot's ribbon and turns its class picker selection into a "DrawPlot" command on
 * the bound view model. Three things trigger the same redraw: a change in the picker, Return in a
 * text editor tool, and focus leaving one of the four axis-limit editors. Each handler reads
 * ComboProperty.SelectedItems and builds a list of strings, where an "All" entry replaces the
 * whole list with just "All". Nothing is sent while ViewModel is null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Infragistics.Controls.Editors;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen
{
    public partial class VALVARIABubblePlotRibbon : XamRibbon
    {
        public VALVARIABubblePlotRibbon()
        {
            InitializeComponent();
            ComboProperty.SelectionChanged += ComboProperty_SelectionChanged;
            // The screen sets ViewModel in an object initializer, which runs after this
            // constructor, so the picker is seeded on Loaded rather than here.
            Loaded += VALVARIABubblePlotRibbon_Loaded;
        }

        /// <summary>
        /// The picker shows the view model's class selection, so an axis edit redraws the classes
        /// drawn. A copy is walked, since each pick sends "DrawPlot", which refills the selection.
        /// </summary>
        private void VALVARIABubblePlotRibbon_Loaded(object sender, RoutedEventArgs e)
        {
            // A null ViewModel or one of another type gives null here, and the picker is left as
            // it is.
            var bubbleViewModel = ViewModel as VALVARIABubblePlotViewModel;
            if (bubbleViewModel != null)
            {
                foreach (var item in new List<object>(bubbleViewModel.ClassSelectedItems))
                {
                    ComboProperty.SelectedItems.Add(item);
                }
            }
        }

        private void ComboProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without a view model the selection change is dropped and nothing is redrawn.
            if (ViewModel != null)
            {
                List<string> selectedItem = new List<string>();
                foreach (var property in ComboProperty.SelectedItems)
                {
                    string displayItem = property.ToString();
                    // The match is exact and case-sensitive. For example, with the selection A,
                    // All, B, the list first holds A, then is cleared to All, and B is never read.
                    if (string.Equals(displayItem, "All"))
                    {
                        selectedItem.Clear();
                        selectedItem.Add("All");
                        break;
                    }
                    selectedItem.Add(displayItem);
                }
                // If nothing is selected, an empty list is sent.
                ViewModel.RunCommand("DrawPlot", selectedItem);
            }
        }

        public IValvariaViewModel ViewModel
        {
            get { return (IValvariaViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }


        /// <summary>
        /// The default is null, which is why every handler checks ViewModel before running a
        /// command.
        /// </summary>
        static public readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel",
                                        typeof(IValvariaViewModel),
                                        typeof(VALVARIABubblePlotRibbon),
                                        new UIPropertyMetadata(null));

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            var item = sender as TextEditorTool;
            // Other keys pass through untouched and trigger no redraw.
            if (e.Key == Key.Return)
            {
                item.Focus();
                // Marking the Return key handled stops it from reaching other handlers up the
                // tree.
                e.Handled = true;
                if (ViewModel != null)
                {
                    List<string> selectedItem = new List<string>();
                    foreach (var property in ComboProperty.SelectedItems)
                    {
                        string displayItem = property.ToString();
                        if (string.Equals(displayItem, "All"))
                        {
                            selectedItem.Clear();
                            selectedItem.Add("All");
                            break;
                        }
                        selectedItem.Add(displayItem);
                    }
                    ViewModel.RunCommand("DrawPlot", selectedItem);
                }
            }
        }

        private void XY_LostFocus(object sender, RoutedEventArgs e)
        {
            var item = sender as TextEditorTool;
            // Only the four axis-limit editors trigger a redraw here. Any other sender, including
            // one that is not a TextEditorTool and so gives null, is ignored.
            if (item == XMax || item == XMin || item == YMax || item == YMin)
            {
                if (ViewModel != null)
                {
                    List<string> selectedItem = new List<string>();
                    foreach (var property in ComboProperty.SelectedItems)
                    {
                        string displayItem = property.ToString();
                        if (string.Equals(displayItem, "All"))
                        {
                            selectedItem.Clear();
                            selectedItem.Add("All");
                            break;
                        }
                        selectedItem.Add(displayItem);
                    }
                    ViewModel.RunCommand("DrawPlot", selectedItem);
                }
            }
        }

    }
}
