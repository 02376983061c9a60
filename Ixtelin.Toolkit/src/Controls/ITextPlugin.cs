/*
 * Internal text helper that can be invalidated, updated and asked whether an update is pending.
 */
namespace Ixtelin.Toolkit.Controls
{

    internal interface ITextPlugin
    {
        void Invalid();
        void Update();

        bool IsNeedUpdate { get; }
    }
}
