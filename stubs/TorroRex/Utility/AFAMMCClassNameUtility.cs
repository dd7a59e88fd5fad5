// Stand-in for the host's utility helpers: AFAMMCClassNameUtility.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace BelneLia.TorroRex.Utility
{
    public static class AFAMMCClassNameUtility
    {
        // Engine class names end with their formula in square brackets ("Paraffins [HC]"); the display text shows it in
        // parentheses ("Paraffins (HC)"). Names of another shape are shown as they are.
        private static readonly Regex ClassNamePattern = new Regex(@"^(.*\S)\s*\[([^\[\]]+)\]$");

        private static readonly Regex DisplayStringPattern = new Regex(@"^(.*\S)\s*\(([^()]+)\)$");

        public static string GetDisplayStringByClass(string className)
        {
            if (className == null)
            {
                return null;
            }
            Match match = ClassNamePattern.Match(className);
            return match.Success ? match.Groups[1].Value + " (" + match.Groups[2].Value + ")" : className;
        }

        public static string GetClassNameByDisplayString(string displayString)
        {
            if (displayString == null)
            {
                return null;
            }
            Match match = DisplayStringPattern.Match(displayString);
            return match.Success ? match.Groups[1].Value + " [" + match.Groups[2].Value + "]" : displayString;
        }

        // The host's structure pictures are not here: the image shows the segment's name.
        public static ImageSource GetSegmentImage(string structureName)
        {
            if (string.IsNullOrEmpty(structureName))
            {
                return null;
            }
            FormattedText text = new FormattedText(structureName, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 12, Brushes.Black, 1.0);
            DrawingImage image = new DrawingImage(new GeometryDrawing(Brushes.Black, null, text.BuildGeometry(new Point(0, 0))));
            image.Freeze();
            return image;
        }
    }
}
