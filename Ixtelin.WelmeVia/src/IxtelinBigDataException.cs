/*
 * Exception subclass adding no state beyond a message and an optional cause.
 */
using System;

namespace Ixtelin.WelmeVia
{
    public class IxtelinBigDataException : Exception
    {
        public IxtelinBigDataException(string msg):base(msg) 
        { 
        }

        /// <summary>
        /// Keeps the wrapped cause as InnerException.
        /// </summary>
        public IxtelinBigDataException(string msg, Exception innerEx):base(msg, innerEx)
        {
        }
    }
}
