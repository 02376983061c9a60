using System;

namespace Ixtelin.WelmeVia.Annotations
{
    /// <summary>
    /// Code-analysis marker: the method raises PropertyChanged for the property named in its argument.
    /// No effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
