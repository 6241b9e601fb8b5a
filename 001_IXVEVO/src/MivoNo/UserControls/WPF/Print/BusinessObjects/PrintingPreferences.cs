/*
 * Holds one set of print settings as plain mutable properties: a target print queue, input tray,
 * duplexing, output quality, orientation, paper size, paper type and copy count. Each property
 * reads and writes its own backing field without validation or cross-checks, so nothing here
 * ensures the chosen settings suit the chosen queue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Printing;

namespace MivoNo.UserControls.WPF.Print.BusinessObjects
{
    class PrintingPreferences
    {
        /// <summary>
        /// Stays null until a caller assigns a queue; the other settings are stored independently
        /// of it.
        /// </summary>
        private PrintQueue _printer;
        private InputBin _inputTray;
        private Duplexing _duplexing;
        private OutputQuality _printQuality;
        private PageOrientation _printOrientation;
        private PageMediaSize _paperSize;
        private PageMediaType _paperType;
        /// <summary>
        /// No range check is applied, so zero or negative counts are kept as given; the value is 0
        /// until assigned.
        /// </summary>
        private int _printCopies;

        public System.Printing.PrintQueue Printer
        {
            get { return _printer; }
            set { _printer = value; }
        }
        public System.Printing.InputBin InputTray
        {
            get { return _inputTray; }
            set { _inputTray = value; }
        }
        public System.Printing.Duplexing Duplexing
        {
            get { return _duplexing; }
            set { _duplexing = value; }
        }
        public System.Printing.OutputQuality PrintQuality
        {
            get { return _printQuality; }
            set { _printQuality = value; }
        }
        public System.Printing.PageOrientation PrintOrientation
        {
            get { return _printOrientation; }
            set { _printOrientation = value; }
        }

        public System.Printing.PageMediaSize PaperMediaSize
        {
            get { return _paperSize; }
            set { _paperSize = value; }
        }

        public System.Printing.PageMediaType PaperMediaType
        {
            get { return _paperType; }
            set { _paperType = value; }
        }

        public int PrintCopies
        {
            get { return _printCopies; }
            set { _printCopies = value; }
        }
    }
}
