using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using MivoNo.UserControls.WPF.Print.BusinessObjects;

namespace MivoNo.UserControls.WPF.Print.Classes
{
    /// <summary>
    /// Lays content out on the selected paper: each GetDrawingVisual returns the preview page (a
    /// white page with the content on it) and hands out the print page (the content alone), both
    /// in the page's coordinates for the desired orientation. The content is centred in the
    /// printable area, scaled to fill it when fitToPage is set, otherwise only shrunk to fit.
    /// </summary>
    internal class PrintingSupport
    {
        // Letter, in 1/96 inch, while no printer has given a paper size.
        private static readonly Size DefaultPaper = new Size(816, 1056);
        private static readonly PrintingSupport instance = new PrintingSupport();

        internal PrintingSupport()
        {
        }

        internal static PrintingSupport Instance
        {
            get { return instance; }
        }

        internal DrawingVisual GetDrawingVisual(Uri uri, PageOrientation existingOrientation, PageOrientation desiredOrientation,
            bool fitToPage, out bool isLandscape, out DrawingVisual printVisual)
        {
            return GetDrawingVisual(Conversion.ConvertToBitmapImage(uri), existingOrientation, desiredOrientation, fitToPage, out isLandscape, out printVisual);
        }

        internal DrawingVisual GetDrawingVisual(ImageSource imageSource, PageOrientation existingOrientation, PageOrientation desiredOrientation,
            bool fitToPage, out bool isLandscape, out DrawingVisual printVisual)
        {
            return Draw(new Size(imageSource.Width, imageSource.Height), (dc, area) => dc.DrawImage(imageSource, area),
                desiredOrientation, fitToPage, out isLandscape, out printVisual);
        }

        internal DrawingVisual GetDrawingVisual(Visual visual, PageOrientation existingOrientation, PageOrientation desiredOrientation,
            bool fitToPage, out bool isLandscape, out DrawingVisual printVisual)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);
            UIElement element = visual as UIElement;
            if (element != null && element.RenderSize.Width > 0 && element.RenderSize.Height > 0)
            {
                bounds = new Rect(element.RenderSize);
            }
            VisualBrush brush = new VisualBrush(visual) { Stretch = Stretch.Fill, ViewboxUnits = BrushMappingMode.Absolute, Viewbox = bounds };
            return Draw(bounds.Size, (dc, area) => dc.DrawRectangle(brush, null, area), desiredOrientation, fitToPage, out isLandscape, out printVisual);
        }

        /// <summary>
        /// A flow document gives one page pair per page it flows onto in the printable area.
        /// </summary>
        internal List<DrawingVisual> GetDrawingVisual(FlowDocument flowDocument, PageOrientation existingOrientation, PageOrientation desiredOrientation,
            bool fitToPage, out bool isLandscape, out List<DrawingVisual> printVisuals)
        {
            isLandscape = desiredOrientation == PageOrientation.Landscape;
            Rect printable = GetPrintableArea(isLandscape);
            Size documentSize = new Size(double.IsNaN(flowDocument.PageWidth) ? printable.Width : flowDocument.PageWidth,
                double.IsNaN(flowDocument.PageHeight) ? printable.Height : flowDocument.PageHeight);
            DocumentPaginator paginator = new PrintAppDocumentPaginator(((IDocumentPaginatorSource)flowDocument).DocumentPaginator, documentSize, printable.Size);
            paginator.ComputePageCount();

            List<DrawingVisual> previews = new List<DrawingVisual>();
            printVisuals = new List<DrawingVisual>();
            for (int i = 0; i < paginator.PageCount; i++)
            {
                DocumentPage page = paginator.GetPage(i);
                VisualBrush brush = new VisualBrush(page.Visual) { Stretch = Stretch.Fill, ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(page.Size) };
                DrawingVisual printVisual;
                bool landscape;
                previews.Add(Draw(page.Size, (dc, area) => dc.DrawRectangle(brush, null, area), desiredOrientation, fitToPage, out landscape, out printVisual));
                printVisuals.Add(printVisual);
            }
            return previews;
        }

        private static DrawingVisual Draw(Size contentSize, Action<DrawingContext, Rect> drawContent, PageOrientation desiredOrientation,
            bool fitToPage, out bool isLandscape, out DrawingVisual printVisual)
        {
            isLandscape = desiredOrientation == PageOrientation.Landscape;
            Rect printable = GetPrintableArea(isLandscape);
            Rect area = Fit(contentSize, printable, fitToPage);

            DrawingVisual preview = new DrawingVisual();
            using (DrawingContext dc = preview.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(GetPaperSize(isLandscape)));
                drawContent(dc, area);
            }
            printVisual = new DrawingVisual();
            using (DrawingContext dc = printVisual.RenderOpen())
            {
                drawContent(dc, area);
            }
            return preview;
        }

        /// <summary>
        /// The largest rectangle of the content's proportions that fits the area, centred in it.
        /// </summary>
        internal static Rect Fit(Size content, Rect area, bool fitToPage)
        {
            if (!(content.Width > 0) || !(content.Height > 0))
            {
                return area;
            }
            double scale = Math.Min(area.Width / content.Width, area.Height / content.Height);
            if (!fitToPage)
            {
                scale = Math.Min(1, scale);
            }
            Size size = new Size(content.Width * scale, content.Height * scale);
            return new Rect(area.X + (area.Width - size.Width) / 2, area.Y + (area.Height - size.Height) / 2, size.Width, size.Height);
        }

        private static Size GetPaperSize(bool isLandscape)
        {
            PageMediaSize paper = NativePrintSupport.Instance.SelectedPageMediaSize;
            Size size = paper != null && paper.Width.HasValue && paper.Height.HasValue ? new Size(paper.Width.Value, paper.Height.Value) : DefaultPaper;
            return isLandscape ? new Size(size.Height, size.Width) : size;
        }

        /// <summary>
        /// The printer's imageable area on the paper (given for portrait; turned for landscape),
        /// or the whole paper while the printer gave none.
        /// </summary>
        private static Rect GetPrintableArea(bool isLandscape)
        {
            PageImageableArea imageable = NativePrintSupport.Instance.PageImageableArea;
            if (imageable == null || imageable.ExtentWidth <= 0 || imageable.ExtentHeight <= 0)
            {
                return new Rect(GetPaperSize(isLandscape));
            }
            return isLandscape
                ? new Rect(imageable.OriginHeight, imageable.OriginWidth, imageable.ExtentHeight, imageable.ExtentWidth)
                : new Rect(imageable.OriginWidth, imageable.OriginHeight, imageable.ExtentWidth, imageable.ExtentHeight);
        }
    }
}
