using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixtelin.WelmeVia
{
    public class KinesisDataItem
    {
        public double unixTimeStamp { get; set; }
        public string EventCategory { get; set; }
        public string EventLabel { get; set; }
        public string EventAction { get; set; }
        public Dictionary<string, object> EventDimensions { get; set; }

        /// <summary>
        /// Maps a CrossPromData stage to a category and action. For example, stage "DownloadStart"
        /// gives category "Download" and action "Start". A null cpd returns an empty item.
        /// </summary>
        public static KinesisDataItem ToKinesisDataItem(CrossPromData cpd, bool isFromDriver, bool isUninstall = false)
        {
            if (cpd == null)
            {
                return new KinesisDataItem();
            }

            KinesisDataItem kdi = new KinesisDataItem();
            // Whole seconds, so the value is never fractional and is nonzero, which means the
            // default timestamp is not applied.
            kdi.unixTimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Both branches do the same thing: every uninstall is put in category "Uninstall".
            if (isUninstall)
            {
                if (cpd.PromVStage.Contains("Uninstall"))
                {
                    kdi.EventCategory = "Uninstall";
                    kdi.EventAction = cpd.PromVStage.Replace("Uninstall", "");
                }
                else
                {
                    kdi.EventCategory = "Uninstall";
                    kdi.EventAction = cpd.PromVStage.Replace("Uninstall", "");
                }

                var promProtList = new List<string>();
                if(String.IsNullOrEmpty(cpd.PromProductName))
                {
                    promProtList.Add(cpd.CurProductName);
                }
                else
                {
                    // "{A,B}" is split into A and B. Entries containing "IXTELIN" are title-cased,
                    // so "IXTELIN APP" becomes "Ixtelin App".
                    var tempPromList = cpd.PromProductName.Trim(new Char[] { '{' }).Trim(new Char[] { '}' }).Split(',');
                    foreach(var tempItem in tempPromList)
                    {
                        var temp = tempItem;
                        if(tempItem.Contains("IXTELIN"))
                        {
                            TextInfo myTI = new CultureInfo("en-US", false).TextInfo;
                            temp = myTI.ToTitleCase(tempItem.ToLower());
                        }
                        promProtList.Add(temp);
                    }
                }
                kdi.EventLabel = string.Empty;
                kdi.EventDimensions = new Dictionary<string, object>();
                kdi.EventDimensions.Add("Promoted", promProtList);
                return kdi;
            }

            // Checks run in order, so a stage containing both "Download" and "Install" is counted
            // as Download.
            if (cpd.PromVStage.Contains("Download"))
            {
                kdi.EventCategory = "Download";
                kdi.EventAction = cpd.PromVStage.Replace("Download", "");
            }
            else if(cpd.PromVStage.Contains("Install"))
            {
                kdi.EventCategory = "Install";
                kdi.EventAction = cpd.PromVStage.Replace("Install", "");
            }
            else if (cpd.PromVStage.Contains("Product"))
            {
                kdi.EventCategory = "Product";
                kdi.EventAction = cpd.PromVStage.Replace("Product", "");
            }
            else
            {
                kdi.EventCategory = "Install";
                kdi.EventAction = cpd.PromVStage.Replace("Install", "");
            }

            if(isFromDriver)
            {
                kdi.EventLabel = LaunchSource.LaunchFromWUD;
            }
            else
            {
                kdi.EventLabel = LaunchSource.LaunchFromManual;
            }
            
            kdi.EventDimensions = new Dictionary<string, object>();
            // For "Direct" promotions the Promoter dimension is empty instead of the current
            // product name.
            kdi.EventDimensions.Add("Promoter", cpd.PromType == "Direct" ? string.Empty : cpd.CurProductName);
            var promProducts = new List<string>();
            if(string.IsNullOrEmpty(cpd.PromProductName))
            {
                promProducts.Add(cpd.CurProductName);
            }
            else
            {
                var tempPromList = cpd.PromProductName.Trim(new Char[] { '{' }).Trim(new Char[] { '}' }).Split(',');
                foreach (var tempItem in tempPromList)
                {
                    var temp = tempItem;
                    if (tempItem.Contains("IXTELIN"))
                    {
                        TextInfo myTI = new CultureInfo("en-US", false).TextInfo;
                        temp = myTI.ToTitleCase(tempItem.ToLower());
                    }
                    promProducts.Add(temp);
                }
            }

            kdi.EventDimensions.Add("Promoted", promProducts);
            kdi.EventDimensions.Add("Method", cpd.PromType);
            return kdi;
        }
    }
}
