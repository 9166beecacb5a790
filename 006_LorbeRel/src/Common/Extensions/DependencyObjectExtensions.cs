/*
 * Depth-first search of the visual tree for the first descendant of type T, or null if there is
 * none.
 */
using System.Windows;
using System.Windows.Media;

namespace TordeNia.Widget.Common
{
    public static class DependencyObjectExtensions
    {
        public static T GetVisualChild<T>(this DependencyObject parent) where T : Visual
        {
            int _childCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < _childCount; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                T child = v as T;

                if (child == null)
                {
                    // An early child's subtree is searched fully before later siblings, so a deep
                    // match can win over a later direct child.
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
