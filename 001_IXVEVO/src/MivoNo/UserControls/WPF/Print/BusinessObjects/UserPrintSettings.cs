using System.Printing;

namespace MivoNo.UserControls.WPF.Print.BusinessObjects
{

    /// <summary>
    /// The ourput of the print dialog box. The user controls set the print
    /// settings into this class.
    /// </summary>
    internal class UserPrintSettings
    {
        #region Member Variables

        private int _printCopies;
        /// <summary>
        /// The printer queue is held by reference, and this class neither disposes of it nor owns
        /// its lifetime.
        /// </summary>
        private PrintQueue _selectedPrinter;
        /// <summary>
        /// The tray, duplexing, quality, orientation and media values are System.Printing enums and
        /// types. Unset enum fields keep their zero value.
        /// </summary>
        private InputBin _inputTray;
        private Duplexing _selectedDuplexing;
        private OutputQuality _printQuality;
        private PageOrientation _orientation;
        private PageMediaSize _paperSize;
        private PageMediaType _paperType;

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// Gets or sets the printer that the user wants to print to.
        /// </summary>
        public PrintQueue SelectedPrinter
        {
            get { return _selectedPrinter; }
            set { _selectedPrinter = value; }
        }

        public InputBin InputTray
        {
            get { return _inputTray; }
            set { _inputTray = value; }
        }

        public Duplexing SelectedDuplexing
        {
            get { return _selectedDuplexing; }
            set { _selectedDuplexing = value; }
        }

        public OutputQuality PrintQuality
        {
            get { return _printQuality; }
            set { _printQuality = value; }
        }

        public PageOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        /// <summary>
        /// Gets or sets the size of the paper.
        /// </summary>
        public PageMediaSize PaperSize
        {
            get { return _paperSize; }
            set { _paperSize = value; }
        }

        /// <summary>
        /// Gets or sets the number of copies to be printed.
        /// </summary>
        public int PrintCopies
        {
            get { return _printCopies; }
            set { _printCopies = value; }
        }
        /// <summary>
        /// Gets or sets the type of the paper.
		/// </summary>
        public PageMediaType PaperType
        {
            get { return _paperType; }
            set { _paperType = value; }
        }
        #endregion Properties
    }
}
