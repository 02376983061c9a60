using System;
using System.Windows;
using System.Windows.Media;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Depth-first searches of the visual tree; the first match wins and the start object itself
    /// counts as a match.
    /// </summary>
    public static class FindVisualTreeObject
    {
        /// <summary>
        /// Find a child object in DependecyObject tree based on its name.
        /// </summary>
        /// <param name="parent">Parent Object to start search from.</param>
        /// <param name="name">Name of the object to find.</param>
        /// <returns>The object if found or null of not.</returns>
        public static DependencyObject FindChild(DependencyObject parent, string name)
        {
            if (parent == null || String.IsNullOrEmpty(name))
                return null;

            // Only FrameworkElements carry a Name, so other nodes are never matched but are still
            // searched through.
            if ((parent is FrameworkElement) && ((parent as FrameworkElement).Name == name))
            {
                return parent;
            }
            DependencyObject foundChild = null;
            // Applying the template first makes template parts visible before the template would
            // otherwise be built.
            if (parent is FrameworkElement)
            {
                (parent as FrameworkElement).ApplyTemplate();
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                foundChild = FindChild(child, name);
                if (foundChild != null)
                    break;
            }
            return foundChild;
        }

        /// <summary>
        /// Find a child of DependecyObject by its type.
        /// </summary>
        /// <typeparam name="T">DependencyObject, the type of Object to find</typeparam>
        /// <param name="parent">The parent object to start search from</param>
        /// <returns>The object found, null if not found</returns>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            // The start object is returned if it already has the type, so a caller looking below a
            // ListBox for a ListBox gets the ListBox back.
            if (parent is T)
            {
                return parent as T;
            }
            DependencyObject foundChild = null;

            if (parent is FrameworkElement)
            {
                (parent as FrameworkElement).ApplyTemplate();
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                foundChild = FindChild<T>(child);
                if (foundChild != null)
                    break;
            }

            return foundChild as T;
        }

        /// <summary>
        /// Find a parent of DependecyObject.
        /// By Example if we have a DataTemplate and from a visal child in it we want to find the Parent DataGrid.
        /// </summary>
        /// <param name="child">The child object to start search From</param>
        /// <param name="name">The Name of the Parent object</param>
        /// <returns>The parent object if found or null if not.</returns>
        public static DependencyObject FindParent(DependencyObject child, string name)
        {
            // The start object is checked before its ancestors, and the search stops at the visual
            // root.
            if (child == null || String.IsNullOrEmpty(name))
                return null;

            // a) This is already the object
            if ((child is FrameworkElement) && ((child as FrameworkElement).Name == name))
                return child;

            // b) return this recursivly
            return FindParent(VisualTreeHelper.GetParent(child), name);
        }

        /// <summary>
        /// Find a parent of DependecyObject.
        /// By Example if we have a DataTemplate and from a visal child in it we want to find the Parent DataGrid.
        /// </summary>
        /// <typeparam name="T">The Type of object to find.</typeparam>
        /// <param name="child">The child Object to start search from</param>
        /// <returns>The parent object if found, null if not.</returns>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            if (child == null)
                return null;

            // a) return if this is already a parent
            if (child is T)
                return child as T;

            // b) return this recursivly
            return FindParent<T>(VisualTreeHelper.GetParent(child));
        }
    }
}
