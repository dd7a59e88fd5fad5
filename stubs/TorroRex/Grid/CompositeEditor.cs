// Stand-in for the host's grid-with-composite-editors base: VALVARIACompositeEditorControl, IValvariaCompositeControl, VALVARIAHideControlEventArgs.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.EventArgs;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface IValvariaCompositeControl
    {
        GridControlCell AdorningCell { get; set; }

        void InitializeControl(object data);
    }

    public class VALVARIAHideControlEventArgs : System.EventArgs
    {
        internal VALVARIAHideControlEventArgs(GridControlCell adorningCell, bool isCommitChange)
        {
            AdorningCell = adorningCell;
            this.isCommitChange = isCommitChange;
        }

        public GridControlCell AdorningCell { get; private set; }

        public bool isCommitChange { get; private set; }
    }

    public class VALVARIACompositeEditorControl : UserControl
    {
        private static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IValvariaViewModel), typeof(VALVARIACompositeEditorControl), new PropertyMetadata(null, OnViewModelPropertyChanged));

        private readonly Dictionary<string, IValvariaCompositeControl> _compositeControls = new Dictionary<string, IValvariaCompositeControl>();

        public VALVARIACompositeEditorControl()
        {
            Resources.Add("PropertyAndUnitSelectorColumnHeaderTemplate", PropertyAndUnitSelector.CreateTemplate());
            MainGrid = new GridControl();
            MainGrid.RequestAdorningEditor += MainGridRequestAdorningEditor;
            MainGrid.DataSourceChanged += (s, e) => MainGrid_DataSourceChanged(s, e);
            Content = MainGrid;
        }

        public GridControl MainGrid { get; private set; }

        public IValvariaViewModel ViewModel
        {
            get { return (IValvariaViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public ICommand DeleteCommand { get; set; }

        public ICommand InsertCommand { get; set; }

        public ICommand AddNewColumnCommand { get; set; }

        public IValvariaCompositeControl GetCompositeControl(string name)
        {
            IValvariaCompositeControl control;
            return _compositeControls.TryGetValue(name, out control) ? control : null;
        }

        public void InsertCompositeControl(string name, IValvariaCompositeControl control)
        {
            _compositeControls[name] = control;
        }

        public virtual void OnViewModelChanged(IValvariaViewModel oldValue, IValvariaViewModel newValue)
        {
        }

        public virtual void MainGrid_RequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
        }

        public virtual void MainGrid_DataSourceChanged(object sender, DataSourceChangedEventArgs e)
        {
        }

        public virtual void CompositeControl_HideControl(object sender, VALVARIAHideControlEventArgs e)
        {
        }

        public virtual void UpdatePropertyData(string PropName, string UnitName)
        {
        }

        public virtual void Closing()
        {
        }

        private static void OnViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VALVARIACompositeEditorControl)d).OnViewModelChanged((IValvariaViewModel)e.OldValue, (IValvariaViewModel)e.NewValue);
        }

        private void MainGridRequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
            MainGrid_RequestAdorningEditor(sender, e);
            GridControlCell host = e.AdornedCell.HostControl;
            Control editor = e.AdorningEditor;
            if (editor == null || host == null)
            {
                return;
            }

            AdorningEditorManager.ShowEditor(editor, host, () =>
            {
                var composite = editor as IValvariaCompositeControl;
                GridControlCell cell = composite != null && composite.AdorningCell != null ? composite.AdorningCell : host;
                CompositeControl_HideControl(editor, new VALVARIAHideControlEventArgs(cell, true));
            });
        }
    }
}
