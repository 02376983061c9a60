/*
 * Callback for each piece of a format string, with a parameter flag and an index.
 */
namespace Ixtelin.Toolkit.Controls
{
    public delegate void AnalyzeFormatStringAction(bool isParameter, int parameterIndex, string text);
}
