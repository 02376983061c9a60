/*
 * Attached properties let XAML give a Run, TextBlock or ContentControl a text key or literal text,
 * a resource name, a case option and up to ten parameters, and each change is routed to a plugin
 * kept per element. A plugin is created only when TextKey or Text changes, and it is stored in a
 * private attached property that matches the element's type; any other element type never gets
 * one. The other property changes only call Invalid, which forwards to an existing plugin. Update
 * and UpdateTree run a plugin's Update only when it reports IsNeedUpdate, and UpdateTree walks
 * children, content and inlines so that one call covers a whole subtree.
 */
namespace Ixtelin.Toolkit.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    public static class Text
    {
        /// <summary>
        /// Any change, including a change back to null, creates the element's plugin if needed and
        /// then invalidates it; an unset key reads as null.
        /// </summary>
        public static readonly DependencyProperty TextKeyProperty =
          DependencyProperty.RegisterAttached("TextKey", typeof(string), typeof(Text), new PropertyMetadata(null, TextKeyChanged));

        public static string GetTextKey(DependencyObject obj)
        {
            return obj.GetValue(TextKeyProperty) as string;
        }

        public static void SetTextKey(DependencyObject obj, string value)
        {
            obj.SetValue(TextKeyProperty, value);
        }

        /// <summary>
        /// CreatePlugin must run before Invalid, because Invalid only reaches a plugin that already
        /// exists.
        /// </summary>
        private static void TextKeyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            CreatePlugin(obj);
            Invalid(obj);
        }

        /// <summary>
        /// Literal text takes the same create-then-invalidate path as TextKey, so either property
        /// alone is enough to attach a plugin.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
          DependencyProperty.RegisterAttached("Text", typeof(string), typeof(Text), new PropertyMetadata(null, TextChanged));

        public static string GetText(DependencyObject obj)
        {
            return obj.GetValue(TextProperty) as string;
        }

        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        private static void TextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            CreatePlugin(obj);
            Invalid(obj);
        }

        /// <summary>
        /// Unlike TextKey and Text, a resource name change never creates a plugin; on an element
        /// without one, the value is only stored.
        /// </summary>
        public static readonly DependencyProperty ResourceNameProperty =
            DependencyProperty.RegisterAttached("ResourceName", typeof(string), typeof(Text), new PropertyMetadata(null, ResourceNameChanged));

        public static string GetResourceName(DependencyObject obj)
        {
            return obj.GetValue(ResourceNameProperty) as string;
        }

        public static void SetResourceName(DependencyObject obj, string value)
        {
            obj.SetValue(ResourceNameProperty, value);
        }

        private static void ResourceNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// Registered with Inherits, so a value set on a container flows to descendants that have
        /// no local value, and the callback fires on each element whose effective value changes;
        /// the default is TextCases.Orginal.
        /// </summary>
        public static readonly DependencyProperty TextCaseProperty =
            DependencyProperty.RegisterAttached("TextCase", typeof(TextCases), typeof(Text), new FrameworkPropertyMetadata(TextCases.Orginal, FrameworkPropertyMetadataOptions.Inherits, TextCaseChanged));

        public static TextCases GetTextCase(DependencyObject obj)
        {
            return (TextCases)(obj.GetValue(TextCaseProperty));
        }

        public static void SetTextCase(DependencyObject obj, TextCases value)
        {
            obj.SetValue(TextCaseProperty, value);
        }

        /// <summary>
        /// Only a Run or ContentControl is invalidated; a TextBlock that receives a new case is
        /// skipped, while the Runs inside it get the inherited value and invalidate their own
        /// plugins if they have one.
        /// </summary>
        private static void TextCaseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is Run || obj is ContentControl)
            {
                Invalid(obj);
            }
        }

        /// <summary>
        /// Private storage for the single RunTextPlugin of a Run; the element itself holds the
        /// plugin reference, so no outside lookup table is needed.
        /// </summary>
        private static readonly DependencyProperty RunTextPluginProperty =
            DependencyProperty.RegisterAttached("RunTextPlugin", typeof(RunTextPlugin), typeof(Text), new PropertyMetadata(null, RunTextPluginChanged));

        /// <summary>
        /// Returns the stored plugin, or on the first call constructs one for this Run and stores
        /// it, so repeated calls yield the same instance.
        /// </summary>
        private static RunTextPlugin GetOrCreateRunTextPlugin(Run obj)
        {
            var plugin = GetRunTextPlugin(obj);
            if (plugin == null)
            {
                plugin = new RunTextPlugin(obj);
                // Storing through SetValue raises RunTextPluginChanged, whose body is empty, so
                // attaching the plugin has no side effect.
                SetRunTextPlugin(obj, plugin);
            }
            return plugin;
        }

        private static RunTextPlugin GetRunTextPlugin(Run obj)
        {
            return obj.GetValue(RunTextPluginProperty) as RunTextPlugin;
        }

        private static void SetRunTextPlugin(Run obj, RunTextPlugin value)
        {
            obj.SetValue(RunTextPluginProperty, value);
        }

        private static void RunTextPluginChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// TextBlock counterpart of the Run storage, with the same get-or-create rule: one plugin
        /// per TextBlock, created on first request.
        /// </summary>
        private static readonly DependencyProperty TextBlockTextPluginProperty =
              DependencyProperty.RegisterAttached("TextBlockTextPlugin", typeof(TextBlockTextPlugin), typeof(Text), new PropertyMetadata(null, TextBlockTextPluginChanged));

        private static TextBlockTextPlugin GetOrCreateTextBlockTextPlugin(TextBlock obj)
        {
            var plugin = GetTextBlockTextPlugin(obj);
            if (plugin == null)
            {
                plugin = new TextBlockTextPlugin(obj);
                SetTextBlockTextPlugin(obj, plugin);
            }
            return plugin;
        }

        private static TextBlockTextPlugin GetTextBlockTextPlugin(TextBlock obj)
        {
            return obj.GetValue(TextBlockTextPluginProperty) as TextBlockTextPlugin;
        }

        private static void SetTextBlockTextPlugin(TextBlock obj, TextBlockTextPlugin value)
        {
            obj.SetValue(TextBlockTextPluginProperty, value);
        }

        private static void TextBlockTextPluginChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// ContentControl counterpart; Button, Label and other ContentControl subclasses pass the
        /// type test in CreatePlugin, so they get this plugin type.
        /// </summary>
        private static readonly DependencyProperty ContentControlTextPluginProperty =
            DependencyProperty.RegisterAttached("ContentControlTextPlugin", typeof(ContentControlTextPlugin), typeof(Text), new PropertyMetadata(null, ContentControlTextPluginChanged));

        private static ContentControlTextPlugin GetOrCreateContentControlTextPlugin(ContentControl obj)
        {
            var plugin = GetContentControlTextPlugin(obj);
            if (plugin == null)
            {
                plugin = new ContentControlTextPlugin(obj);
                SetContentControlTextPlugin(obj, plugin);
            }
            return plugin;
        }

        private static ContentControlTextPlugin GetContentControlTextPlugin(ContentControl obj)
        {
            return obj.GetValue(ContentControlTextPluginProperty) as ContentControlTextPlugin;
        }

        private static void SetContentControlTextPlugin(ContentControl obj, ContentControlTextPlugin value)
        {
            obj.SetValue(ContentControlTextPluginProperty, value);
        }

        private static void ContentControlTextPluginChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The registered name is IsLanguageChangingListenerEnabled, which matches the Get and Set
        /// pair used from XAML; the default is true and the callback is empty, so a change is only
        /// stored.
        /// </summary>
        public static readonly DependencyProperty IsIsLanguageChangingListenerEnabledProperty =
            DependencyProperty.RegisterAttached("IsLanguageChangingListenerEnabled", typeof(bool), typeof(Text), new PropertyMetadata(true, IsLanguageChangingListenerEnabledChanged));

        public static bool GetIsLanguageChangingListenerEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsIsLanguageChangingListenerEnabledProperty);
        }

        public static void SetIsLanguageChangingListenerEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsIsLanguageChangingListenerEnabledProperty, value);
        }

        private static void IsLanguageChangingListenerEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to true; like the listener flag, its change callback takes no action here.
        /// </summary>
        public static readonly DependencyProperty IsParameterCalculationEnabledProperty =
            DependencyProperty.RegisterAttached("IsParameterCalculationEnabled", typeof(bool), typeof(Text), new PropertyMetadata(true, IsParameterCalculationEnabledChanged));

        public static bool GetIsParameterCalculationEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsParameterCalculationEnabledProperty);
        }

        public static void SetIsParameterCalculationEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsParameterCalculationEnabledProperty, value);
        }

        private static void IsParameterCalculationEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Parameter0 to Parameter9 hold values of any type. Each change calls Invalid, which
        /// affects only an element that already has a plugin. A value set before TextKey or Text is
        /// stored, and the later key or text change then creates and invalidates the plugin.
        /// </summary>
        public static readonly DependencyProperty Parameter0Property =
          DependencyProperty.RegisterAttached("Parameter0", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter0Changed));

        public static object GetParameter0(DependencyObject obj)
        {
            return obj.GetValue(Parameter0Property);
        }

        public static void SetParameter0(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter0Property, value);
        }

        private static void Parameter0Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// Same contract as Parameter0: stored as object, default null, and invalidation on each
        /// change.
        /// </summary>
        public static readonly DependencyProperty Parameter1Property =
          DependencyProperty.RegisterAttached("Parameter1", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter1Changed));

        public static object GetParameter1(DependencyObject obj)
        {
            return obj.GetValue(Parameter1Property);
        }

        public static void SetParameter1(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter1Property, value);
        }

        private static void Parameter1Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        public static readonly DependencyProperty Parameter2Property =
          DependencyProperty.RegisterAttached("Parameter2", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter2Changed));

        public static object GetParameter2(DependencyObject obj)
        {
            return obj.GetValue(Parameter2Property);
        }

        public static void SetParameter2(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter2Property, value);
        }

        private static void Parameter2Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        public static readonly DependencyProperty Parameter3Property =
        DependencyProperty.RegisterAttached("Parameter3", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter3Changed));

        public static object GetParameter3(DependencyObject obj)
        {
            return obj.GetValue(Parameter3Property);
        }

        public static void SetParameter3(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter3Property, value);
        }

        private static void Parameter3Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// Same contract as the other slots; setting the same value again raises no change
        /// callback, so Invalid is not called.
        /// </summary>
        public static readonly DependencyProperty Parameter4Property =
        DependencyProperty.RegisterAttached("Parameter4", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter4Changed));

        public static object GetParameter4(DependencyObject obj)
        {
            return obj.GetValue(Parameter4Property);
        }

        public static void SetParameter4(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter4Property, value);
        }

        private static void Parameter4Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        public static readonly DependencyProperty Parameter5Property =
        DependencyProperty.RegisterAttached("Parameter5", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter5Changed));

        public static object GetParameter5(DependencyObject obj)
        {
            return obj.GetValue(Parameter5Property);
        }

        public static void SetParameter5(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter5Property, value);
        }

        private static void Parameter5Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        public static readonly DependencyProperty Parameter6Property =
        DependencyProperty.RegisterAttached("Parameter6", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter6Changed));

        public static object GetParameter6(DependencyObject obj)
        {
            return obj.GetValue(Parameter6Property);
        }

        public static void SetParameter6(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter6Property, value);
        }

        private static void Parameter6Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        public static readonly DependencyProperty Parameter7Property =
        DependencyProperty.RegisterAttached("Parameter7", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter7Changed));

        public static object GetParameter7(DependencyObject obj)
        {
            return obj.GetValue(Parameter7Property);
        }

        public static void SetParameter7(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter7Property, value);
        }

        private static void Parameter7Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        public static readonly DependencyProperty Parameter8Property =
        DependencyProperty.RegisterAttached("Parameter8", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter8Changed));

        public static object GetParameter8(DependencyObject obj)
        {
            return obj.GetValue(Parameter8Property);
        }

        public static void SetParameter8(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter8Property, value);
        }

        private static void Parameter8Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// Parameter9 is the last slot; there is no attached property for an eleventh value.
        /// </summary>
        public static readonly DependencyProperty Parameter9Property =
        DependencyProperty.RegisterAttached("Parameter9", typeof(object), typeof(Text), new PropertyMetadata(null, Parameter9Changed));

        public static object GetParameter9(DependencyObject obj)
        {
            return obj.GetValue(Parameter9Property);
        }

        public static void SetParameter9(DependencyObject obj, object value)
        {
            obj.SetValue(Parameter9Property, value);
        }

        private static void Parameter9Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// Tests Run, then TextBlock, then ContentControl; these WPF types do not derive from one
        /// another, so at most one branch matches, and any other object is ignored.
        /// </summary>
        internal static void CreatePlugin(DependencyObject obj)
        {
            if (obj is Run)
            {
                GetOrCreateRunTextPlugin(obj as Run);
            }
            else if (obj is TextBlock)
            {
                GetOrCreateTextBlockTextPlugin(obj as TextBlock);
            }
            else if (obj is ContentControl)
            {
                GetOrCreateContentControlTextPlugin(obj as ContentControl);
            }
        }

        /// <summary>
        /// Reports whether a plugin is already stored, without creating one; it returns false for
        /// every other element type.
        /// </summary>
        internal static bool HasPlugin(DependencyObject obj)
        {
            ITextPlugin plugin = null;

            if (obj is Run)
            {
                plugin = GetRunTextPlugin(obj as Run);
            }
            else if (obj is TextBlock)
            {
                plugin = GetTextBlockTextPlugin(obj as TextBlock);
            }
            else if (obj is ContentControl)
            {
                plugin = GetContentControlTextPlugin(obj as ContentControl);
            }

            return plugin != null;
        }

        /// <summary>
        /// Forwards to the stored plugin's Invalid. With no plugin, an unsupported type or a null
        /// argument, every type test fails and the call does nothing.
        /// </summary>
        public static void Invalid(DependencyObject obj)
        {
            ITextPlugin plugin = null;

            if (obj is Run)
            {
                plugin = GetRunTextPlugin(obj as Run);
            }
            else if (obj is TextBlock)
            {
                plugin = GetTextBlockTextPlugin(obj as TextBlock);
            }
            else if (obj is ContentControl)
            {
                plugin = GetContentControlTextPlugin(obj as ContentControl);
            }

            if (plugin != null)
            {
                plugin.Invalid();
            }
        }

        /// <summary>
        /// Calls the plugin's Update only when IsNeedUpdate is true, so it does nothing on an
        /// element that is already current, has no plugin or is null.
        /// </summary>
        public static void Update(DependencyObject obj)
        {
            ITextPlugin plugin = null;

            if (obj is Run)
            {
                plugin = GetRunTextPlugin(obj as Run);
            }
            else if (obj is TextBlock)
            {
                plugin = GetTextBlockTextPlugin(obj as TextBlock);
            }
            else if (obj is ContentControl)
            {
                plugin = GetContentControlTextPlugin(obj as ContentControl);
            }

            if (plugin != null && plugin.IsNeedUpdate)
            {
                plugin.Update();
            }
        }

        /// <summary>
        /// Updates the given object first and then recurses into its children: a Panel's Children,
        /// the Content of a ContentControl or ContentPresenter when that is a DependencyObject, a
        /// Decorator's Child, or the inlines of a TextBlock or Span. Control templates are not
        /// walked, so only text on these paths is reached.
        /// </summary>
        public static void UpdateTree(DependencyObject obj)
        {
            // Only the root is checked here; the recursive calls skip null Content and Child
            // before descending.
            if (obj == null)
                throw new ArgumentNullException("obj");

            Update(obj);

            if (obj is Panel)
            {
                foreach (UIElement child in ((Panel)obj).Children)
                {
                    UpdateTree(child);
                }
            }
            else if (obj is ContentControl)
            {
                // Non-DependencyObject content, such as a ContentControl whose Content is the
                // string "Hello", ends the walk at this element.
                var child = ((ContentControl)obj).Content as DependencyObject;
                if (child != null)
                {
                    UpdateTree(child);
                }
            }
            else if (obj is ContentPresenter)
            {
                var child = ((ContentPresenter)obj).Content as DependencyObject;
                if (child != null)
                {
                    UpdateTree(child);
                }
            }
            else if (obj is Decorator)
            {
                var child = ((Decorator)obj).Child;
                if (child != null)
                {
                    UpdateTree(child);
                }
            }
            else if (obj is TextBlock)
            {
                // Iterates a copy of the inlines, so changes to the collection during the walk do
                // not disturb the enumeration.
                foreach (Inline inline in (((TextBlock)obj).Inlines).ToArray())
                {
                    UpdateTree(inline);
                }
            }
            else if (obj is Span)
            {
                // Bold, Italic and Hyperlink derive from Span, so Runs nested in them are also
                // reached.
                foreach (var inline in ((Span)obj).Inlines.ToArray())
                {
                    UpdateTree(inline);
                }
            }
        }
    }
}
