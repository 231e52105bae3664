namespace NUnit.Phone.Gui
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Helpers for walking the visual tree.
    /// </summary>
    public static class ViewHelper
    {
        /// <summary>
        /// Returns the nearest ancestor of <paramref name="element"/> that is a <typeparamref name="T"/>,
        /// or null when there is none (e.g. before the element is in the visual tree).
        /// </summary>
        public static T RetrieveParent<T>(DependencyObject element) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return (T)parent;
        }
    }
}
