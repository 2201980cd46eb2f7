using System.Windows;

namespace Series_Manager
{
    public static class UIHelper
    {
        /// <summary>
        /// Walks up the logical tree from element and returns the nearest ancestor of type T, or
        /// null when there is none.
        /// </summary>
        public static T GetLogicalParent<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = LogicalTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
