/*
 * Holds two strings, RestartExe and RestartArgs, listed per UpdateItem.
 */
namespace Ixtelin.WelmeVia
{
    public class RestartAppInfo
    {
        public string RestartArgs { get; set; }

        public string RestartExe { get; set; }
    }
}
