using System;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Status part of a server reply.
    /// </summary>
    [Serializable]
    public class ErrorStatus
    {
    }
}
