using System.Windows;

namespace Ixtelin.WelmeVia
{ 
	/// <summary>
	/// Implements the BindingProxy data class to be able to access the DataContext of the referenced 
	/// object in the resource tree.
	/// </summary>
	public class BindingProxy : Freezable
	{
		#region Overrides of Freezeable

		/// <summary>
		/// Freezable requires this factory for cloning and freezing; without it the proxy cannot
		/// live in resources.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}

		#endregion

		#region Fields

		/// <summary>
		/// As a Freezable in resources, Data can be bound to a DataContext that elements outside
		/// the visual tree cannot reach directly.
		/// </summary>
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
		#endregion

        #region Properties
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        #endregion
    }
}
