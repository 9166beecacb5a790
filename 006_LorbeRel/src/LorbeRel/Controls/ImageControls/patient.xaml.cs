/*
 * Wraps a vector graphic that is recoloured through ColourPath's Fill.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
	/// <summary>
	/// Interaction logic for patient.xaml
	/// </summary>
	public partial class patient : UserControl
	{
		public patient()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This is a plain CLR property, so a binding can't target it.
		/// </summary>
		public Brush GraphicColour
		{
			get { return ColourPath.Fill; }
			set { ColourPath.Fill = value; }
		}
	}
}
