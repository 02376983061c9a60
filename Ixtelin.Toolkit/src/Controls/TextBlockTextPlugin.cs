/*
 * Keeps a TextBlock's inlines in step with the Text attached properties: text, resource key,
 * parameters and flags. Update clears the inlines, takes the explicit text or looks the key up
 * through LanguageService, and either adds the whole string as one run or splits it into literal
 * and parameter segments. Invalid coalesces repeated requests into one queued Update on the
 * dispatcher through the _isNeedUpdate flag. The LanguageChanged subscription is added on Loaded
 * and removed on Unloaded. _preLanguageTag remembers the language of the last Update, so a reload
 * after a language switch renders again.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using Ixtelin.Language;
using Ixtelin.Toolkit.Common;
using Ixtelin.Toolkit.Language;
using System.Windows.Documents;
using System.Windows;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// ITextPlugin implementation that owns one TextBlock for its whole life; all inline changes go
    /// through Update.
    /// </summary>
    class TextBlockTextPlugin : ITextPlugin
    {

        #region Fields

        private TextBlock _textBlock;

        /// <summary>
        /// Language tag current at the last Update; it stays null until Update runs with the
        /// language service usable, and Loaded compares it with the current tag.
        /// </summary>
        private string _preLanguageTag = null;

        /// <summary>
        /// True while an Update is queued on the dispatcher; Invalid reads it to avoid queueing a
        /// second one.
        /// </summary>
        private bool _isNeedUpdate;

        #endregion

        #region Constructor

        /// <summary>
        /// Only attaches the Loaded and Unloaded handlers; the language subscription waits for
        /// Loaded.
        /// </summary>
        public TextBlockTextPlugin(TextBlock textBlock)
        {
            if (textBlock == null) throw new ArgumentNullException("textBlock");

            _textBlock = textBlock;
            textBlock.Loaded += TextBlock_Loaded;
            textBlock.Unloaded += TextBlock_Unloaded;
        }

        #endregion Constructor

        #region Public Property

        public bool IsNeedUpdate
        {
            get { return _isNeedUpdate; }
            set { _isNeedUpdate = value; }
        }

        #endregion Public Property

        /// <summary>
        /// Must run on the TextBlock's UI thread. Several calls before the dispatcher runs still
        /// give one Update, because the flag set here is only cleared inside Update.
        /// </summary>
        public void Invalid()
        {
            if (!_textBlock.Dispatcher.CheckAccess())
            {
                throw new Exception("Must be call on UI thread.");
            }

            if (_isNeedUpdate)
            {
                return;
            }

            _isNeedUpdate = true;
            _textBlock.Dispatcher.BeginInvoke(new Action(this.Update));
        }

        public void Update()
        {
            // Cleared first so that an Invalid raised while this Update runs queues a fresh one
            // rather than being dropped.
            _isNeedUpdate = false;

            if (LanguageService.IsInitialized || !DesignerHelper.IsDesignMode) _preLanguageTag = LanguageService.Resource.CurrentLanguageTag;

            TextBlock textBlock = _textBlock;
            string resourceName = Text.GetResourceName(textBlock);
            string key = Text.GetTextKey(textBlock);
            string text = Text.GetText(textBlock);
            TextCases textCase = Text.GetTextCase(textBlock);

            var inlines = textBlock.Inlines;
            // The inlines are cleared before the empty checks, so a block with neither key nor
            // text, or with a key that resolves to nothing, ends up blank rather than keeping
            // stale content.
            if (inlines.Count > 0)
            {
                inlines.Clear();
            }

            if (string.IsNullOrEmpty(key) && string.IsNullOrEmpty(text))
            {
                return;
            }

            // Explicit text wins over the key; the key is looked up only when text is empty.
            string formatString = text;
            if (string.IsNullOrEmpty(formatString) && !string.IsNullOrEmpty(key))
            {

                if (LanguageService.IsInitialized || !DesignerHelper.IsDesignMode)
                {
                    formatString = LanguageService.GetText(resourceName, key);
                    // In design mode a missing resource shows the key itself, so the designer
                    // still displays something.
                    if (string.IsNullOrEmpty(formatString) && DesignerHelper.IsDesignMode) formatString = key;
                }
                else
                    formatString = key;
            }

            if (string.IsNullOrEmpty(formatString))
            {
                return;
            }


            // With parameter calculation off, the whole string, braces included, becomes one run
            // whose own flags are switched off before Text.Update renders it.
            if (!Text.GetIsParameterCalculationEnabled(textBlock))
            {
                Run run = new Run();
                Text.SetIsLanguageChangingListenerEnabled(run, false);
                Text.SetIsParameterCalculationEnabled(run, false);
                Text.SetText(run, formatString);
                inlines.Add(run);

                Text.Update(run);
            }
            else
            {
                // Only indexes 0 to 9 can be filled; any other index, or a null value, falls
                // through to the placeholder branch below.
                object[] parameters = new object[]
                {
                    Text.GetParameter0(textBlock),
                    Text.GetParameter1(textBlock),
                    Text.GetParameter2(textBlock),
                    Text.GetParameter3(textBlock),
                    Text.GetParameter4(textBlock),
                    Text.GetParameter5(textBlock),
                    Text.GetParameter6(textBlock),
                    Text.GetParameter7(textBlock),
                    Text.GetParameter8(textBlock),
                    Text.GetParameter9(textBlock),
                };

                // The callback runs once per segment, reporting whether it is a parameter, its
                // index and its literal text; each segment appends inlines in the order reported.
                TextHelper.AnalyzeFormatString(formatString, (isParam, paramIndex, segmentText) =>
                {

                    if (isParam)
                    {
                        if (parameters.Length > paramIndex && parameters[paramIndex] != null)
                        {
                            object paramValue = parameters[paramIndex];
                            Inline paramInline = null;
                            if (paramValue is Inline)
                            {
                                paramInline = paramValue as Inline;
                                // An inline sits in the collection once only, so an index named
                                // again shows that inline's text in a new run.
                                if (inlines.Contains(paramInline))
                                {
                                    inlines.Add(new Run(new TextRange(paramInline.ContentStart, paramInline.ContentEnd).Text));
                                    return;
                                }
                                inlines.Add(paramInline);

                                // An inline carrying its own plugin renders itself; a plain bound
                                // Run is handled in the next branch instead.
                                if (Text.HasPlugin(paramInline))
                                {
                                    Text.Update(paramInline);

                                }
                                else if (paramInline is Run)
                                {
                                    BindingExpression paramBindingExpression = paramInline.GetBindingExpression(Run.TextProperty);
                                    // Setting the current value to empty and then calling
                                    // UpdateTarget makes the Run take its text from the binding
                                    // source again.
                                    if (paramBindingExpression != null && !string.IsNullOrEmpty(paramInline.GetValue(Run.TextProperty) as string))
                                    {
                                        paramInline.SetCurrentValue(Run.TextProperty, string.Empty);
                                        paramBindingExpression.UpdateTarget();
                                    }
                                }
                            }
                            else
                            {
                                // Non-inline values are shown by their string form; for example an
                                // int parameter 5 becomes a run with text "5".
                                string paramText = (paramValue is string ? paramValue as string : paramValue.ToString());
                                paramInline = new Run();
                                Text.SetIsLanguageChangingListenerEnabled(paramInline, false);
                                Text.SetIsParameterCalculationEnabled(paramInline, false);
                                Text.SetText(paramInline, paramText);
                                inlines.Add(paramInline);

                                Text.Update(paramInline);
                            }
                        }
                        else
                        {
                            // A segment naming parameter 3 while Parameter3 is null, or naming
                            // index 12, shows the literal text "{3}" or "{12}".
                            string value = string.Format("{{{0}}}", paramIndex);
                            Run paramInline = new Run(value);
                            inlines.Add(paramInline);

                        }
                    }
                    else
                    {
                        // Literal segments get a run with both flags off, like the no-calculation
                        // path, then are rendered through Text.Update.
                        Run contentInline = new Run();
                        Text.SetIsLanguageChangingListenerEnabled(contentInline, false);
                        Text.SetIsParameterCalculationEnabled(contentInline, false);
                        Text.SetText(contentInline, segmentText);
                        inlines.Add(contentInline);

                        Text.Update(contentInline);

                    }

                });


            }

        }

        void TextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            // Uses the same guard as Loaded so it only detaches from a resource that Loaded could
            // have attached to.
            if (LanguageService.IsInitialized || !DesignerHelper.IsDesignMode)
            {
                ILanguageResource res = LanguageService.Resource;
                res.LanguageChanged -= Resources_LanguageChanged;
            }
        }

        void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (LanguageService.IsInitialized || !DesignerHelper.IsDesignMode)
            {
                ILanguageResource res = LanguageService.Resource;
                // With the listener flag off the block never follows language changes and keeps
                // the text of its last Update.
                if (Text.GetIsLanguageChangingListenerEnabled(_textBlock))
                {
                    res.LanguageChanged += Resources_LanguageChanged;
                    //在其他语言下开始监听多语言
                    if (!string.IsNullOrEmpty(_preLanguageTag) && _preLanguageTag != res.CurrentLanguageTag)
                    {
                        Invalid();
                    }
                }

            }
        }

        void Resources_LanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            // Marshals the work to the TextBlock's dispatcher, so the Invalid call at the end
            // passes its UI thread check.
            _textBlock.Dispatcher.BeginInvoke(new Action(() =>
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

                // Refreshes every bound key, text and parameter property from its source before
                // re-rendering, so values that depend on the language are current when Update
                // reads them.
                foreach (var prop in props)
                {
                    var bindingExpression = BindingOperations.GetBindingExpression(_textBlock, prop);
                    if (bindingExpression != null)
                        bindingExpression.UpdateTarget();
                }



                // Queues the actual rebuild as a separate dispatcher item; it is skipped if an
                // Update is already pending.
                Invalid();
            }));
        }
    }
}
