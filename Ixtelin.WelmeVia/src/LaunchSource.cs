namespace Ixtelin.WelmeVia
{
    //Promoter_From_WUD = Auto
    //Promoted_From_WUD = Auto
    //Promoter_From_MSI = Manual
    //Promoted_From_MSI = Manual
    public class LaunchSource
    {
        public LaunchSource()
        {

        }

        /// <summary>
        /// These are the label values that ToKinesisDataItem uses: "Auto" for driver launches,
        /// "Manual" otherwise.
        /// </summary>
        public static string LaunchFromManual = "Manual";
        public static string LaunchFromWUD = "Auto";
    }
}
