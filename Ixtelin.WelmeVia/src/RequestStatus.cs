/*
 * Adds Server and Timestamp strings to what ErrorStatus carries.
 */
using System;

namespace Ixtelin.WelmeVia
{
    [Serializable()]
    public class RequestStatus : ErrorStatus
    {
        public string Server { get; set; }
        public string Timestamp { get; set; }
    }
}
