/*
 * Describes one analytics event before it becomes an IxtelinBigDataEvent, and converts
 * cross-promotion state into that form. ToKinesisDataItem splits the stage name into a category
 * and an action. Uninstall events get an empty label and only a "Promoted" dimension. All other
 * events get a label from the launch source and "Promoter", "Promoted" and "Method" dimensions.
 * Promoted product names come from a braced, comma-separated list, with entries containing
 * "IXTELIN" converted to title case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixtelin.WelmeVia
{
    public class KinesisDataItem
    {
        public double UnixTimestamp { get; set; }
        public string EventCategory { get; set; }
        public string EventLabel { get; set; }
        public string EventAction { get; set; }
        public Dictionary<string, object> EventDimensions { get; set; }

        /// <summary>
        /// Maps a CrossPromData stage to a category and action. For example, stage "DownloadStart"
        /// gives category "Download" and action "Start". A null crossPromData returns an empty item.
        /// </summary>
        public static KinesisDataItem ToKinesisDataItem(CrossPromData crossPromData, bool isFromDriver, bool isUninstall = false)
        {
            if (crossPromData == null)
            {
                return new KinesisDataItem();
            }

            KinesisDataItem dataItem = new KinesisDataItem();
            // Whole seconds with no fraction; the value is non-zero, so the sender keeps it
            // instead of substituting its own.
            dataItem.UnixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Uninstall events return early with an empty label and only the "Promoted" dimension.
            if (isUninstall)
            {
                if (crossPromData.PromVStage.Contains("Uninstall"))
                {
                    dataItem.EventCategory = "Uninstall";
                    // Example: stage "UninstallStart" gives action "Start".
                    dataItem.EventAction = crossPromData.PromVStage.Replace("Uninstall", "");
                }
                else
                {
                    dataItem.EventCategory = "Uninstall";
                    dataItem.EventAction = crossPromData.PromVStage.Replace("Uninstall", "");
                }

                var promotedProducts = new List<string>();
                // With no promoted names the current product is listed as the only promoted one.
                if(String.IsNullOrEmpty(crossPromData.PromProductName))
                {
                    promotedProducts.Add(crossPromData.CurProductName);
                }
                else
                {
                    // "{A,B}" is split into A and B. Entries containing "IXTELIN" are title-cased,
                    // so "IXTELIN APP" becomes "Ixtelin App".
                    var promotedNames = crossPromData.PromProductName.Trim(new Char[] { '{' }).Trim(new Char[] { '}' }).Split(',');
                    foreach(var promotedName in promotedNames)
                    {
                        var productName = promotedName;
                        if(promotedName.Contains("IXTELIN"))
                        {
                            // Fixed en-US casing, so the result does not depend on the machine's
                            // culture.
                            TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
                            productName = textInfo.ToTitleCase(promotedName.ToLower());
                        }
                        promotedProducts.Add(productName);
                    }
                }
                dataItem.EventLabel = string.Empty;
                dataItem.EventDimensions = new Dictionary<string, object>();
                dataItem.EventDimensions.Add("Promoted", promotedProducts);
                return dataItem;
            }

            // The first matching word wins, so a stage containing both "Download" and "Install" is
            // categorized as Download.
            if (crossPromData.PromVStage.Contains("Download"))
            {
                dataItem.EventCategory = "Download";
                dataItem.EventAction = crossPromData.PromVStage.Replace("Download", "");
            }
            else if(crossPromData.PromVStage.Contains("Install"))
            {
                dataItem.EventCategory = "Install";
                dataItem.EventAction = crossPromData.PromVStage.Replace("Install", "");
            }
            else if (crossPromData.PromVStage.Contains("Product"))
            {
                dataItem.EventCategory = "Product";
                // Example: stage "ProductLaunch" gives category "Product" and action "Launch".
                dataItem.EventAction = crossPromData.PromVStage.Replace("Product", "");
            }
            else
            {
                // A stage that matched none of the words keeps its full text as the action, e.g.
                // "Launched" becomes category "Install", action "Launched".
                dataItem.EventCategory = "Install";
                dataItem.EventAction = crossPromData.PromVStage.Replace("Install", "");
            }

            // The label is "Auto" when launched from the driver and "Manual" otherwise.
            if(isFromDriver)
            {
                dataItem.EventLabel = LaunchSource.LaunchFromWUD;
            }
            else
            {
                dataItem.EventLabel = LaunchSource.LaunchFromManual;
            }
            
            dataItem.EventDimensions = new Dictionary<string, object>();
            // A "Direct" promotion has an empty promoter; any other type names the current
            // product.
            dataItem.EventDimensions.Add("Promoter", crossPromData.PromType == "Direct" ? string.Empty : crossPromData.CurProductName);
            var promProducts = new List<string>();
            if(string.IsNullOrEmpty(crossPromData.PromProductName))
            {
                promProducts.Add(crossPromData.CurProductName);
            }
            else
            {
                // Only braces at the ends are trimmed, so "{A, B}" yields "A" and " B" with its
                // leading space kept.
                var promotedNames = crossPromData.PromProductName.Trim(new Char[] { '{' }).Trim(new Char[] { '}' }).Split(',');
                foreach (var promotedName in promotedNames)
                {
                    var productName = promotedName;
                    if (promotedName.Contains("IXTELIN"))
                    {
                        TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
                        productName = textInfo.ToTitleCase(promotedName.ToLower());
                    }
                    promProducts.Add(productName);
                }
            }

            dataItem.EventDimensions.Add("Promoted", promProducts);
            // The raw promotion type is stored as given.
            dataItem.EventDimensions.Add("Method", crossPromData.PromType);
            return dataItem;
        }
    }
}
