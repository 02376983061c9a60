/*
 * Internal icon helper that can be marked invalid and then updated.
 */
namespace Ixtelin.Toolkit.Controls
{

    internal interface IIconPlugin
    {
        void Invalid();
        void Update();
    }
}
