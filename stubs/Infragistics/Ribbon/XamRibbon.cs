// Stand-in for Infragistics' XamRibbon, RibbonTabItem and RibbonGroup (Infragistics.Windows.Ribbon).
// The ribbon is a TabControl whose tabs hold their groups, and a group is an ItemsControl of tools,
// so every tool named in a ribbon's XAML sits in the ribbon's logical tree.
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

    /// <summary>A captioned group of tools; the tools are its items (the XAML content).</summary>
    public class RibbonGroup : ItemsControl
    {
        public string Caption { get; set; }
    }
}
