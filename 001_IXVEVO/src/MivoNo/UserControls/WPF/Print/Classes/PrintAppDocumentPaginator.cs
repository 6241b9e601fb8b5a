/*
 * Wraps an existing document paginator so each printed page fits the printable paper. The
 * constructor sets the wrapped paginator's page size to the paper size. GetPage shrinks each page
 * visual, axis by axis, when the flow document is larger than that size. The other members pass
 * straight through to the wrapped paginator.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace MivoNo.UserControls.WPF.Print.Classes
{
    internal class PrintAppDocumentPaginator : DocumentPaginator
    {
        private System.Windows.Size flowDocSize;
        private DocumentPaginator docPaginator;

        /// <summary>
        /// flowDocumentSize is only compared with the page size in GetPage. Setting PageSize here
        /// gives the wrapped paginator the paper size as its page size.
        /// </summary>
        internal PrintAppDocumentPaginator(DocumentPaginator documentPaginator, System.Windows.Size flowDocumentSize, System.Windows.Size printablePaperSize)
        {
            docPaginator = documentPaginator;
            flowDocSize = flowDocumentSize;
            docPaginator.PageSize = printablePaperSize;
        }

        /// <summary>
        /// Returns a rectangle with the same bounds, and returns an empty rectangle as it is.
        /// </summary>
        private Rect Move(Rect rect)
        {
            if (rect.IsEmpty)
            {
                return rect;
            }
            return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = docPaginator.GetPage(pageNumber);

            ContainerVisual root = new ContainerVisual();

            // The page visual gets its own container so the scale transform applies only to it,
            // inside the root that becomes the new page.
            ContainerVisual childGroup = new ContainerVisual();
            childGroup.Children.Add(page.Visual);

            double scaleX = 1, scaleY = 1;

            // Each axis is shrunk only when the document is larger than the page on that axis. For
            // example, a width of 1000 on an 800-wide page gives scaleX = 0.8; otherwise the
            // factor stays 1.
            if (flowDocSize.Width > docPaginator.PageSize.Width)
            {
                scaleX = docPaginator.PageSize.Width / flowDocSize.Width;
            }

            if (flowDocSize.Height > docPaginator.PageSize.Height)
            {
                scaleY = docPaginator.PageSize.Height / flowDocSize.Height;
            }

            // The axes are scaled independently, so a document too large on only one axis is
            // squeezed on that axis and its proportions change.
            ScaleTransform transform = new ScaleTransform(scaleX, scaleY);

            childGroup.Transform = transform;

            root.Children.Add(childGroup);

            // The new page takes the paper size and keeps the bounds of the original bleed and
            // content boxes.
            return new DocumentPage(root, docPaginator.PageSize, Move(page.BleedBox), Move(page.ContentBox));
        }

        public override bool IsPageCountValid
        {
            get { return docPaginator.IsPageCountValid; }
        }

        public override int PageCount
        {
            get { return docPaginator.PageCount; }
        }

        public override System.Windows.Size PageSize
        {
            get
            { return docPaginator.PageSize; }
            set
            { docPaginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return docPaginator.Source; }
        }
    }
}
