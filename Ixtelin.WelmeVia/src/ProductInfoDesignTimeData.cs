/*
 * Supplies fixed sample values for the product info page and its cancel prompt, so the view
 * renders in the designer without live data. The constructor fills every property once. Private
 * setters keep most of them fixed afterwards; DownloadLinkText and ProductInfo stay publicly
 * settable. DownloadLinkUrl and DownloadLinkTextUri are recomputed from DownloadLinkText on each
 * read, so they follow any later change to it.
 */
using Microsoft.Practices.Prism.Commands;
using System;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Designer data for the product info page, which also serves as the cancel prompt context.
    /// </summary>
    public class ProductInfoDesignTimeData : IProductInfoViewModel, IViewModel, ICancellationPromptViewModel
    {
        public DelegateCommand CommandCancel { get; private set; }

        public System.Windows.Input.ICommand CommandGoToNext { get; private set; }

        public DelegateCommand CommandHideCancelPrompt { get; private set; }

        public DelegateCommand<string> CommandLaunchUrl { get; private set; }

        public DelegateCommand CommandShowCancelPrompt { get; private set; }

        public string DownloadLinkText { get; set; }

        /// <summary>
        /// Builds a new Uri on every read from DownloadLinkUrl, so the joined text must form an
        /// absolute URI or the Uri constructor throws UriFormatException.
        /// </summary>
        public Uri DownloadLinkTextUri
        {
            get
            {
                return new Uri(this.DownloadLinkUrl);
            }
        }

        public string DownloadLinkUrl
        {
            get
            {
                return string.Format("http://www." + this.DownloadLinkText);
            }
        }

        public bool HasProduct
        {
            get;
            private set;
        }

        public bool IsCancellationPromptVisible
        {
            get;
            private set;
        }

        public string ProductMessage { get; private set; }

        public ProductInfo ProductInfo { get; set; }

        public ProductInfoDesignTimeData()
        {
            // Two bullet points and a remote image let the layout be checked with list content and
            // a picture.
            this.ProductInfo = new ProductInfo()
            {
                DisplayName = "Header",
                Description = "Description",
                BulletPoints = new BulletPointList()
                {
                    new BulletPoint()
                    {
                        Value = "Bullet 1"
                    },
                    new BulletPoint()
                    {
                        Value = "Bullet 2"
                    }
                },
                ImageSource = "http://assets.softwarehub.example/eeimages/products/17531/940x573-01-02.png"
            };
            // No predicate is passed, so Prism's DelegateCommand reports CanExecute as true and
            // any control bound to these commands stays enabled.
            this.CommandGoToNext = new DelegateCommand(() => { });
            this.CommandLaunchUrl = new DelegateCommand<string>((string s) => { });
            this.CommandCancel = new DelegateCommand(() => { });
            this.CommandHideCancelPrompt = new DelegateCommand(() => { });
            this.CommandShowCancelPrompt = new DelegateCommand(() => { });
            // Kept false so the designer shows the page and not the cancel overlay.
            this.IsCancellationPromptVisible = false;
            this.HasProduct = true;
            // Formatted once here; the private setter means ProductMessage keeps this text for the
            // life of the instance.
            this.ProductMessage = string.Format(Resources.Strings.CancelPromptProductMessageFormat, "Death Adder");
            // The key is looked up by name through the ResourceManager rather than through a typed
            // property, and the result feeds both DownloadLinkUrl and DownloadLinkTextUri.
            this.DownloadLinkText = Resources.Strings.ResourceManager.GetString("IxtelinSoftwareUrl");
        }
    }
}
