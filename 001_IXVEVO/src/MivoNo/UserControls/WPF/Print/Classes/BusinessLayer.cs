using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using MivoNo.UserControls.WPF.Print.BusinessObjects;
using MivoNo.UserControls.WPF.Print.Enumerations;
using MivoNo.UserControls.WPF.Print.Exception_Handling;

namespace MivoNo.UserControls.WPF.Print.Classes
{
    /// <summary>
    /// The layer between the print screen and the printing classes: loads the printers and their
    /// papers into the NativePrintSupport the screen is bound to, builds and pages the previews,
    /// prints, and relays the printer layer's notices.
    /// </summary>
    internal class BusinessLayer
    {
        internal delegate void ShowMessageBoxMessageEventHandler(string message, object sender, bool isYesNoDialog, bool allowNegation);
        internal delegate void NotifyPrintCompletedEventHandler();
        internal delegate void NotifyOpenPrintEventHandler(string SavedLocation);

        internal event ShowMessageBoxMessageEventHandler ShowMessageBoxForMessage;
        internal event NotifyPrintCompletedEventHandler NotifyPrintCompleted;
        internal event NotifyOpenPrintEventHandler NotifyOpenPrint;

        internal NativePrintSupport nativePrintSupport;

        private readonly DataOperations dataOperations = new DataOperations();
        private readonly PreviewGenerator previewGenerator = new PreviewGenerator();
        private readonly PrinterLayer printerLayer = PrinterLayer.Instance;
        private List<PrintContent> printContents = new List<PrintContent>();
        private PrintContentEnum contentType = PrintContentEnum.Unsupported;
        private List<PageMediaSize> preferredPaperSizes;
        // Builds the previews and print pages of the content set last, for an orientation pair.
        private Func<PageOrientation, PageOrientation, ObservableCollection<PreviewContent>> generatePreviews;
        // Set while this layer loads a printer, whose selections then change without the user.
        private bool loading;

        internal string ApplicationName { get; set; }

        internal string ApplicationId { get; set; }

        internal void InstantiatePrintSupport(Visibility previousButtonVisibility)
        {
            dataOperations.Initialize();
            nativePrintSupport = NativePrintSupport.Instance;
            nativePrintSupport.PreviousButtonVisibility = previousButtonVisibility;
            // Every printer load names its paper against this list.
            nativePrintSupport.NorthAmericaPaperSizes = dataOperations.GetNorthAmericaPaperSizes();
            nativePrintSupport.PropertyChanged += new PropertyChangedEventHandler(NativePrintSupport_PropertyChanged);

            printerLayer.NotifyPrinterStatus += new PrinterLayer.NotifyPrinterReadyStatusEventHandler(PrinterLayer_NotifyPrinterStatus);
            printerLayer.NotifyPrintCompleted += new PrinterLayer.NotifyPrintCompletedEventHandler(PrinterLayer_NotifyPrintCompleted);
            printerLayer.NotifySilentPrintingOnXPS += new PrinterLayer.NotifyOpenPrintEventHandler(PrinterLayer_NotifySilentPrintingOnXPS);
        }

        /// <summary>
        /// Takes the content to print, loads the saved or default printer with the preferred
        /// papers (the stored ones when none are given) and builds the previews.
        /// </summary>
        internal void SetPrintContents<T>(List<T> contents, List<PageMediaSize> paperSizes)
        {
            preferredPaperSizes = paperSizes ?? dataOperations.GetPreferredPaperSizes();
            contentType = GetContentType(typeof(T));
            generatePreviews = (existing, desired) =>
            {
                List<PrintContent> pages;
                ObservableCollection<PreviewContent> previews = previewGenerator.GeneratePrintPreview(contents, existing, desired, out pages);
                printContents = pages;
                return previews;
            };

            PrintingPreferences preferences = null;
            try
            {
                preferences = Conversion.ConvertToPrintingPreferences(dataOperations.ReadApplicationPrintSetting(ApplicationId, ApplicationName));
            }
            catch (Exception exception)
            {
                // Unreadable saved settings are left unused.
                ExceptionLogger.AppendToLog(exception);
            }

            if (LoadPrinter(preferences == null ? null : preferences.Printer))
            {
                PageOrientation orientation = ApplyPreferences(preferences);
                GeneratePreviews(orientation, false);
            }
        }

