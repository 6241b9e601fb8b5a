using System.Printing;
using System.Windows.Media;

namespace MivoNo.UserControls.WPF.Print.BusinessObjects
{
    /// <summary>
    /// One page to print: its visual, the orientation it is printed in, and the flow document it
    /// came from (empty for other content). The print twin of PreviewContent.
    /// </summary>
    class PrintContent
    {
        string parentFlowDocument = string.Empty;

        internal PrintContent(DrawingVisual printVisual, PageOrientation orientation)
        {
            PrintDrawingVisual = printVisual;
            PrintOrientation = orientation;
        }

        internal DrawingVisual PrintDrawingVisual { get; private set; }

        internal PageOrientation PrintOrientation { get; private set; }

        public string ParentFlowDocument
        {
            get
            {
                return parentFlowDocument;
            }

            set
            {
                parentFlowDocument = value;
            }
        }
    }
}
