using System;

namespace Ixtelin.WelmeVia
{
    // ReSharper disable UnusedMember.Global

    /// <summary>
    /// Class for storing the computed hash of a file.
    /// </summary>
    public class HashData
    {
        /// <summary>
        /// Starts with an empty string rather than null, so callers can compare or display it
        /// without a null check.
        /// </summary>
        public HashData()
        {
            FipsEnabled = false;
            HashString = String.Empty;
        }

        public bool FipsEnabled { get; set; }
        public string HashString { get; set; }
    }
}