        internal void UpdatePreviewForCurrentOrientation(PageOrientation orientation)
        {
            if (generatePreviews == null || nativePrintSupport.PreviewImageCollection.Count == 0)
            {
                return;
            }
            // The shown page turns, with every page of the flow document it belongs to.
            PreviewContent current = nativePrintSupport.PreviewImageCollection[nativePrintSupport.CurrentSelectedPreviewImage];
            foreach (PreviewContent page in nativePrintSupport.PreviewImageCollection)
            {
                if (page == current || (current.ParentFlowDocument.Length > 0 && page.ParentFlowDocument == current.ParentFlowDocument))
                {
                    page.IsLandscape = orientation == PageOrientation.Landscape;
                }
            }
            GeneratePreviews(orientation, true);
        }

        internal void MoveToPreviousImagePreview()
        {
            if (nativePrintSupport.CanLoadPrevious)
            {
                nativePrintSupport.CurrentSelectedPreviewImage--;
            }
        }

        internal void MoveToNextImagePreview()
        {
            if (nativePrintSupport.CanLoadNext)
            {
                nativePrintSupport.CurrentSelectedPreviewImage++;
            }
        }

        internal void Print()
        {
            try
            {
                if (nativePrintSupport.SaveApplicationPreferences)
                {
                    dataOperations.WriteApplicationPrintSetting(
                        Conversion.ConvertToPrintingPreferenceData(Conversion.ConvertToPrintingPreference(), ApplicationId, ApplicationName),
                        ApplicationId, ApplicationName);
                }
                // The printer layer empties the list it is handed; the pages stay for a reprint.
                printerLayer.Print(new List<PrintContent>(printContents), contentType);
            }
            catch (Exception exception)
            {
                ExceptionLogger.AppendToLog(exception);
                ShowMessage(ExceptionHandler.GetLocalizedPrintQueueStatusMessage(PrintQueueStatus.Error));
            }
        }

        /// <summary>
        /// Lets go of the printer layer, a singleton that outlives this screen, and clears what
        /// the screen showed.
        /// </summary>
        internal void Reset()
        {
            nativePrintSupport.PropertyChanged -= new PropertyChangedEventHandler(NativePrintSupport_PropertyChanged);
            printerLayer.NotifyPrinterStatus -= new PrinterLayer.NotifyPrinterReadyStatusEventHandler(PrinterLayer_NotifyPrinterStatus);
            printerLayer.NotifyPrintCompleted -= new PrinterLayer.NotifyPrintCompletedEventHandler(PrinterLayer_NotifyPrintCompleted);
            printerLayer.NotifySilentPrintingOnXPS -= new PrinterLayer.NotifyOpenPrintEventHandler(PrinterLayer_NotifySilentPrintingOnXPS);
            // NativePrintSupport.Reset selects the first preview, so it needs one; without
            // previews no printer was loaded and there is nothing to clear.
            if (nativePrintSupport.PreviewImageCollection.Count > 0)
            {
                nativePrintSupport.Reset();
            }
            printContents = new List<PrintContent>();
            generatePreviews = null;
        }

