/*
 * Internal popup helper that opens, closes, invalidates, updates and reports whether it is open.
 */
namespace Ixtelin.Toolkit.Controls
{

    internal interface IPopupPlugin
    {
        void Close();
        void Invalid();
        void Open();
        void Update();

        bool IsOpen { get; }
    }
}
