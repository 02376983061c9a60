/*
 * Hosts an ordered collection of onboarding pages as both visual and logical children, and steps
 * through them one page at a time. CurrentPage and CurrentPageIndex are kept in step by ShowPage
 * and Close. Writes from outside to either property are passed to those two methods. Writes the
 * control makes itself are guarded by _innerChanging so the change callbacks do not run again. The
 * read-only IsOpen becomes true once a page is shown and false on Close. Routed commands map onto
 * the public methods and are disabled in the designer, where DesignModeShowIndex previews a page
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// ContentProperty sends child elements declared in XAML into Pages, which is also what the
    /// designer edits.
    /// </summary>
    [DefaultProperty("Pages")]
    [ContentProperty("Pages")]
    public class OnboardingSection : FrameworkElement
    {
        /// <summary>
        /// True only while this control itself writes CurrentPage or CurrentPageIndex. The two
        /// change callbacks then return early instead of calling ShowPage or Close a second time.
        /// Every place that sets it resets it in a finally block, so a throwing setter cannot leave
        /// the callbacks switched off.
        /// </summary>
        private bool _innerChanging;

        #region Public Ctors.

        public OnboardingSection() : base()
        {
            // Each instance gets its own collection, and subscribing straight away means every
            // page added later, including XAML content, passes through Pages_CollectionChanged and
            // becomes a child.
            Pages = new OnboardingPageCollection();
            Pages.CollectionChanged += this.Pages_CollectionChanged;

            // Each command is bound on this element with an execute and a can-execute handler. The
            // can-execute handlers stop further routing, so a command raised inside the section is
            // answered here.
            CommandBindings.Add(new CommandBinding(OnboardingCommands.Show, ExecuteShowRoutedCommand, CanExecuteShowRoutedCommand));
            CommandBindings.Add(new CommandBinding(OnboardingCommands.Next, ExecuteNextRoutedCommand, CanExecuteNextRoutedCommand));
            CommandBindings.Add(new CommandBinding(OnboardingCommands.Previous, ExecutePreviousRoutedCommand, CanExecutePreviousRoutedCommand));
            CommandBindings.Add(new CommandBinding(OnboardingCommands.Close, ExecuteCloseRoutedCommand, CanExecuteCloseRoutedCommand));
            CommandBindings.Add(new CommandBinding(OnboardingCommands.ShowIndex, ExecuteShowIndexRoutedCommand, CanExecuteShowIndexRoutedCommand));
            CommandBindings.Add(new CommandBinding(OnboardingCommands.ShowPage, ExecuteShowPageRoutedCommand, CanExecuteShowPageRoutedCommand));

            // The design-mode preview waits for Loaded because DesignModeShowIndex may be assigned
            // before loading, and OnDesignModeShowIndexChanged ignores changes until IsLoaded is
            // true.
            Loaded += OnboardingSection_Loaded;
        }

        #endregion

        #region Dependency Properties.

        /// <summary>
        /// Registered read-only, so only this class and derived classes can swap the collection
        /// through the key; other code changes its contents instead.
        /// </summary>
        protected static readonly DependencyPropertyKey PagesPropertyKey =
            DependencyProperty.RegisterReadOnly("Pages",
                typeof(OnboardingPageCollection),
                typeof(OnboardingSection),
                new PropertyMetadata(new OnboardingPageCollection(), PagesChanged));

        public static readonly DependencyProperty PagesProperty = PagesPropertyKey.DependencyProperty;

        /// <summary>
        /// Read-only for the same reason: it reflects state that ShowPage sets to true and Close
        /// sets to false.
        /// </summary>
        protected static readonly DependencyPropertyKey IsOpenPropertyKey =
            DependencyProperty.RegisterReadOnly("IsOpen",
                typeof(bool),
                typeof(OnboardingSection),
                new PropertyMetadata(false, IsOpenChanged));

        public static readonly DependencyProperty IsOpenProperty = IsOpenPropertyKey.DependencyProperty;

        /// <summary>
        /// -1 means no page is shown. Close always puts it back to -1.
        /// </summary>
        public static readonly DependencyProperty CurrentPageIndexProperty =
            DependencyProperty.Register("CurrentPageIndex",
                typeof(int),
                typeof(OnboardingSection),
                new PropertyMetadata(-1, CurrentPageIndexChanged));

        /// <summary>
        /// Null means no page is shown. This property always changes together with
        /// CurrentPageIndex.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage",
                typeof(OnboardingPage),
                typeof(OnboardingSection),
                new PropertyMetadata(null, CurrentPageChanged));

        /// <summary>
        /// Has an effect only in the designer; the default of -1 shows nothing.
        /// </summary>
        public static readonly DependencyProperty DesignModeShowIndexProperty =
            DependencyProperty.Register("DesignModeShowIndex",
                typeof(int),
                typeof(OnboardingSection),
                new PropertyMetadata(-1, DesignModeShowIndexChanged));

        #endregion

        #region Public Properties

        public OnboardingPageCollection Pages
        {
            get { return (OnboardingPageCollection)GetValue(PagesProperty); }
            protected set { SetValue(PagesPropertyKey, value); }
        }

        private static void PagesChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OnboardingSection)obj).OnPagesChanged((OnboardingPageCollection)e.NewValue, (OnboardingPageCollection)e.OldValue);
        }

        /// <summary>
        /// Empty hook for derived classes; the base control does its own child bookkeeping through
        /// the collection's CollectionChanged event instead.
        /// </summary>
        protected virtual void OnPagesChanged(OnboardingPageCollection newValue, OnboardingPageCollection oldValue)
        {
        }

        /// <summary>
        /// Every page is a visual child, so the count is simply Pages.Count, and GetVisualChild
        /// indexes the same collection in the same order.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return Pages.Count; }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return Pages.GetEnumerator(); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            protected set { SetValue(IsOpenPropertyKey, value); }
        }

        private static void IsOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OnboardingSection)obj).OnIsOpenChanged((bool)e.NewValue, (bool)e.OldValue);
        }

        protected virtual void OnIsOpenChanged(bool newValue, bool oldValue)
        {
        }

        public int CurrentPageIndex
        {
            get { return (int)GetValue(CurrentPageIndexProperty); }
            set { SetValue(CurrentPageIndexProperty, value); }
        }

        private static void CurrentPageIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OnboardingSection)obj).OnCurrentPageIndexChanged((int)e.NewValue, (int)e.OldValue);
        }

        /// <summary>
        /// A non-negative value written from outside is handed to ShowPage(int), and a negative one
        /// to Close. For example, setting -1 calls Close, which closes the current page, clears
        /// CurrentPage and sets IsOpen to false.
        /// </summary>
        protected virtual void OnCurrentPageIndexChanged(int newValue, int oldValue)
        {
            if (_innerChanging)
                return;

            if (newValue >= 0)
                ShowPage(newValue);
            else
                Close();
        }

        public OnboardingPage CurrentPage
        {
            get { return (OnboardingPage)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        private static void CurrentPageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OnboardingSection)obj).OnCurrentPageChanged((OnboardingPage)e.NewValue, (OnboardingPage)e.OldValue);
        }

        /// <summary>
        /// Works like the index callback: a non-null page written from outside goes to
        /// ShowPage(page), and null goes to Close.
        /// </summary>
        protected virtual void OnCurrentPageChanged(OnboardingPage newValue, OnboardingPage oldValue)
        {
            if (_innerChanging)
                return;

            if (newValue != null)
                ShowPage(newValue);
            else
                Close();
        }

        public int DesignModeShowIndex
        {
            get { return (int)GetValue(DesignModeShowIndexProperty); }
            set { SetValue(DesignModeShowIndexProperty, value); }
        }

        private static void DesignModeShowIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OnboardingSection)obj).OnDesignModeShowIndexChanged((int)e.NewValue, (int)e.OldValue);
        }

        /// <summary>
        /// Acts only in the designer and only after loading. It goes through CanShowPage and
        /// CanClose first, so an out-of-range index typed into the designer is ignored instead of
        /// throwing.
        /// </summary>
        protected virtual void OnDesignModeShowIndexChanged(int newValue, int oldValue)
        {
            if (GetIsDesignMode())
            {
                if (IsLoaded)
                {
                    if (newValue >= 0)
                    {
                        if (CanShowPage(newValue))
                            ShowPage(newValue);
                    }
                    else
                    {
                        if (CanClose())
                            Close();
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing when a page is already open or the collection is empty; otherwise it always
        /// opens the first page.
        /// </summary>
        public void Show()
        {
            if (IsOpen)
                return;

            if (Pages.Count > 0)
            {
                ShowPage(0);
            }
        }

        /// <summary>
        /// True only when Show would actually open a page.
        /// </summary>
        public bool CanShow()
        {
            return (Pages.Count > 0 && !IsOpen);
        }

        /// <summary>
        /// The steps run in order: close the visible page, clear both current-page properties under
        /// _innerChanging, and clear IsOpen last. The guard keeps the property callbacks from
        /// re-entering Close. On a section that is already closed every step finds nothing to
        /// change.
        /// </summary>
        public void Close()
        {
            var currentPage = CurrentPage;
            if (currentPage != null)
            {
                currentPage.Close();
            }

            try
            {
                _innerChanging = true;

                // CurrentPage is read again here, and each property is written only if it differs,
                // so no needless change notifications are raised.
                if (CurrentPage != null)
                {
                    SetCurrentValue(CurrentPageProperty, null);
                }
                if (CurrentPageIndex != -1)
                {
                    SetCurrentValue(CurrentPageIndexProperty, -1);
                }
            }
            finally
            {
                _innerChanging = false;
            }

            if (IsOpen)
            {
                IsOpen = false;
            }
        }

        public bool CanClose()
        {
            return (CurrentPage != null && IsOpen);
        }

        /// <summary>
        /// Example with three pages: at index 1, 1 &lt; 2 and 2 &gt;= 0, so page 2 is shown. At
        /// index 2 the first test fails and nothing happens. The second test rules out indexes
        /// below -1.
        /// </summary>
        public void Next()
        {
            if (!IsOpen)
                return;

            var pages = Pages;
            var currentIndex = CurrentPageIndex;
            if (currentIndex < pages.Count - 1 && (currentIndex + 1 >= 0))
            {
                ShowPage(currentIndex + 1);
            }
        }

        /// <summary>
        /// Uses exactly the same test as Next, so the command is enabled only when Next would move.
        /// </summary>
        public bool CanNext()
        {
            if (!IsOpen)
                return false;

            var pages = Pages;
            var currentIndex = CurrentPageIndex;
            if (currentIndex < pages.Count - 1 && (currentIndex + 1 >= 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: at index 2, ShowPage(1) is called. At index 0 nothing happens, so Previous
        /// never wraps around or closes the section.
        /// </summary>
        public void Previous()
        {
            if (!IsOpen)
                return;

            var pages = Pages;
            var currentIndex = CurrentPageIndex;
            if ((currentIndex > 0) && (currentIndex - 1 < pages.Count))
            {
                ShowPage(currentIndex - 1);
            }
        }

        /// <summary>
        /// Mirrors Previous, so the command is enabled only when Previous would move.
        /// </summary>
        public bool CanPrevious()
        {
            if (!IsOpen)
                return false;

            var pages = Pages;
            var currentIndex = CurrentPageIndex;
            if ((currentIndex > 0) && (currentIndex - 1 < pages.Count))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The same index returns early, before the range check. Any other out-of-range index
        /// throws; with three pages, index 3 gives "index must be &gt;= 0 and &lt;= 2, index = 3".
        /// A valid index is passed to the page overload, which does the real work.
        /// </summary>
        public void ShowPage(Int32 index)
        {
            if (index == CurrentPageIndex)
                return;

            var pages = Pages;
            if (index < 0 || pages.Count <= index)
            {
                throw new Exception(string.Format(@"index must be >= 0 and <= {0}, index = {1}", pages.Count - 1, index));
            }

            ShowPage(pages[index]);
        }

        /// <summary>
        /// Applies the same checks as ShowPage(int) but returns false where that method would
        /// return or throw. This lets command and design-mode code test first.
        /// </summary>
        public bool CanShowPage(int index)
        {
            if (index == CurrentPageIndex)
                return false;

            var pages = Pages;
            if (index < 0 || pages.Count <= index)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null page throws, and the page already shown is a no-op. A page not in Pages throws.
        /// Otherwise the old page is closed before the new one is shown, and then both current-page
        /// properties are set together under _innerChanging. IsOpen is set last, so OnIsOpenChanged
        /// already sees the new CurrentPage and CurrentPageIndex.
        /// </summary>
        public void ShowPage(OnboardingPage page)
        {
            if (page == null)
                throw new ArgumentNullException(@"page");

            var currentPage = CurrentPage;
            if (page == currentPage)
                return;

            var pages = Pages;

            int newIndex = pages.IndexOf(page);
            if (newIndex < 0)
            {
                throw new Exception("This page not owned.");
            }

            if (currentPage != null)
            {
                currentPage.Close();
            }

            page.Show();

            try
            {
                _innerChanging = true;

                SetCurrentValue(CurrentPageProperty, page);
                SetCurrentValue(CurrentPageIndexProperty, newIndex);
            }
            finally
            {
                _innerChanging = false;
            }

            if (!IsOpen)
            {
                IsOpen = true;
            }
        }

        /// <summary>
        /// Returns false in each case where ShowPage(page) would throw or do nothing.
        /// </summary>
        public bool CanShowPage(OnboardingPage page)
        {
            if (page == null)
                return false;

            var currentPage = CurrentPage;
            if (page == currentPage)
                return false;

            var pages = Pages;

            int newIndex = pages.IndexOf(page);
            if (newIndex < 0)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Visual Children

        /// <summary>
        /// Visual child n is page n. An index outside the collection throws with the same message
        /// format as ShowPage(int).
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            var pages = Pages;

            if (index < 0 || pages.Count <= index)
            {
                throw new Exception(string.Format(@"index must be >= 0 and <= {0}, index = {1}", pages.Count - 1, index));
            }

            return pages[index];
        }

        private void Pages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Pages inserted, removed or moved before the current page shift its index.
            var index = Pages.IndexOf(CurrentPage);
            // The index is updated only while the current page is still in Pages. If that page was
            // removed, IndexOf gives -1 and both properties are left as they were. Example: the
            // current page is at 2 and a page is inserted at 0, so IndexOf returns 3 and the index
            // is set to 3 under the guard, without calling ShowPage.
            if (index >= 0 && index != CurrentPageIndex)
            {
                try
                {
                    _innerChanging = true;
                    SetCurrentValue(CurrentPageIndexProperty, index);
                }
                finally
                {
                    _innerChanging = false;
                }
            }

            // A move only reorders existing children. The visual order follows Pages through
            // GetVisualChild, so no child needs adding or removing.
            if (e.Action == NotifyCollectionChangedAction.Move)
                return;

            // Remove and Replace report old items here. A Reset would report none, which is why
            // the collection overrides ClearItems.
            if (e.OldItems != null)
            {
                foreach (OnboardingPage oldPage in e.OldItems)
                {
                    RemoveVisualChild(oldPage);
                    RemoveLogicalChild(oldPage);
                }
            }
            if (e.NewItems != null)
            {
                foreach (OnboardingPage newPage in e.NewItems)
                {
                    // In the designer a page can still be attached to another section. It is
                    // detached from that parent first, because WPF does not let an element be
                    // added as a visual child while it already has a visual parent.
                    if (GetIsDesignMode())
                    {
                        var parent = VisualTreeHelper.GetParent(newPage) as OnboardingSection;
                        if (parent != null)
                        {
                            parent.RemoveVisualChild(newPage);
                            parent.RemoveLogicalChild(newPage);
                        }
                    }

                    AddVisualChild(newPage);
                    AddLogicalChild(newPage);
                }
            }
        }

        /// <summary>
        /// Applies a DesignModeShowIndex that was set before loading. CanShowPage keeps a bad value
        /// from throwing during load.
        /// </summary>
        private void OnboardingSection_Loaded(object sender, RoutedEventArgs e)
        {
            if (GetIsDesignMode())
            {
                var index = DesignModeShowIndex;
                if (index >= 0)
                {
                    if (CanShowPage(index))
                    {
                        ShowPage(index);
                    }
                }
            }
        }

        #endregion

        #region Execute & CanExecute

        /// <summary>
        /// The execute handlers mark the event handled and call the matching public method, which
        /// repeats its own guard checks.
        /// </summary>
        private void ExecuteShowRoutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Show();
        }

        /// <summary>
        /// Every can-execute handler marks the event handled, stops routing, and reports false in
        /// the designer, so none of the commands can run there.
        /// </summary>
        private void CanExecuteShowRoutedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.ContinueRouting = false;

            e.CanExecute = CanShow() && !GetIsDesignMode();
        }

        private void ExecuteNextRoutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Next();
        }

        private void CanExecuteNextRoutedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.ContinueRouting = false;

            e.CanExecute = CanNext() && !GetIsDesignMode();
        }

        private void ExecutePreviousRoutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Previous();
        }

        private void CanExecutePreviousRoutedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.ContinueRouting = false;

            e.CanExecute = CanPrevious() && !GetIsDesignMode();
        }

        private void ExecuteCloseRoutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        private void CanExecuteCloseRoutedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.ContinueRouting = false;

            e.CanExecute = CanClose() && !GetIsDesignMode();
        }

        /// <summary>
        /// The parameter may be a boxed int or any object whose ToString parses as an int, such as
        /// the string "2" from a XAML CommandParameter. Null or unparsable parameters do nothing. A
        /// parsed index outside Pages still throws in ShowPage.
        /// </summary>
        private void ExecuteShowIndexRoutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            if (e.Parameter == null)
                return;

            int index;

            if (e.Parameter is Int32)
            {
                index = (Int32)e.Parameter;
            }
            else
            {
                if (!Int32.TryParse(e.Parameter.ToString(), out index))
                    return;

            }

            ShowPage(index);
        }

        /// <summary>
        /// Parses the parameter the same way as the execute handler and then defers to
        /// CanShowPage(int), so an out-of-range index disables the command.
        /// </summary>
        private void CanExecuteShowIndexRoutedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.ContinueRouting = false;

            if (GetIsDesignMode())
            {
                e.CanExecute = false;
                return;
            }

            if (e.Parameter == null)
            {
                e.CanExecute = false;
                return;
            }

            int index;

            if (e.Parameter is Int32)
            {
                index = (Int32)e.Parameter;
            }
            else
            {
                if (!Int32.TryParse(e.Parameter.ToString(), out index))
                {
                    e.CanExecute = false;
                    return;
                }
            }

            e.CanExecute = CanShowPage(index);
        }

        /// <summary>
        /// Only an OnboardingPage parameter is used; anything else, including null, is ignored.
        /// </summary>
        private void ExecuteShowPageRoutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            if (!(e.Parameter is OnboardingPage))
                return;

            ShowPage(e.Parameter as OnboardingPage);
        }

        /// <summary>
        /// Enabled only outside the designer, for a page parameter that CanShowPage accepts.
        /// </summary>
        private void CanExecuteShowPageRoutedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.ContinueRouting = false;

            if (GetIsDesignMode())
            {
                e.CanExecute = false;
                return;
            }

            if (!(e.Parameter is OnboardingPage))
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = CanShowPage(e.Parameter as OnboardingPage);
        }

        #endregion

        #region Private Methods.

        /// <summary>
        /// Reads the WPF designer flag for this element; it is checked in the collection handler,
        /// the command handlers and the design-mode preview.
        /// </summary>
        private bool GetIsDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(this);
        }

        #endregion

    }

    /// <summary>
    /// An observable collection of pages, whose notifications the owning section uses to add and
    /// remove its children.
    /// </summary>
    public class OnboardingPageCollection : System.Collections.ObjectModel.ObservableCollection<OnboardingPage>
    {
        public OnboardingPageCollection() { }

        /// <summary>
        /// Removes the pages one by one, so the section learns which pages leave and drops them as
        /// its children; a reset notification would carry no old items.
        /// </summary>
        protected override void ClearItems()
        {
            // Removes from the end, so no remaining item shifts position. With three pages this
            // removes indexes 2, 1 and 0 and raises three Remove notifications, each with one old
            // item.
            while (Count > 0)
                RemoveAt(Count - 1);
        }
    }
}
