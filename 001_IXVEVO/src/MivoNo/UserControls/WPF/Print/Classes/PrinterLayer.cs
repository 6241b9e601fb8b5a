/*
 * Lists the printers on the local print server, reads the chosen queue's capabilities into the
 * shared NativePrintSupport object, and sends WPF visuals either to a physical print queue or to
 * an XPS file. A queue counts as virtual when it is an XPS device or its name or description
 * contains PDF or XPS. GetPrinterEnvironment must run first, because it sets defaultPrintQueue and
 * userPrintTicket, and GetPageImageableArea and Print read both. Print merges the ticket, builds a
 * writer and visuals collator on the queue, checks queue status and then routes the content.
 * Problems are reported through NotifyPrinterStatus, finished jobs through NotifyPrintCompleted,
 * and saved file paths through NotifySilentPrintingOnXPS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using MivoNo.UserControls.WPF.Print.BusinessObjects;
using MivoNo.UserControls.WPF.Print.Enumerations;

namespace MivoNo.UserControls.WPF.Print.Classes
{
    /// <summary>
    /// PrinterLayer class to retrieve print capabilities.
    /// </summary>    
    class PrinterLayer
    {
        #region Global variable declarations
        /// <summary>
        /// PrintQueue object for the default printer
        /// </summary>
        private PrintQueue defaultPrintQueue;
        
        /// <summary>
        /// An object for the local print server
        /// </summary>
        private LocalPrintServer localPrinter;
        
        /// <summary>
        /// PrintTicket object to get the print settings
        /// </summary>
        private PrintTicket userPrintTicket;

        /// <summary>
        /// XpsDocumentWriter to write the visual object to printer
        /// </summary>
        private XpsDocumentWriter xpsDocWriter;

        /// <summary>
        /// VisualsToXpsDocument to collate the content that needs to be printed
        /// </summary>
        private VisualsToXpsDocument visXpsDocWriter;
            
        private PrintingSupport printSupport;
        
        /// <summary>
        /// Printer status
        /// </summary>
        private PrintQueueStatus defaultPrintQueueStatus;
        #endregion

        #region Events
        /// <summary>
        /// Notify the client whether the printer status .
        /// </summary>        
        public event NotifyPrinterReadyStatusEventHandler NotifyPrinterStatus;

        /// <summary>
        /// Notify the client that printing has completed.
        /// </summary>        
        public event NotifyPrintCompletedEventHandler NotifyPrintCompleted;

        /// <summary>
        /// Notify the client of the location of the saved XPS file.
        /// </summary>        
        public event NotifyOpenPrintEventHandler NotifySilentPrintingOnXPS;
        
        /// <summary>
        /// This variable serves as the instance of the PrinterLayer class
        /// </summary>
        private static PrinterLayer printerLayer = new PrinterLayer();
        #endregion

        #region Constructors
        /// <summary>
        /// Private, so the static field's instance, built when the type initialises, is the only
        /// one, and every caller shares its local print server, queue, ticket and event
        /// subscribers.
        /// </summary>
        private PrinterLayer()
        {
            // get a local print server
            if (this.localPrinter == null)
            {
                this.localPrinter = new LocalPrintServer();
            }
            this.printSupport = new PrintingSupport();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the instance of the class
        /// </summary>
        internal static PrinterLayer Instance
        {
            get
            {
                // Returns the object built at type initialisation, so state set by one caller,
                // such as the selected queue or ticket, is seen by all callers.
                return printerLayer;
            }
        }

        /// <summary>
        /// Name of the application process to minimize
        /// </summary>
        private string processName = "SmartCenter";
        #endregion
        
        #region Private Methods
        /// <summary>
        /// Method to send the print job to the printer.
        /// </summary>
        /// <param name="printContentCollection">Content to be printed</param>
        /// <param name="isVirtualPrinter">identifies the printer type</param>
        private void Print(List<PrintContent> printContentCollection, bool isVirtualPrinter)
        {
            // Refreshes the queue and, when it cannot print, leaves the reason in
            // defaultPrintQueueStatus for Notify to report.
            if (this.IsPrinterReadyToPrint())
            {
                // When the queue is ready but no user ticket was obtained, nothing is printed and
                // no event is raised.
                if (this.userPrintTicket != null)
                {
                    if (isVirtualPrinter)
                    {
                        // A virtual printer's output is saved under the user's Personal
                        // (Documents) folder instead of being sent to the queue.
                        PrintToVirtualDevice(Environment.GetFolderPath(Environment.SpecialFolder.Personal), printContentCollection);
                    }
                    else
                    {
                        PrintToPhysicalDevice(printContentCollection);
                    }
                    return;
                }
            }
            else
            {
                this.Notify(this.defaultPrintQueueStatus);
            }
        }

        /// <summary>
        /// Method to send the print job to the physical printer.
        /// </summary>
        /// <param name="printContentCollection">Objects containing the content to be printed</param>
        private void PrintToPhysicalDevice(List<PrintContent> printContentCollection)
        {
            // The loop changes only this copy's orientation, but each merge result replaces
            // userPrintTicket, so the last page's orientation stays in the shared ticket for later
            // jobs.
            PrintTicket printTicket = this.userPrintTicket.Clone();
            ValidationResult validationResult;

            foreach (BusinessObjects.PrintContent printContent in printContentCollection)
            {
                printTicket.PageOrientation = printContent.PrintOrientation;
                // The copy with the page's orientation is merged as a delta over the current
                // ticket, and the queue returns a ticket limited to what the device supports. For
                // example, with a landscape page followed by a portrait page, the first visual is
                // written landscape and the second portrait.
                validationResult = this.defaultPrintQueue.MergeAndValidatePrintTicket(this.userPrintTicket, printTicket);
                this.userPrintTicket = validationResult.ValidatedPrintTicket;
                // Commit writes any pending property changes of the queue back to the print server
                // before the visual is queued.
                this.defaultPrintQueue.Commit();
                // WriteAsync returns before writing ends, and completion arrives through
                // xpsDocWriter_WritingCompleted, which raises NotifyPrintCompleted.
                this.visXpsDocWriter.WriteAsync(printContent.PrintDrawingVisual, this.userPrintTicket);                
            }
            // Empties the caller's own list once all visuals are queued, so the same list cannot
            // be printed a second time.
            printContentCollection.Clear();
            // Closes the batch the collator opened. The job is not finished until this is called.
            this.visXpsDocWriter.EndBatchWrite();            
        }

        /// <summary>
        /// Method to save the print job as an XPS file for a virtual printer.
        /// </summary>        
        /// <param name="folderPath">Folder in which the XPS files are saved</param>
        /// <param name="printContentCollection">Objects containing the content to be printed</param>
        private void PrintToVirtualDevice(string folderPath, List<PrintContent> printContentCollection)
        {
            // The folder path is joined with a backslash, so a trailing separator on folderPath
            // gives a doubled one.
            string xpsFileSaveDirectory = folderPath + @"\" + @"TouchSmartXPSFiles";

            // CreateDirectory also builds any missing parent folders.
            if (!System.IO.Directory.Exists(xpsFileSaveDirectory))
            {
                System.IO.Directory.CreateDirectory(xpsFileSaveDirectory);
            }

            // The name is local time to the second in fourteen digits, so two saves within the
            // same second get the same file name.
            string xpsFileName = xpsFileSaveDirectory + @"\" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xps";
            // FileMode.Create truncates an existing file of that name rather than failing.
            Package package = Package.Open(xpsFileName, System.IO.FileMode.Create);
            XpsDocument doc = new XpsDocument(package);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
            // The as cast gives null when the collator is another type, and then nothing is
            // written, but the document and package are still closed below.
            VisualsToXpsDocument collator = writer.CreateVisualsCollator() as VisualsToXpsDocument;
            // An empty collection still leaves a new, empty file behind, but neither event is
            // raised for it.
            if (printContentCollection.Count > 0 && collator != null)
            {
                foreach (BusinessObjects.PrintContent printContent in printContentCollection)
                {                    
                    // Every visual is written synchronously with the same userPrintTicket. Unlike
                    // the physical path, the page orientation is not applied per page here.
                    collator.Write(printContent.PrintDrawingVisual, this.userPrintTicket);
                }
                collator.EndBatchWrite();
                // Subscribers get the saved file's full path before the completion event fires.
                if (this.NotifySilentPrintingOnXPS != null)
                {
                    this.NotifySilentPrintingOnXPS(xpsFileName);
                }

                if (this.NotifyPrintCompleted != null)
                {
                    this.NotifyPrintCompleted();
                }
            }
            // The XPS document wraps the package, so it is closed first and the package
            // afterwards.
            doc.Close();
            package.Close();
        }

        /// <summary>
        /// Get the printer environment
        /// </summary>
        internal NativePrintSupport GetPrinterEnvironment(PrintQueue selectedPrinter, List<PageMediaSize> preferredPapersizes)
        {
            // Fax queues are gathered only so that they can be left out of the printer list below.
            EnumeratedPrintQueueTypes[] faxTypes = { EnumeratedPrintQueueTypes.Fax };
            PrintQueueCollection printQueues = this.localPrinter.GetPrintQueues(faxTypes);

            BusinessObjects.NativePrintSupport nativePrintSupport = BusinessObjects.NativePrintSupport.Instance;
            // Covers printers installed locally and printer connections the user has added.
            PrintQueueCollection localAndConnectionPrintQueues = this.localPrinter.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            IEnumerator<PrintQueue> enumerator = localAndConnectionPrintQueues.GetEnumerator();
            // The printer list on the NativePrintSupport.Instance object is replaced on each call,
            // so entries from an earlier call do not remain.
            nativePrintSupport.NativePrintersCollection = new System.Collections.ObjectModel.ObservableCollection<PrintQueue>();

            bool removeMatch = false;
            bool setDefaultPrinter = false;
            int localPrinterCount = 0;
            while (enumerator.MoveNext())
            {
                removeMatch = false;
                // Virtual printers are never listed. If one of them is the server's default, a
                // flag is set so that the next printer added to the list becomes the default
                // instead.
                if (enumerator.Current.IsXpsDevice 
                    || enumerator.Current.FullName.ToUpperInvariant().Contains("PDF") 
                    || enumerator.Current.Description.ToUpperInvariant().Contains("PDF")
                    || enumerator.Current.FullName.ToUpperInvariant().Contains("XPS") 
                    || enumerator.Current.Description.ToUpperInvariant().Contains("XPS"))
                {
                    if (enumerator.Current.FullName.ToUpperInvariant().Equals(this.localPrinter.DefaultPrintQueue.FullName.ToUpperInvariant()))
                    {
                        // Example: with queues enumerated as PDF writer (the default), a fax, then
                        // a laser printer, the fax is skipped without clearing the flag, and the
                        // laser printer becomes the server's default queue.
                        setDefaultPrinter = true;
                    }
                    continue;
                }
                // Fax queues are matched by full name, case-insensitively.
                foreach (PrintQueue selectedPrintQueue in printQueues)
                {
                    if (enumerator.Current.FullName.ToUpperInvariant().Equals(selectedPrintQueue.FullName.ToUpperInvariant()))
                    {
                        removeMatch = true;
                        break;
                    }
                }
                if (!removeMatch)
                {
                    nativePrintSupport.NativePrintersCollection.Add(enumerator.Current);
                    // The flag is cleared after the first replacement, so only one printer takes
                    // over as default.
                    if (setDefaultPrinter)
                    {
                        setDefaultPrinter = false;
                        this.localPrinter.DefaultPrintQueue = enumerator.Current;
                    }
                    localPrinterCount++;
                }
            }

            // Disposing the enumerated collections does not remove the queues already added to the
            // list.
            printQueues.Dispose();
            localAndConnectionPrintQueues.Dispose();
            // With no usable printer, subscribers get NotAvailable and the caller receives null
            // instead of capabilities.
            if (localPrinterCount > 0)
            {
                // Without an explicit choice, the default queue is used, which may be the
                // replacement set above. Otherwise the queue is fetched again from the server by
                // the selected printer's full name.
                if (selectedPrinter == null)
                {
                    this.defaultPrintQueue = this.localPrinter.DefaultPrintQueue;
                }
                else
                {
                    this.defaultPrintQueue = this.localPrinter.GetPrintQueue(selectedPrinter.FullName);
                }
                // Refreshes the queue so that the user ticket and the status read next are
                // current.
                this.defaultPrintQueue.Refresh();
                this.userPrintTicket = this.defaultPrintQueue.UserPrintTicket;
                // Validate only raises a NotAvailable notice. It does not stop the capability read
                // that follows.
                this.Validate();
                return this.GetPrinterCapabilities(preferredPapersizes);
            }
            else
            {
                this.Notify(PrintQueueStatus.NotAvailable);
                return null;
            }
        }

        /// <summary>
        /// Method to check if there are any printers available with the User System
        /// If there are no printer available display a message
        /// </summary>        
        /// <returns>BusinessObjects.PrinterCapabilities</returns>
        private BusinessObjects.NativePrintSupport GetPrinterCapabilities(List<PageMediaSize> preferredPapersizes)
        {
            // Refreshes again so that the status text and the default ticket read below are
            // current.
            this.defaultPrintQueue.Refresh();
            PrintCapabilities printCapabilities = this.defaultPrintQueue.GetPrintCapabilities();

            BusinessObjects.NativePrintSupport nativePrintSupport = BusinessObjects.NativePrintSupport.Instance;
            // The list can only be empty here if this method is reached by a path other than
            // GetPrinterEnvironment, which calls it only when printers were added.
            if (nativePrintSupport.NativePrintersCollection.Count == 0)
            {
                this.Notify(PrintQueueStatus.NotAvailable);
            }

            nativePrintSupport.SelectedPrinter = this.defaultPrintQueue;
            // Passing true makes an unlisted queue select index 0 rather than -1.
            nativePrintSupport.SelectedPrinterIndex = this.GetPreferredPrinterIndex(nativePrintSupport.NativePrintersCollection, this.defaultPrintQueue, true);

            nativePrintSupport.SelectedPrinterStatus = SetSelectedPrinterStatus();

            nativePrintSupport.PageImageableArea = printCapabilities.PageImageableArea;
            // Input trays, print quality and media type are listed from every value of their
            // enumerations, minus Unknown. Duplexing, orientation and paper sizes come from what
            // the printer reports.
            nativePrintSupport.InputTrayCollection = Conversion.ConvertEnumToCollectionOfTee<InputBin>();

            if (nativePrintSupport.InputTrayCollection.Contains(InputBin.Unknown))
            {
                nativePrintSupport.InputTrayCollection.Remove(InputBin.Unknown);
            }
            // A default ticket without an input bin is shown as AutoSelect.
            InputBin selectedInputBin = this.defaultPrintQueue.DefaultPrintTicket.InputBin == null ? InputBin.AutoSelect : (InputBin)this.defaultPrintQueue.DefaultPrintTicket.InputBin;
            // IndexOf works on the list with Unknown already removed, so the index matches what
            // the user sees.
            nativePrintSupport.SelectedInputBinIndex = (selectedInputBin != InputBin.Unknown) ? nativePrintSupport.InputTrayCollection.IndexOf(selectedInputBin) : 0;
            
            nativePrintSupport.DuplexingCollection = Conversion.ConvertToObservableCollectionOfStrings<Duplexing>(printCapabilities.DuplexingCapability);

            nativePrintSupport.PrintQualityCollection = Conversion.ConvertEnumToCollectionOfTee<OutputQuality>();
            if (nativePrintSupport.PrintQualityCollection.Contains(OutputQuality.Unknown))
            {
                nativePrintSupport.PrintQualityCollection.Remove(OutputQuality.Unknown);
            }
            // A ticket without an output quality is shown as Normal.
            OutputQuality selectedPrintQuality = this.defaultPrintQueue.DefaultPrintTicket.OutputQuality == null ? OutputQuality.Normal : (OutputQuality)this.defaultPrintQueue.DefaultPrintTicket.OutputQuality;
            nativePrintSupport.SelectedPrintQualityIndex = (selectedPrintQuality != OutputQuality.Unknown) ? nativePrintSupport.PrintQualityCollection.IndexOf(selectedPrintQuality) : 0;

            nativePrintSupport.OrientationCollection = Conversion.ConvertToObservableCollectionOfStrings<PageOrientation>(printCapabilities.PageOrientationCapability);
            
            nativePrintSupport.PageMediaTypeCollection = Conversion.ConvertEnumToCollectionOfTee<PageMediaType>();
            if (nativePrintSupport.PageMediaTypeCollection.Contains(PageMediaType.Unknown))
            {
                nativePrintSupport.PageMediaTypeCollection.Remove(PageMediaType.Unknown);
            }
            // A ticket without a media type is shown as Plain.
            PageMediaType selectedPageMediaType = this.defaultPrintQueue.DefaultPrintTicket.PageMediaType == null ? PageMediaType.Plain : (PageMediaType)this.defaultPrintQueue.DefaultPrintTicket.PageMediaType;
            nativePrintSupport.SelectedPageMediaTypeIndex = (selectedPageMediaType != PageMediaType.Unknown) ? nativePrintSupport.PageMediaTypeCollection.IndexOf(selectedPageMediaType) : 0;

            // A ticket without a copy count is shown as 1 copy. The maximum comes from the
            // printer's capabilities.
            nativePrintSupport.CopiesToBePrinted = this.defaultPrintQueue.DefaultPrintTicket.CopyCount == null ? 1 : (int)this.defaultPrintQueue.DefaultPrintTicket.CopyCount;
            nativePrintSupport.MaxCopiesSupported = printCapabilities.MaxCopyCount;            

            //Adding the preferred paper sizes to the top of the list
            ObservableCollection<PageMediaSize> printerPaperSizes = Conversion.ConvertToObservableCollectionOfStrings<PageMediaSize>(printCapabilities.PageMediaSizeCapability);
            // The original list is enumerated while the copy is reordered, because moving items in
            // a collection being enumerated would throw.
            ObservableCollection<PageMediaSize> localPrinterPaperSizes = new ObservableCollection<PageMediaSize>(printerPaperSizes);
            foreach (PageMediaSize printerPageMediaSize in printerPaperSizes)
            {
                // The position comes from the printer's original order, not from the reordered
                // copy.
                int indexOfPrinter = printerPaperSizes.IndexOf(printerPageMediaSize);
                foreach (PageMediaSize preferredPapersize in preferredPapersizes)
                {
                    // Sizes are matched on the name value alone, without regard to letter case; a
                    // size without a name matches none. The physical dimensions are not compared.
                    if (preferredPapersize.PageMediaSizeName.ToString().ToUpperInvariant() == printerPageMediaSize.PageMediaSizeName.ToString().ToUpperInvariant())
                    {
                        // Example: printer sizes [A4, Letter, Legal] with preferred [Letter] give
                        // index 1, and the copy becomes [Letter, A4, Legal].
                        localPrinterPaperSizes.Move(indexOfPrinter, 0);
                        break;
                    }
                }
            }

            nativePrintSupport.PageMediaSizeCollection = new ObservableCollection<PageMediaSize>(localPrinterPaperSizes);

            nativePrintSupport.SelectedPageMediaSize = this.defaultPrintQueue.DefaultPrintTicket.PageMediaSize;
            // The display name is resolved against the NorthAmericaPaperSizes list.
            nativePrintSupport.SelectedPageMediaSizeName = Conversion.ConvertToPageMediaSizeString(nativePrintSupport.SelectedPageMediaSize, new List<PageMediaSize>(nativePrintSupport.NorthAmericaPaperSizes));
            // Gives -1 when the default ticket's paper size name is not in the reordered list.
            nativePrintSupport.SelectedPageMediaSizeIndex = this.GetPreferredPaperSizeIndex(nativePrintSupport.PageMediaSizeCollection, nativePrintSupport.SelectedPageMediaSize);

            return nativePrintSupport;
        }

        private string SetSelectedPrinterStatus()
        {
            string printerStatus = string.Empty;
            // Example: a Paused queue gives " (Paused)" to append to the printer name, while None
            // and NotAvailable give an empty suffix.
            if (this.defaultPrintQueue.QueueStatus != PrintQueueStatus.None && this.defaultPrintQueue.QueueStatus != PrintQueueStatus.NotAvailable)
            {
                printerStatus = " (" + this.defaultPrintQueue.QueueStatus.ToString() + ")";
            }
            return printerStatus;
        }

        private int GetPreferredPaperSizeIndex(ObservableCollection<System.Printing.PageMediaSize> observableCollection, PageMediaSize pageMediaSize)
        {
            // Returns the position of the first size whose name matches case-insensitively, or -1
            // when none matches.
            int i = -1;
            foreach (PageMediaSize localPageMediaSize in observableCollection)
            {
                if (localPageMediaSize.PageMediaSizeName.ToString().ToUpperInvariant() == pageMediaSize.PageMediaSizeName.ToString().ToUpperInvariant())
                {
                    i = observableCollection.IndexOf(localPageMediaSize);
                    break;
                }
            }
            return i;
        }

        private int GetPreferredPrinterIndex(ObservableCollection<PrintQueue> printQueueCollection, PrintQueue preferredPrinter, bool getDefaultOtherwise)
        {
            // Example: for [P1, P2, P3], a preferred P3 gives 2. An unlisted printer gives 0 when
            // getDefaultOtherwise is true and -1 when it is false. Names are compared
            // case-insensitively.
            int i = 0;
            bool isMatch = false;
            foreach (PrintQueue printQueue in printQueueCollection)
            {
                if (preferredPrinter.FullName.ToUpperInvariant().Equals(printQueue.FullName.ToUpperInvariant()))
                {
                    isMatch = true;
                    break;
                }
                i++;
            }
            if (!isMatch)
            {
                if (getDefaultOtherwise)
                {
                    i = 0;
                }
                else
                {
                    i = -1;
                }
            }
            return i;
        }

        private void MinimizeApplication()
        {
            // Looks up running processes by the name stored in processName.
            Process[] processes = Process.GetProcessesByName(this.processName);
            if (processes.Length > 0)
            {
                // Only the first matching process is used. Its executable is started again with
                // the argument "minimize".
                string processFile = processes[0].MainModule.FileName;
                Process.Start(processFile, "minimize");
            }
            // This application's own main window is minimized whether or not that process was
            // found, which requires a current Application that has a MainWindow.
            System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Reports whether the local print server can resolve the name. A lookup that throws
        /// PrintSystemException counts as not found.
        /// </summary>
        internal bool IsNativePrinter(string printQueueName)
        {
            try
            {
                if (this.localPrinter.GetPrintQueue(printQueueName) != null)
                {
                    return true;
                }
            }
            catch (PrintSystemException)
            {
                // The local print server has no queue of that name.
            }
            return false;
        }

        internal PrintQueue GetPrinterByName(string printerName)
        {
            PrintQueue printQueue = null;
            try
            {
                // A lookup failure is swallowed, so unknown names fall through to the fallback
                // below.
                printQueue = this.localPrinter.GetPrintQueue(printerName);
            }
            catch (PrintSystemException)
            {
            }
            if (printQueue == null)
            {
                // Falls back to the current queue, which is still null if GetPrinterEnvironment
                // has not run.
                printQueue = this.defaultPrintQueue;
            }
            return printQueue;
        }

        internal PageMediaSize GetPageMediaSize(PrintQueue printQueue, string pageMediaSizeName)
        {
            // Used when the capabilities are null or no size name matches: an ISO A4 size.
            PageMediaSize pageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
            PrintCapabilities printCapabilities = printQueue.GetPrintCapabilities();
            if (printCapabilities != null)
            {
                IEnumerator enumerator = printCapabilities.PageMediaSizeCapability.GetEnumerator();
                while(enumerator.MoveNext())
                {
                    // Takes the first size whose name matches the given string,
                    // case-insensitively.
                    if ((enumerator.Current as PageMediaSize).PageMediaSizeName.ToString().ToUpperInvariant() == pageMediaSizeName.ToUpperInvariant())
                    {
                        pageMediaSize = enumerator.Current as PageMediaSize;
                        break;
                    }
                }
            }
            return pageMediaSize;
        }

        /// <summary>
        /// The printer's imageable area on the paper given, in portrait.
        /// </summary>
        internal PageImageableArea GetPageImageableArea(PageMediaSize pageMediaSize)
        {
            // A clone is used so that the shared user ticket is not changed. Forcing portrait
            // means the area is always reported for portrait, whatever orientation the job uses.
            PrintTicket printTicket = this.userPrintTicket.Clone();
            printTicket.PageMediaSize = pageMediaSize;
            printTicket.PageOrientation = PageOrientation.Portrait;
            return this.defaultPrintQueue.GetPrintCapabilities(printTicket).PageImageableArea;
        }

        private bool IsPrinterReadyToPrint()
        {
            bool canPrint = true;
            // Refreshes so that the status is current before deciding.
            this.defaultPrintQueue.Refresh();
            // QueueStatus is a flags value, so only single states match a case. For example,
            // Paused combined with Error, or even Printing combined with Processing, falls to
            // default and blocks printing with the combined value.
            switch (this.defaultPrintQueue.QueueStatus)
            {
                case PrintQueueStatus.Busy:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.Busy;
                    break;
                case PrintQueueStatus.DoorOpen:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.DoorOpen;
                    break;
                case PrintQueueStatus.Error:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.Error;
                    break;
                case PrintQueueStatus.IOActive:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.IOActive;
                    break;
                case PrintQueueStatus.Initializing:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.Initializing;
                    break;
                case PrintQueueStatus.ManualFeed:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.ManualFeed;
                    break;
                case PrintQueueStatus.NoToner:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.NoToner;
                    break;
                case PrintQueueStatus.Offline:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.Offline;
                    break;
                case PrintQueueStatus.OutOfMemory:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.OutOfMemory;
                    break;
                case PrintQueueStatus.OutputBinFull:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.OutputBinFull;
                    break;
                case PrintQueueStatus.PagePunt:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.PagePunt;
                    break;
                case PrintQueueStatus.PaperJam:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.PaperJam;
                    break;
                case PrintQueueStatus.PaperOut:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.PaperOut;
                    break;
                case PrintQueueStatus.PaperProblem:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.PaperProblem;
                    break;
                case PrintQueueStatus.Paused:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.Paused;
                    break;
                case PrintQueueStatus.PendingDeletion:
                    canPrint = false;
                    // A queue that is being deleted is reported to subscribers as NotAvailable.
                    this.defaultPrintQueueStatus = PrintQueueStatus.NotAvailable;
                    break;
                case PrintQueueStatus.ServerUnknown:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.ServerUnknown;
                    break;
                case PrintQueueStatus.UserIntervention:
                    canPrint = false;
                    this.defaultPrintQueueStatus = PrintQueueStatus.UserIntervention;
                    break;
                // These single states allow printing, including None (idle), NotAvailable and
                // TonerLow.
                case PrintQueueStatus.None:
                case PrintQueueStatus.Printing:
                case PrintQueueStatus.NotAvailable:
                case PrintQueueStatus.Waiting:
                case PrintQueueStatus.Processing:
                case PrintQueueStatus.WarmingUp:
                case PrintQueueStatus.TonerLow:
                case PrintQueueStatus.PowerSave:
                    break;
                default:
                    canPrint = false;
                    // The raw, possibly combined, status is passed on to subscribers as the
                    // reason.
                    this.defaultPrintQueueStatus = this.defaultPrintQueue.QueueStatus;
                    break;
            }

            return canPrint;
        }

        /// <summary>
        /// Method to call print for the given content on the specified printer
        /// </summary>
        /// <param name="printContentCollection">Objects containing the content to be printed</param>
        internal void Print(List<PrintContent> printContentCollection, PrintContentEnum contentType)
        {
            // validate print parameters
            this.Validate();

            bool isVirtualPrinter = false;
            // Uses the same virtual-printer test as the printer list. A queue can reach here as
            // virtual if it was selected by name rather than from that list.
            if (this.defaultPrintQueue.IsXpsDevice || this.defaultPrintQueue.FullName.ToUpperInvariant().Contains("PDF") || this.defaultPrintQueue.Description.ToUpperInvariant().Contains("PDF")
                || this.defaultPrintQueue.FullName.ToUpperInvariant().Contains("XPS") || this.defaultPrintQueue.Description.ToUpperInvariant().Contains("XPS"))
            {
                isVirtualPrinter = true;
                // The application is minimized before the XPS file is saved.
                this.MinimizeApplication();
            }
              
            // The result of Conversion.ConvertToPrintTicket is merged over the current ticket, and
            // the validated ticket becomes the one used for the whole job.
            System.Printing.PrintTicket printTicket = Conversion.ConvertToPrintTicket(this.userPrintTicket);
            ValidationResult validationResult = this.defaultPrintQueue.MergeAndValidatePrintTicket(this.userPrintTicket, printTicket);
            this.userPrintTicket = validationResult.ValidatedPrintTicket;
            // Commits pending queue property changes before the writer is created on the queue.
            this.defaultPrintQueue.Commit();

            // A new writer is created and subscribed on every call, so completion is reported once
            // per job by that job's writer.
            this.xpsDocWriter = PrintQueue.CreateXpsDocumentWriter(this.defaultPrintQueue);
            this.xpsDocWriter.WritingCompleted += new System.Windows.Documents.Serialization.WritingCompletedEventHandler(xpsDocWriter_WritingCompleted);
            // The same ticket serves as both the document-level and page-level ticket for the
            // collator.
            this.visXpsDocWriter = this.xpsDocWriter.CreateVisualsCollator(this.userPrintTicket, this.userPrintTicket) as VisualsToXpsDocument;
            // Goes to the private overload, which checks readiness and picks the physical or
            // virtual path.
            this.Print(printContentCollection,isVirtualPrinter);
        }

        private void Validate()
        {
            // Only notifies subscribers with NotAvailable. Execution continues afterwards.
            if (this.defaultPrintQueue == null || this.userPrintTicket == null)
            {
                this.Notify(PrintQueueStatus.NotAvailable);
            }
        }

        private void Notify(PrintQueueStatus status)
        {
            // Skips raising the event when no handler is attached.
            if (this.NotifyPrinterStatus != null)
	        {
                this.NotifyPrinterStatus(status);
	        }
        }

        /// <summary>
        /// Raised by the writer once the asynchronous writes end, and forwarded to subscribers as a
        /// print completion.
        /// </summary>
        private void xpsDocWriter_WritingCompleted(object sender, System.Windows.Documents.Serialization.WritingCompletedEventArgs e)
        {
            if (this.NotifyPrintCompleted != null)
            {
                this.NotifyPrintCompleted();
            }
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Receives the status that blocked printing, or NotAvailable when no printer or ticket
        /// exists.
        /// </summary>
        public delegate void NotifyPrinterReadyStatusEventHandler(PrintQueueStatus printQueueStatus);

        public delegate void NotifyPrintCompletedEventHandler();

        /// <summary>
        /// Receives the full path of the saved XPS file.
        /// </summary>
        public delegate void NotifyOpenPrintEventHandler(string SavedLocation);
        #endregion        
    }
}
