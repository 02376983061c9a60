/*
 * Text casing choices: Orginal, Upper, Lower and Title.
 */
namespace Ixtelin.Toolkit.Controls
{
    public enum TextCases
    {
        Orginal,
        Upper,
        Lower,
        Title
    }
}
