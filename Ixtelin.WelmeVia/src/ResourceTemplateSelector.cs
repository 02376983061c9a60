using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixtelin.WelmeVia
{
    public class ResourceTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is string selectedTemplate)
            {
                try
                {
                    // FindResource throws when the key is not found, so a missing template falls
                    // back to the "IconIxtelin" template, and to null if that is missing too.
                    return Application.Current.FindResource(selectedTemplate) as DataTemplate;
                }
                catch (System.Exception)
                {
                    try
                    {
                        return Application.Current.FindResource("IconIxtelin") as DataTemplate;
                    }
                    catch (System.Exception)
                    {
                        return null;
                    }
                }
            }

            // Items that are not strings get no template.
            return null;
        }
    }
}
