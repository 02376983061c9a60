/*
 * Builds sixteen relative URIs that point at XAML style sheets compiled into the Ixtelin.WelmeVia
 * assembly, then wraps each one in a ResourceDictionary and appends it to the running
 * application's merged dictionaries. The method needs Application.Current to exist, so it has to
 * run after the Application object is created and before windows that use these styles are built.
 * It keeps no state and never checks whether the dictionaries were already added, so a second call
 * appends them all again.
 */
using System;
using System.Windows;

namespace Ixtelin.DalveLioApp
{
    /// <summary>
    /// Merges the shared style sheets from Ixtelin.WelmeVia into the application-wide
    /// resources, so every window can look them up without merging them itself.
    /// </summary>
    public static class ResourceDictionaryInitializer
    {
        #region Public Methods

        /// <summary>
        /// Each call reads Application.Current at every Add, so it throws a NullReferenceException
        /// if no Application object exists yet.
        /// </summary>
        public static void Initialize()
        {
            // The "Assembly;component/path" form is a relative pack URI, which WPF resolves
            // against the application's pack base to reach a resource compiled into that
            // referenced assembly. UriKind.RelativeOrAbsolute accepts it without requiring an
            // absolute scheme.
            Uri resourceCommon = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource__Common.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceText = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource__Text.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceButton = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Button.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceCheckbox = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Checkbox.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceHeader = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Header.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceIcons = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Icons.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceInstaller = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Installer.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceLink = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Link.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceProgressBar = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_ProgressBar.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceScrollbar = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Scrollbar.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceScrollViewer = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_ScrollViewer.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceSocialButtons = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_SocialButtons.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceTooltip = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_Tooltip.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceWindowControls = new Uri("Ixtelin.WelmeVia;component/Styles/GALDANIA_Resource_WindowControls.xaml", UriKind.RelativeOrAbsolute);
            // The last two sheets come from differently named files in the same Styles folder of
            // the same assembly.
            Uri resourceWindowStyles = new Uri("Ixtelin.WelmeVia;component/Styles/DalveLioWindowStyle.xaml", UriKind.RelativeOrAbsolute);
            Uri resourceListboxStyles = new Uri("Ixtelin.WelmeVia;component/Styles/IxtelinListboxStyle.xaml", UriKind.RelativeOrAbsolute);
            // Setting Source loads the XAML while the dictionary is being constructed, so a
            // missing or malformed sheet throws here. Any sheets added before it stay merged.
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceCommon });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceText });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceButton });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceCheckbox });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceHeader });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceIcons });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceInstaller });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceLink });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceProgressBar });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceScrollbar });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceScrollViewer });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceSocialButtons });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceTooltip });
            // WPF searches merged dictionaries from the last added to the first. If two sheets
            // define the same key, the one added later wins. For example, a key defined in both
            // the Common and WindowStyles sheets resolves to the WindowStyles entry. Reordering
            // these Adds can therefore change which style applies.
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceWindowControls });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceWindowStyles });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceListboxStyles });
        }
        #endregion //Public Methods
    }
}
