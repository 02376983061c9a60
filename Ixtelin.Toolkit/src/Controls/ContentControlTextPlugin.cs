using System;
using System.Windows;
using System.Windows.Controls;
using Ixtelin.Language;
using Ixtelin.Toolkit.Language;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Sets a ContentControl's Content to the text built from the Text attached properties, the
    /// same way as for a Run.
    /// </summary>
    class ContentControlTextPlugin : ITextPlugin
    {
        private ContentControl _contentControl;

        private string _preLanguageTag = null;

        private bool _isNeedUpdate;

        public ContentControlTextPlugin(ContentControl contentControl)
        {
            if (contentControl == null) throw new ArgumentNullException("contentControl");

            _contentControl = contentControl;
            contentControl.Loaded += ContentControl_Loaded;
            contentControl.Unloaded += ContentControl_Unloaded;
        }

        public bool IsNeedUpdate
        {
            get { return _isNeedUpdate; }
        }

        public void Invalid()
        {
            if (!_contentControl.Dispatcher.CheckAccess())
            {
                throw new Exception("Must be call on UI thread.");
            }

            if (_isNeedUpdate)
            {
                return;
            }

            _isNeedUpdate = true;
            _contentControl.Dispatcher.BeginInvoke(new Action(this.Update));
        }

        public void Update()
        {
            _isNeedUpdate = false;

            if (LanguageService.IsInitialized) _preLanguageTag = LanguageService.Resource.CurrentLanguageTag;

            _contentControl.Content = RunTextPlugin.BuildText(_contentControl);
        }

        void ContentControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (LanguageService.IsInitialized)
            {
                LanguageService.Resource.LanguageChanged -= Resources_LanguageChanged;
            }
        }

        void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (LanguageService.IsInitialized && Text.GetIsLanguageChangingListenerEnabled(_contentControl))
            {
                ILanguageResource res = LanguageService.Resource;
                res.LanguageChanged -= Resources_LanguageChanged;
                res.LanguageChanged += Resources_LanguageChanged;
                if (!string.IsNullOrEmpty(_preLanguageTag) && _preLanguageTag != res.CurrentLanguageTag)
                {
                    Invalid();
                }
            }
        }

        void Resources_LanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            _contentControl.Dispatcher.BeginInvoke(new Action(() =>
            {
                RunTextPlugin.UpdateBindingTargets(_contentControl);
                Invalid();
            }));
        }
    }
}
