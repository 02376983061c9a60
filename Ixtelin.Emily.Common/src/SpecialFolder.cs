using System;
using System.Text.RegularExpressions;

namespace Ixtelin.Emily.Common
{
    public static class SpecialFolder
    {
        private static readonly Regex VariablePattern = new Regex("%([^%]+)%");

        /// <summary>
        /// Expands %ENV% variables, then %SpecialFolder% names (Environment.SpecialFolder, any
        /// case). Other %names% stay as written; on a failure the path comes back as given.
        /// </summary>
        public static string ExpandVariables(string path)
        {
            try
            {
                string expanded = Environment.ExpandEnvironmentVariables(path);
                foreach (Match match in VariablePattern.Matches(expanded))
                {
                    Environment.SpecialFolder specialFolder;
                    if (Enum.TryParse(match.Groups[1].Value, true, out specialFolder))
                    {
                        expanded = expanded.Replace(match.Value, Environment.GetFolderPath(specialFolder));
                    }
                }
                return expanded;
            }
            catch (Exception)
            {
                return path;
            }
        }
    }
}
