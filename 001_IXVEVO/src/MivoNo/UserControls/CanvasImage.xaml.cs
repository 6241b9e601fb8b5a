using System.Printing;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using MivoNo.UserControls.WPF.Print.Classes;

namespace MivoNo.UserControls
{
	/// <summary>
	/// Interaction logic for CanvasImage.xaml
	/// </summary>
	public partial class CanvasImage : UserControl
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CanvasImage"/> class.
		/// </summary>
		public CanvasImage()
		{
			// The XAML stacks three ink canvases; the one declared last, "canvas", is drawn on
			// top.
			InitializeComponent();
		}

		#endregion Constructor
	}
}
