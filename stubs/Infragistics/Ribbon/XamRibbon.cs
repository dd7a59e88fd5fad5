// Stand-in for Infragistics' XamRibbon, RibbonTabItem and RibbonGroup (Infragistics.Windows.Ribbon).
// The ribbon is a TabControl whose tabs hold their groups, and a group is an ItemsControl of tools,
// so every tool named in a ribbon's XAML sits in the ribbon's logical tree.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Infragistics.Windows.Ribbon
{
    public class XamRibbon : TabControl
    {
        /// <summary>The ribbon's tabs (RibbonTabItem); filled by the ribbons' XAML.</summary>
        public ItemCollection Tabs
        {
            get { return Items; }
        }
    }

    [ContentProperty("RibbonGroups")]
    public class RibbonTabItem : TabItem
    {
        private readonly ItemsControl _groups = new ItemsControl();

        public RibbonTabItem()
        {
            Content = _groups;
        }

        /// <summary>The tab's groups (RibbonGroup): the tab's XAML content.</summary>
        public ItemCollection RibbonGroups
        {
            get { return _groups.Items; }
        }
    }

    /// <summary>
    /// A captioned group of tools; the tools are its items (the XAML content). An editor tool
    /// (ComboEditorTool, TextEditorTool) with a Caption is shown in a GroupBox headed by it, as the
    /// editor has no place of its own for the text.
    /// </summary>
    public class RibbonGroup : ItemsControl
    {
        public string Caption { get; set; }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return EditorCaption(item) == null;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GroupBox();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((GroupBox)element).Header = EditorCaption(item);
        }

        private static string EditorCaption(object item)
        {
            ComboEditorTool combo = item as ComboEditorTool;
            TextEditorTool text = item as TextEditorTool;
            return combo != null ? combo.Caption : text != null ? text.Caption : null;
        }
    }
}
