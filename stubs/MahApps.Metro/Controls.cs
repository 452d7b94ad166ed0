// Stand-in for MahApps.Metro's controls, which are not served here: a plain Window, a toggle
// button with labels, and a search of the element tree, each with only what the app uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public enum WindowCommandsOverlayBehavior
    {
        Never,
        Always
    }

    public class MetroWindow : Window
    {
        public WindowCommandsOverlayBehavior WindowButtonCommandsOverlayBehavior { get; set; }
    }

    public class ToggleSwitch : ToggleButton
    {
        public object OnLabel { get; set; }
        public object OffLabel { get; set; }
    }

    public static class TreeHelper
    {
        /// <summary>
        /// Every T under parent, depth first. The logical tree is walked unless
        /// forceUsingTheVisualTreeHelper is set, so elements on tabs not shown are found too.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(DependencyObject parent, bool forceUsingTheVisualTreeHelper) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }
            IEnumerable<DependencyObject> children = forceUsingTheVisualTreeHelper
                ? Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(parent)).Select(i => VisualTreeHelper.GetChild(parent, i))
                : LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>();
            foreach (DependencyObject child in children)
            {
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T below in FindChildren<T>(child, forceUsingTheVisualTreeHelper))
                {
                    yield return below;
                }
            }
        }
    }
}
