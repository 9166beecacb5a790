/*
 * Wraps a vector graphic and exposes the Fill brush of its ColourPath element as GraphicColour.
 */
using System.Windows.Controls;
using System.Windows.Media;
namespace TordeNia.Widget.ImageControls
{
	public partial class maintenance : UserControl
	{
		public maintenance()
		{
			InitializeComponent();
		}

		public Brush GraphicColour
		{
			get { return ColourPath.Fill; }
			set { ColourPath.Fill = value; }
		}
	}
}
