/*
 * Defines a manipulable control whose content is loaded from its paired XAML markup when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.Touch
{
    public partial class ManipulableTextBlock : ManipulableControl
    {
        public ManipulableTextBlock()
        {
            InitializeComponent();
        }
    }
}