        #region Private
        private bool LoadPrinter(PrintQueue printer)
        {
            loading = true;
            try
            {
                return printerLayer.GetPrinterEnvironment(printer, preferredPaperSizes) != null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.AppendToLog(exception);
                ShowMessage(ExceptionHandler.GetLocalizedPrintQueueStatusMessage(PrintQueueStatus.NotAvailable));
                return false;
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Selects the saved paper, copies and sides; returns the saved orientation.
        /// </summary>
        private PageOrientation ApplyPreferences(PrintingPreferences preferences)
        {
            if (preferences == null)
            {
                return PageOrientation.Portrait;
            }
            loading = true;
            int paper = nativePrintSupport.PageMediaSizeCollection.ToList().FindIndex(size => size.PageMediaSizeName == preferences.PaperMediaSize.PageMediaSizeName);
            if (paper >= 0)
            {
                nativePrintSupport.SelectedPageMediaSize = nativePrintSupport.PageMediaSizeCollection[paper];
                nativePrintSupport.SelectedPageMediaSizeIndex = paper;
            }
            int copies = nativePrintSupport.CopiesCollection.IndexOf(preferences.PrintCopies);
            if (copies >= 0)
            {
                nativePrintSupport.SelectedCopyCountIndex = copies;
            }
            nativePrintSupport.IsPrintingSimplex = preferences.Duplexing == Duplexing.OneSided || !nativePrintSupport.IsPrintingDuplexEnable;
            nativePrintSupport.SaveApplicationPreferences = true;
            loading = false;
            return preferences.PrintOrientation;
        }

        /// <summary>
        /// Rebuilds the previews in the orientation given, or with retain in each page's own,
        /// and stays on the page shown.
        /// </summary>
        private void GeneratePreviews(PageOrientation orientation, bool retain)
        {
            int current = nativePrintSupport.CurrentSelectedPreviewImage;
            // Pages are laid out in the printable area of the paper selected now.
            nativePrintSupport.PageImageableArea = printerLayer.GetPageImageableArea(nativePrintSupport.SelectedPageMediaSize);
            previewGenerator.shallRetainPreferredOrientations = retain;
            previewGenerator.previewContentCollectionForImageOrientation = retain
                ? nativePrintSupport.PreviewImageCollection.ToList()
                : new List<PreviewContent>();
            nativePrintSupport.PreviewImageCollection = generatePreviews(orientation, orientation);
            if (retain && current < nativePrintSupport.PreviewImageCollection.Count)
            {
                nativePrintSupport.CurrentSelectedPreviewImage = current;
            }
        }

        private static PrintContentEnum GetContentType(Type type)
        {
            if (type == typeof(Visual)) return PrintContentEnum.Visual;
            if (type == typeof(UIElement)) return PrintContentEnum.UIElement;
            if (type == typeof(FlowDocument)) return PrintContentEnum.FlowDocument;
            if (type == typeof(ImageSource)) return PrintContentEnum.ImageSource;
            if (type == typeof(Uri)) return PrintContentEnum.Uri;
            return PrintContentEnum.Unsupported;
        }

        private void NativePrintSupport_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (loading || generatePreviews == null)
            {
                return;
            }
            if (e.PropertyName == "SelectedPrinterIndex" && nativePrintSupport.SelectedPrinterIndex >= 0
                && LoadPrinter(nativePrintSupport.NativePrintersCollection[nativePrintSupport.SelectedPrinterIndex]))
            {
                GeneratePreviews(nativePrintSupport.IsOrientationLandscape ? PageOrientation.Landscape : PageOrientation.Portrait, true);
            }
            else if (e.PropertyName == "SelectedPageMediaSizeIndex" && nativePrintSupport.SelectedPageMediaSizeIndex >= 0)
            {
                nativePrintSupport.SelectedPageMediaSize = nativePrintSupport.PageMediaSizeCollection[nativePrintSupport.SelectedPageMediaSizeIndex];
                GeneratePreviews(nativePrintSupport.IsOrientationLandscape ? PageOrientation.Landscape : PageOrientation.Portrait, true);
            }
        }

        private void ShowMessage(string message)
        {
            if (message.Length > 0 && ShowMessageBoxForMessage != null)
            {
                ShowMessageBoxForMessage(message, this, false, false);
            }
        }

        private void PrinterLayer_NotifyPrinterStatus(PrintQueueStatus printQueueStatus)
        {
            ShowMessage(ExceptionHandler.GetLocalizedPrintQueueStatusMessage(printQueueStatus));
        }

        private void PrinterLayer_NotifyPrintCompleted()
        {
            if (NotifyPrintCompleted != null)
            {
                NotifyPrintCompleted();
            }
        }

        private void PrinterLayer_NotifySilentPrintingOnXPS(string SavedLocation)
        {
            if (NotifyOpenPrint != null)
            {
                NotifyOpenPrint(SavedLocation);
            }
        }
        #endregion
    }
}
