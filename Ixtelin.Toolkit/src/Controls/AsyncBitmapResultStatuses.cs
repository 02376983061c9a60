/*
 * Outcomes an asynchronous bitmap result can report: success, cancellation or failure.
 */
namespace Ixtelin.Toolkit.Controls
{

    public enum AsyncBitmapResultStatuses
    {
        Successed,
        Cancelled,
        Failed
    }
}
