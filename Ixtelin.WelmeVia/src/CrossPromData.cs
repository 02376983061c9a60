/*
 * Plain container of six settable string properties with no logic, defaults or validation; each
 * starts out null.
 */
namespace Ixtelin.WelmeVia {
    public class CrossPromData {
        public string ClientId { get; set; }
        public string CurProductName { get; set; }
        public string PromProductName { get; set; }
        public string PromType { get; set; }
        public string PromVStage { get; set; }
        public string LaunchMethod { get; set; }
    }
}
