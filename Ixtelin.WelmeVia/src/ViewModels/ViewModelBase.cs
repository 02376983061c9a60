using System;
using System.ComponentModel;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Property change notification shared by the page view models.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Stores value and notifies when it differs from field.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, string name)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyPropertyChanged(name);
            return true;
        }
    }
}
