namespace Ixtelin.Toolkit.Common
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public static class VisualHelper
    {
        /// <summary>
        /// The nearest ancestor of the element (not the element itself) that is an instance of
        /// the type, or null. Visuals are walked up the visual tree, content elements (a Run, a
        /// Paragraph) through their content parent, and either falls back to the logical parent.
        /// </summary>
        public static object FindAncestor(DependencyObject element, Type type)
        {
            if (element == null) throw new ArgumentNullException("element");
            if (type == null) throw new ArgumentNullException("type");

            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (type.IsInstanceOfType(parent))
                    return parent;
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject obj)
        {
            DependencyObject parent = null;
            if (obj is Visual || obj is Visual3D)
                parent = VisualTreeHelper.GetParent(obj);
            else if (obj is ContentElement)
                parent = ContentOperations.GetParent((ContentElement)obj);

            return parent ?? LogicalTreeHelper.GetParent(obj);
        }
    }
}
