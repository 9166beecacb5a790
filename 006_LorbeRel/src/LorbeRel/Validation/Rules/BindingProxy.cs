using System.Windows;


namespace TordeNia.Widget.ValidationRules
{
	/// <summary>
	/// Deriving from Freezable lets a resource instance take part in bindings.
	/// </summary>
	public class BindingProxy : Freezable
	{
		#region Data

		/// <summary>
		/// Identifies the Data dependency property.
		/// </summary>
		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

		#endregion // Data

		#region Overrides

		/// <summary>
		/// Provides derived classes an opportunity to return a new
		/// instance of Freezable-derived class.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			// Must return this type so that Freezable copies are also BindingProxy instances.
			return new BindingProxy();
		}

		#endregion // Overrides

		#region Public Properties

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}
		#endregion
	}
}
