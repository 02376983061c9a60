/*
 * Routes hover notifications for software module list items to the IProductPageView held in each
 * ListBoxItem's Tag, treating a nested ListBox of optional modules as a separate hover area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixtelin.WelmeVia
{
    public partial class IxtelinListboxStyle : ResourceDictionary
    {
        /// <summary>
        /// Leaving the nested ListBox while still over the enclosing item counts as entering that
        /// item again.
        /// </summary>
        private void OnOptionalSoftwareModuleListboxMouseLeave(object sender, MouseEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox != null)
            {
                var lbItem = FindVisualTreeObject.FindParent<ListBoxItem>(listBox);
                if (lbItem != null)
                {
                    if (lbItem.IsMouseOver)
                    {
                        (lbItem.Tag as IProductPageView)?.OnSoftwareModuleMouseEnter(lbItem);
                    }
                }
            }
        }

        private void OnSoftwareModuleListboxItemMouseEnter(object sender, MouseEventArgs e)
        {
            var lbItem = sender as ListBoxItem;
            // The first ListBox found below the item, searched depth-first, is taken as its
            // optional modules list; while the pointer is over that list, the item does not report
            // itself.
            var optionalModules =
                FindVisualTreeObject.FindChild<ListBox>(lbItem);
            if (lbItem != null)
            {
                if (optionalModules == null)
                {
                    (lbItem.Tag as IProductPageView)?.OnSoftwareModuleMouseEnter(lbItem);
                }
                else if (!optionalModules.IsMouseOver)
                {
                    (lbItem.Tag as IProductPageView)?.OnSoftwareModuleMouseEnter(lbItem);
                }
            }
        }
    }
}
