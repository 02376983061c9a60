/*
 * Holds four settable string properties with no logic or validation.
 */
namespace Ixtelin.WelmeVia
{
    public class CrossPromotion
    {
        /// <summary>
        /// 当前产品对应的客户端id
        /// </summary>
        public string ClientId { get; set; }
               
        /// <summary>
        /// Each property stays null until assigned, since none has an initializer.
        /// </summary>
        public string CurProductName { get; set; }
        public string ProProductName { get; set; }
        public string ProType { get; set; }
    }
}
