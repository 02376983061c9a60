namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Settable string fields with no validation; any of them may be null.
    /// </summary>
    public class CrossPromData
    {
        public string ClientId { get; set; }
        public string CurProductName { get; set; }
        public string PromProductName { get; set; }
        public string PromType { get; set; }
        public string PromVStage { get; set; }
    }
}
