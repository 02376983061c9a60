using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using Ixtelin.Language;
using Ixtelin.Toolkit.Common;
using Ixtelin.Toolkit.Language;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Fills a Run's text from the Text attached properties: the literal Text, else the text of
    /// TextKey; then the parameters (unless IsParameterCalculationEnabled is off) and the
    /// inherited TextCase. Runs made by TextBlockTextPlugin have their listener turned off, so
    /// only stand-alone runs follow language changes themselves.
    /// </summary>
    class RunTextPlugin : ITextPlugin
    {
        private Run _run;

        private string _preLanguageTag = null;

        private bool _isNeedUpdate;

        public RunTextPlugin(Run run)
        {
            if (run == null) throw new ArgumentNullException("run");

            _run = run;
            run.Loaded += Run_Loaded;
            run.Unloaded += Run_Unloaded;
        }

        public bool IsNeedUpdate
        {
            get { return _isNeedUpdate; }
        }

        public void Invalid()
        {
            if (!_run.Dispatcher.CheckAccess())
            {
                throw new Exception("Must be call on UI thread.");
            }

            if (_isNeedUpdate)
            {
                return;
            }

            _isNeedUpdate = true;
            _run.Dispatcher.BeginInvoke(new Action(this.Update));
        }

        public void Update()
        {
            _isNeedUpdate = false;

            if (LanguageService.IsInitialized) _preLanguageTag = LanguageService.Resource.CurrentLanguageTag;

            _run.Text = BuildText(_run) ?? string.Empty;
        }

        /// <summary>
        /// The text an element shows. An unknown key gives null, or the key itself in the designer.
        /// </summary>
        internal static string BuildText(DependencyObject obj)
        {
            string text = Text.GetText(obj);
            string key = Text.GetTextKey(obj);
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(key))
            {
                if (LanguageService.IsInitialized)
                    text = LanguageService.GetText(Text.GetResourceName(obj), key);
                if (string.IsNullOrEmpty(text) && DesignerHelper.IsDesignMode)
                    text = key;
            }

            if (string.IsNullOrEmpty(text))
                return text;

            if (Text.GetIsParameterCalculationEnabled(obj))
            {
                text = TextHelper.FormatString(text, new object[]
                {
                    Text.GetParameter0(obj),
                    Text.GetParameter1(obj),
                    Text.GetParameter2(obj),
                    Text.GetParameter3(obj),
                    Text.GetParameter4(obj),
                    Text.GetParameter5(obj),
                    Text.GetParameter6(obj),
                    Text.GetParameter7(obj),
                    Text.GetParameter8(obj),
                    Text.GetParameter9(obj),
                });
            }

            return TextHelper.ApplyTextCase(text, Text.GetTextCase(obj));
        }

        /// <summary>
        /// Re-reads every bound text input, so sources that depend on the language give their new
        /// values before the text is rebuilt.
        /// </summary>
        internal static void UpdateBindingTargets(DependencyObject obj)
        {
            DependencyProperty[] props = new DependencyProperty[] {
                Text.TextKeyProperty,
                Text.TextProperty,
                Text.TextCaseProperty,
                Text.Parameter0Property,
                Text.Parameter1Property,
                Text.Parameter2Property,
                Text.Parameter3Property,
                Text.Parameter4Property,
                Text.Parameter5Property,
                Text.Parameter6Property,
                Text.Parameter7Property,
                Text.Parameter8Property,
                Text.Parameter9Property,
            };

            foreach (var prop in props)
            {
                var bindingExpression = BindingOperations.GetBindingExpression(obj, prop);
                if (bindingExpression != null)
                    bindingExpression.UpdateTarget();
            }
        }

        void Run_Unloaded(object sender, RoutedEventArgs e)
        {
            if (LanguageService.IsInitialized)
            {
                LanguageService.Resource.LanguageChanged -= Resources_LanguageChanged;
            }
        }

        void Run_Loaded(object sender, RoutedEventArgs e)
        {
            if (LanguageService.IsInitialized && Text.GetIsLanguageChangingListenerEnabled(_run))
            {
                ILanguageResource res = LanguageService.Resource;
                res.LanguageChanged -= Resources_LanguageChanged;
                res.LanguageChanged += Resources_LanguageChanged;
                // The language may have changed while the run was unloaded.
                if (!string.IsNullOrEmpty(_preLanguageTag) && _preLanguageTag != res.CurrentLanguageTag)
                {
                    Invalid();
                }
            }
        }

        void Resources_LanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            _run.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateBindingTargets(_run);
                Invalid();
            }));
        }
    }
}
