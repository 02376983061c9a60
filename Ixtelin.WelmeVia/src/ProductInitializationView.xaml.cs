using System;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Ixtelin.WelmeVia
{
	public partial class ProductInitializationView : IxtelinWindowControlBase, IView
	{
		private Storyboard loadingStoryboard = null;
		private Storyboard reentryStoryboard = null;
		private Storyboard unloadingStoryboard = null;

		#region Constructor

		public ProductInitializationView(IProductInitializationViewModel vm)
		{
			InitializeComponent();

			this.DataContext = vm;
			this.ViewModel = vm;

			// FindResource returns null for none of these, but a resource of another type leaves
			// its field null, and the handlers then skip that animation.
			unloadingStoryboard = FindResource("DoneLoadingStoryboard") as Storyboard;
			loadingStoryboard = FindResource("LoadingStoryboard") as Storyboard;
			reentryStoryboard = FindResource("ReentryStoryboard") as Storyboard;

			vm.NavigateAwayStartingEvent += OnNavigatingAway;
			vm.NavigateToStartingEvent += OnNavigatingTo;
			vm.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
		}

        #endregion

        public IViewModel ViewModel { get; }

        private void ErrorMessagePromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {
            // Queued to the UI dispatcher so the message box shows there; the callback starts only
            // after the user closes the box.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(Application.Current.MainWindow,args.Context.Content.ToString(), args.Context.Title, MessageBoxButton.OK);
                args.Callback.BeginInvoke(null, null);
            }));
        }

		private void OnNavigatingAway(object sender, EventArgs eventArgs)
		{
			// AutoResetEvent blocks this method execution so view model
			// will not preempt and change the page until storyboard is complete
			if (unloadingStoryboard != null)
			{
				var autoEvent = new AutoResetEvent(false);
				unloadingStoryboard.Dispatcher.BeginInvoke(new Action(() =>
				{
					unloadingStoryboard.Completed += (o, args) =>
					{
						autoEvent.Set();
					};

					unloadingStoryboard.Begin();
				}));
				autoEvent.WaitOne();
			}

			// Restore install window back to normal mode (non-full screen) 
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Runs only after the unloading animation has finished, because the wait above
				// returns first.
				if (Application.Current.MainWindow.WindowState != WindowState.Normal)
				{
					Application.Current.MainWindow.WindowState = WindowState.Normal;
				}
			}));

		}

		private void OnNavigatingTo(object sender, EventArgs e)
		{
			// Do not block thread here because this view is not the View being
			// navigateTo is not initially created with storyboard
			// It will race with the default initial view's storyboard
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				// This wait holds a pool thread, not the caller, and the loading animation starts
				// only after reentry completes, about 0.5 s later.
				if (reentryStoryboard != null)
				{
					var autoEvent = new AutoResetEvent(false);
					reentryStoryboard.Dispatcher.BeginInvoke(new Action(() =>
					{
						reentryStoryboard.Completed += (o, args) =>
						{
							autoEvent.Set();
						};
						reentryStoryboard.Begin();
					}));
					autoEvent.WaitOne();
				}

				if (loadingStoryboard != null)
				{
					unloadingStoryboard.Dispatcher.BeginInvoke(new Action(() =>
					{
						loadingStoryboard.Begin();
					}));
				}
			});
		}
	}
}
