// ReSharper disable All
namespace Ixtelin.ActionService
{
    /// <summary>
    /// Lists account modes as uint values; default(AccountMode) is Undefined, zero.
    /// </summary>
    public enum AccountMode: uint
    {
        Undefined = 0x00,
        Online = 0x01,
        Offline = 0x02
    }
}
