/*
 * Holds the shared state of a print dialog: the printer's offered trays, duplex modes, qualities,
 * sizes and types, the user's selections, the copy-count choices and the preview pages. One
 * instance is created and reached through Instance, and bindings follow it through
 * PropertyChanged. Several setters cascade. DuplexingCollection decides IsPrintingDuplexEnable,
 * which can force IsPrintingSimplex and so PrintDuplexing. PreviewImageCollection adjusts the page
 * count and the current page, and the current page sets the navigation flags, the page counter and
 * the orientation. Reset empties the capability and preview lists between uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;

namespace MivoNo.UserControls.WPF.Print.BusinessObjects
{
    internal class NativePrintSupport : INotifyPropertyChanged, ICloneable
    {
        #region .. Private Members ..

        /// <summary>
        /// Created when the type is first used. The constructor is private, so apart from copies
        /// made by Clone this is the only instance.
        /// </summary>
        private static NativePrintSupport nativePrintSupport = new NativePrintSupport();
        private PageOrientation _printOrientation = PageOrientation.Portrait;
        private Duplexing _printDuplexing = Duplexing.OneSided;
        private int? _maxCopiesSupported = null;
        private ObservableCollection<PrintQueue> _nativePrintersCollection;
        private ObservableCollection<InputBin> _inputTrayCollection;
        private ObservableCollection<Duplexing> _duplexingCollection;
        private ObservableCollection<OutputQuality> _printQualityCollection;
        private ObservableCollection<PageOrientation> _orientationCollection;
        private ObservableCollection<PageMediaSize> _pageMediaSizeCollection;
        private ObservableCollection<PageMediaType> _pageMediaTypeCollection;
        private ObservableCollection<PreviewContent> _previewImageCollection;
        private PrintQueue _selectedPrinter = null;
        private PageMediaSize _selectedPageMediaSize = null;
        private List<int> _copiesCollection = null;
        private List<PageMediaSize> _northAmericaPaperSizes = null;
        private PageImageableArea _pageImageableArea = null;
        private string _selectedPrinterStatus = null;
        private string _selectedPageMediaSizeName = null;
        /// <summary>
        /// The -1 defaults of the index fields mean nothing is selected.
        /// </summary>
        private int _selectedPrinterIndex = -1;
        private int _selectedBinIndex = -1;
        private int _selectedQualityIndex = -1;
        private int _selectedCopyCountIndex = 0;
        private int _selectedSizeIndex = -1;
        private int _selectedTypeIndex = -1;
        private int _printCopies = 1;
        private int _previewImagesCount;
        private int _currentSelectedPreviewImage;
        /// <summary>
        /// 1-based page number shown to the user, kept one above _currentSelectedPreviewImage.
        /// </summary>
        private int _currentSelectedPreviewImageCounter = 1;
        private Visibility _paperTrayVisibility = Visibility.Visible;
        private Visibility _printQualityVisibility = Visibility.Visible;
        private Visibility _paperSizeVisibility = Visibility.Visible;
        private Visibility _paperTypeVisibility = Visibility.Visible;
        private bool _isPrintingSimplex = true;
        private bool _isOrientationPortrait;
        private bool _isPrintingDuplexEnable = true ;
        private bool _isOrientationLandscape;
        private bool _shallSaveApplicationPreferences;
        private bool _canLoadPrevious;
        private bool _canLoadNext;
        private Visibility previousButtonVisibility;
        /// <summary>
        /// Rebuilt on every read of PaginationCount, so a value stored through its setter does not
        /// last.
        /// </summary>
        private string _paginationCount;

        #endregion

        #region ..  Public Members ..

        internal static NativePrintSupport Instance
        {
            get
            {
                return NativePrintSupport.nativePrintSupport;
            }
        }
        
        /// <summary>
        /// Replacing this list raises no PropertyChanged. Of the collection setters, only
        /// DuplexingCollection, PageMediaSizeCollection and PreviewImageCollection notify.
        /// </summary>
        public ObservableCollection<InputBin> InputTrayCollection
        {
            get
            {
                return this._inputTrayCollection;
            }
            set
            {
                this._inputTrayCollection = value;
            }
        }
      
        public ObservableCollection<Duplexing> DuplexingCollection
        {
            get
            {
                return this._duplexingCollection;
            }
            // Duplex is enabled only when the list offers TwoSidedLongEdge or TwoSidedShortEdge.
            // An empty list, or one holding only OneSided, disables it, and through
            // IsPrintingDuplexEnable that also forces one-sided printing. The setter reads Count,
            // so value must not be null.
            set
            {
                this._duplexingCollection = value;
                NotifyPropertyChanged("DuplexingCollection");
                if (_duplexingCollection.Count > 0)
                {
                    if ((_duplexingCollection.Contains(Duplexing.TwoSidedLongEdge)) || (_duplexingCollection.Contains(Duplexing.TwoSidedShortEdge)))
                        IsPrintingDuplexEnable = true;
                    else
                        IsPrintingDuplexEnable = false;
                }
                else
                    IsPrintingDuplexEnable = false;
            }
        }

        public ObservableCollection<PageOrientation> OrientationCollection
        {
            get
            {
                return this._orientationCollection;
            }
            set
            {
                this._orientationCollection = value;
            }
        }
       
        public ObservableCollection<OutputQuality> PrintQualityCollection
        {
            get
            {
                return this._printQualityCollection;
            }
            set
            {
                this._printQualityCollection = value;
            }
        }
     
        public ObservableCollection<PrintQueue> NativePrintersCollection
        {
            get
            {
                return this._nativePrintersCollection;
            }
            set
            {
                this._nativePrintersCollection = value;
            }
        }

        public ObservableCollection<PageMediaSize> PageMediaSizeCollection
        {
            get
            {
                return this._pageMediaSizeCollection;
            }
            set
            {
                this._pageMediaSizeCollection = value;
                NotifyPropertyChanged("PageMediaSizeCollection");
            }
        }

        public ObservableCollection<PageMediaType> PageMediaTypeCollection
        {
            get
            {
                return this._pageMediaTypeCollection;
            }
            set
            {
                this._pageMediaTypeCollection = value;
            }
        }

        public List<int> CopiesCollection
        {
            get
            {
                return this._copiesCollection;
            }
            set
            {
                this._copiesCollection = value;
            }
        }

        public ObservableCollection<PreviewContent> PreviewImageCollection
        {
            get
            {
                return _previewImageCollection;
            }
            // When the new list is shorter than the old page count, the current page moves back by
            // the difference. Example: with 5 pages and index 4 shown, a 3-page list moves the
            // index to 2 (counter 3, CanLoadPrevious true). Setting PreviewImagesCount to 3 then
            // turns CanLoadNext false, because 2 is the last index.
            set
            {
                _previewImageCollection = value;
                

                if (_previewImageCollection.Count < PreviewImagesCount)
                {
                    this.CurrentSelectedPreviewImage -= this.PreviewImagesCount - this._previewImageCollection.Count;
                }
                // The count is updated only after the shift above, because the shift needs the old
                // count.
                PreviewImagesCount = _previewImageCollection.Count;
                // Setting page 0 again recomputes the navigation flags and the orientation against
                // the new count and list.
                if (PreviewImagesCount > 0 && CurrentSelectedPreviewImage == 0)
                {
                    CurrentSelectedPreviewImage = 0;
                }
                   
                NotifyPropertyChanged("PreviewImageCollection");
                NotifyPropertyChanged("CurrentSelectedPreviewImage");
                NotifyPropertyChanged("PreviewImagesCount");
                NotifyPropertyChanged("PaginationCount");
            }

        }

        public List<PageMediaSize> NorthAmericaPaperSizes
        {
            get
            {
                return this._northAmericaPaperSizes;
            }
            set
            {
                this._northAmericaPaperSizes = value;
            }
        }
        
        public int SelectedPrinterIndex
        {
            get
            {
                return this._selectedPrinterIndex;
            }
            // Notification is skipped when leaving -1, so the first selection is silent. Example:
            // -1 to 2 raises nothing, while 2 to 3 raises SelectedPrinterIndex.
            set
            {
                if (value != this._selectedPrinterIndex)
                {
                    int preIndex = this._selectedPrinterIndex;

                    this._selectedPrinterIndex = value;
                    if (preIndex != -1)
                        this.NotifyPropertyChanged("SelectedPrinterIndex");
                }
            }
        }
        
        public int SelectedInputBinIndex
        {
            get
            {
                return this._selectedBinIndex;
            }
            // Unlike SelectedPrinterIndex, this setter and the index setters below stay silent
            // when the new value is -1, not when the old one was.
            set
            {
                if (value != this._selectedBinIndex)
                {
                    this._selectedBinIndex = value;

                    if (value != -1)
                        this.NotifyPropertyChanged("SelectedInputBinIndex");
                }
            }
        }
      
        public int SelectedPrintQualityIndex
        {
            get
            {

                return this._selectedQualityIndex;
            }
            set
            {
                if (value != this._selectedQualityIndex)
                {
                    this._selectedQualityIndex = value;

                    if (value != -1)
                        this.NotifyPropertyChanged("SelectedPrintQualityIndex");
                }
            }
        }
        
        public int SelectedPageMediaSizeIndex
        {
            get
            {
                return _selectedSizeIndex;
            }
            set
            {
                if (value != this._selectedSizeIndex)
                {
                    this._selectedSizeIndex = value;

                    if (value != -1)
                        this.NotifyPropertyChanged("SelectedPageMediaSizeIndex");
                }
            }
        }
       
        public int SelectedPageMediaTypeIndex
        {
            get
            {
                return this._selectedTypeIndex;
            }
            set
            {
                if (value != this._selectedTypeIndex)
                {
                    this._selectedTypeIndex = value;

                    if (value != -1)
                        this.NotifyPropertyChanged("SelectedPageMediaTypeIndex");
                }
            }
        }
       
        public int SelectedCopyCountIndex
        {
            get
            {
                return this._selectedCopyCountIndex;
            }
            // Takes the count at this position in CopiesCollection, and an index past its end
            // gives 0 copies through ElementAtOrDefault. Example: with {1..20, 25, 30, 40, 50},
            // index 21 gives 30.
            set
            {
                this._selectedCopyCountIndex = value;
                this.CopiesToBePrinted = this.CopiesCollection.ElementAtOrDefault(value);
            }
        }
       
        public PrintQueue SelectedPrinter
        {
            get
            {
                return this._selectedPrinter;
            }
            set
            {
                this._selectedPrinter = value;
            }
        }
        
        public PageOrientation PrintOrientation
        {
            get
            {
                return this._printOrientation;
            }
            set
            {
                this._printOrientation = value;
            }
        }
        
        public Duplexing PrintDuplexing
        {
            get
            {
                return this._printDuplexing;
            }
            set
            {
                this._printDuplexing = value;
            }
        }
       
        public PageImageableArea PageImageableArea
        {
            get
            {
                return this._pageImageableArea;
            }
            set
            {
                this._pageImageableArea = value;
            }
        }
       
        public PageMediaSize SelectedPageMediaSize
        {
            get
            {
                return this._selectedPageMediaSize;
            }
            set
            {
                this._selectedPageMediaSize = value;
            }
        }

        public int? MaxCopiesSupported
        {
            get
            {
                return this._maxCopiesSupported;
            }
            // Rebuilds CopiesCollection as 1 up to the maximum, capped at 20, then adds larger
            // steps for the highest threshold reached among 50, 100, 200, 300 and 500. Example:
            // 150 gives 1..20 then 25, 30, 40, 50, 75, 100. A value of 30 gives only 1..20, and
            // null or a value of 0 or below gives just {1}.
            set
            {
                this._maxCopiesSupported = value;
                this._copiesCollection = new List<int>();
                int maxCopies;
                if ((this.MaxCopiesSupported > 0) && (this.MaxCopiesSupported != null))
                {
                    maxCopies = this.MaxCopiesSupported.Value;
                    for (int i = 1; i <= ((maxCopies > 20) ? 20 : maxCopies); i++)
                    {
                        this._copiesCollection.Add(i);
                    }
                    if (maxCopies >= 500) { this._copiesCollection.AddRange(new List<int>() { 25, 30, 40, 50, 75, 100, 150, 200, 250, 300, 400, 500 }); }
                    else if (maxCopies >= 300) { this._copiesCollection.AddRange(new List<int>() { 25, 30, 40, 50, 75, 100, 150, 200, 250, 300 }); }
                    else if (maxCopies >= 200) { this._copiesCollection.AddRange(new List<int>() { 25, 30, 40, 50, 75, 100, 150, 200 }); }
                    else if (maxCopies >= 100) { this._copiesCollection.AddRange(new List<int>() { 25, 30, 40, 50, 75, 100 }); }
                    else if (maxCopies >= 50) { this._copiesCollection.AddRange(new List<int>() { 25, 30, 40, 50 }); }

                }
                else
                    this._copiesCollection.Add(1);
                // Every list built above starts with 1, so this sets CopiesToBePrinted to 1.
                SelectedCopyCountIndex = 0;

                NotifyPropertyChanged("SelectedCopyCountIndex");
                NotifyPropertyChanged("CopiesCollection");
            }
        }
        
        public string SelectedPrinterStatus
        {
            get
            {
                return this._selectedPrinterStatus;
            }
            set
            {
                this._selectedPrinterStatus = value;
                this.NotifyPropertyChanged("SelectedPrinterStatus");
            }
        }
       
        public string SelectedPageMediaSizeName
        {
            get
            {
                return this._selectedPageMediaSizeName;
            }
            set
            {
                this._selectedPageMediaSizeName = value;
                this.NotifyPropertyChanged("SelectedPageMediaSizeName");
            }
        }
       
        public int CopiesToBePrinted
        {
            get
            {
                return this._printCopies;
            }
            set
            {
                this._printCopies = value;
            }
        }
     
        public bool IsOrientationPortrait
        {
            get
            {
                return this._isOrientationPortrait;
            }
            // Portrait turns an active two-sided setting into TwoSidedLongEdge, and landscape
            // turns it into TwoSidedShortEdge; OneSided is left alone. Example: printing
            // TwoSidedLongEdge and switching to landscape gives TwoSidedShortEdge. Both flags are
            // notified because IsOrientationLandscape has no field of its own.
            set
            {

                this._isOrientationPortrait = value;
                if (value)
                {
                    this.PrintOrientation = PageOrientation.Portrait;
                    if (PrintDuplexing != System.Printing.Duplexing.OneSided)
                    {
                        this.PrintDuplexing = Duplexing.TwoSidedLongEdge;
                    }
                    
                }
                else
                {
                    this.PrintOrientation = PageOrientation.Landscape;
                    if (PrintDuplexing != System.Printing.Duplexing.OneSided)
                    {
                        this.PrintDuplexing = Duplexing.TwoSidedShortEdge;
                    }
                }
               
                this.NotifyPropertyChanged("IsOrientationPortrait");
                this.NotifyPropertyChanged("IsOrientationLandscape");
            }
        }

        public bool IsOrientationLandscape
        {
            get
            {
                return !this.IsOrientationPortrait;
            }
            set
            {
                this.IsOrientationPortrait = !value;
            }
        }
      

        public bool IsPrintingSimplex
        {
            get
            {
                return this._isPrintingSimplex;
            }
            // Setting true forces OneSided. Setting false leaves PrintDuplexing as it is, and
            // IsOrientationPortrait only changes a value that is already two-sided.
            set
            {
                this._isPrintingSimplex = value;
                if (value)
                {
                    this.PrintDuplexing = Duplexing.OneSided;
                }               
                this.NotifyPropertyChanged("IsPrintingSimplex");
                this.NotifyPropertyChanged("IsPrintingDuplex");
               
            }
        }

        public bool IsPrintingDuplex
        {
            get
            {
                return !this.IsPrintingSimplex;
            }
            set
            {
                this.IsPrintingSimplex = !value;
            }
        }
       
        public bool IsPrintingDuplexEnable
        {
            get
            {
                return this._isPrintingDuplexEnable;
            }
            // Disabling duplex also switches to simplex and so to OneSided. Enabling it changes no
            // other setting.
            set
            {
                this._isPrintingDuplexEnable = value;
                if (value == false)
                {
                    IsPrintingSimplex = true;
                }
                this.NotifyPropertyChanged("IsPrintingDuplexEnable");
            }
        }

        
        public int PreviewImagesCount
        {
            get
            {
                return this._previewImagesCount;
            }
            // CanLoadNext is true only with two or more pages and the current index before the
            // last. Example: 3 pages with index 1 give true, and index 2 gives false. This setter
            // does not notify PreviewImagesCount itself; PreviewImageCollection does.
            set
            {
                this._previewImagesCount = value;
                if (value > 1 && this.CurrentSelectedPreviewImage < value - 1)
                {
                    this.CanLoadNext = true;
                }
                else
                {
                    this.CanLoadNext = false;
                }

            }
        }

        /// <summary>
        /// Stored value ends up as the value itself when positive, otherwise 0. CanLoadNext is
        /// false at or past the last index and CanLoadPrevious is false at 0. Example: with 4
        /// pages, setting 3 gives CanLoadNext false, CanLoadPrevious true and counter 4.
        /// The orientation is read from the PreviewImageCollection entry at the stored index, when
        /// there is one.
        /// </summary>
        public int CurrentSelectedPreviewImage
        {
            get
            {
                return this._currentSelectedPreviewImage;
            }
            set
            {
                if (value < this.PreviewImagesCount - 1)
                {
                    this.CanLoadNext = true;
                    this._currentSelectedPreviewImage = value;
                }
                else
                {
                    this.CanLoadNext = false;
                    this._currentSelectedPreviewImage = this.PreviewImagesCount - 2;
                }
                if (value > 0)
                {
                    this.CanLoadPrevious = true;
                    this._currentSelectedPreviewImage = value;
                }
                else
                {
                    this.CanLoadPrevious = false;
                    this._currentSelectedPreviewImage = 0;
                }
                this.NotifyPropertyChanged("CurrentSelectedPreviewImage");
                // The counter follows the stored index, so any value of 0 or below gives counter
                // 1.
                this.CurrentSelectedPreviewImageCounter = _currentSelectedPreviewImage + 1;
                // The shown page's IsLandscape drives orientation, so paging through mixed pages
                // also switches the two-sided edge via IsOrientationPortrait. An empty collection
                // leaves the orientation as it is.
                if (this._currentSelectedPreviewImage < PreviewImageCollection.Count)
                {
                    this.IsOrientationLandscape = PreviewImageCollection.ElementAt(this._currentSelectedPreviewImage).IsLandscape;
                    this.IsOrientationPortrait = !PreviewImageCollection.ElementAt(this._currentSelectedPreviewImage).IsLandscape;
                }

            }
        }

        public int CurrentSelectedPreviewImageCounter
        {
            get
            {
                return this._currentSelectedPreviewImageCounter;

            }
            // Also notifies PaginationCount, whose text embeds this number.
            set
            {
                this._currentSelectedPreviewImageCounter = value;
                this.NotifyPropertyChanged("CurrentSelectedPreviewImageCounter");
                this.NotifyPropertyChanged("PaginationCount");
            }
        }

        public bool CanLoadPrevious
        {
            get
            {
                return this._canLoadPrevious;
            }
            set
            {
                this._canLoadPrevious = value;
                this.NotifyPropertyChanged("CanLoadPrevious");
            }
        }

        public bool CanLoadNext
        {
            get
            {
                return this._canLoadNext;
            }
            set
            {
                this._canLoadNext = value;
                this.NotifyPropertyChanged("CanLoadNext");
            }
        }

        public bool SaveApplicationPreferences
        {
            get
            {
                return this._shallSaveApplicationPreferences;
            }
            set
            {
                if (value != this._shallSaveApplicationPreferences)
                {
                    this._shallSaveApplicationPreferences = value;
                    this.NotifyPropertyChanged("SaveApplicationPreferences");
                }
            }
        }
       
        public string PaginationCount
        {
            // Built from the str_PageNumber application resource. The marker strStartingPage is
            // replaced with the page counter, and strEndingPage with the page count, or with 1
            // when there is no preview list. A template like "Page strStartingPage of
            // strEndingPage" on page 2 of 5 yields "Page 2 of 5". FindResource throws when the
            // resource is missing.
            get
            {
                this._paginationCount = (String)Application.Current.FindResource("str_PageNumber");
                if (_paginationCount.Contains("strStartingPage"))
                {
                    _paginationCount = _paginationCount.Replace("strStartingPage", this.CurrentSelectedPreviewImageCounter.ToString());
                }
                if (PreviewImageCollection != null)
                {                    
                    _paginationCount = _paginationCount.Replace("strEndingPage", this.PreviewImageCollection.Count.ToString());
                }
                else
                {
                    _paginationCount = _paginationCount.Replace("strEndingPage", "1");
                }

                return _paginationCount;
            }
            set
            {
                _paginationCount = value;
            }
        }
       
        /// <summary>
        /// This visibility and the three below are Collapsed when their list is empty. They are
        /// worked out on each read and never announced, so the field only holds the last result.
        /// </summary>
        public Visibility PaperTrayVisibility
        {
            get
            {

                if (InputTrayCollection.Count > 0)
                {
                    this._paperTrayVisibility = Visibility.Visible;
                }
                else
                {
                    this._paperTrayVisibility = Visibility.Collapsed;
                }
               
                return this._paperTrayVisibility;
            }
        }
       
        public Visibility PrintQualityVisibility
        {
            get
            {
                if (PrintQualityCollection.Count > 0)
                {
                    this._printQualityVisibility = Visibility.Visible;
                }
                else
                {
                    this._printQualityVisibility = Visibility.Collapsed;
                }               

                return this._printQualityVisibility ;
            }
        }
        
        public Visibility PaperSizeVisibility
        {
            get
            {

                if (PageMediaSizeCollection.Count > 0)
                {
                    this._paperSizeVisibility = Visibility.Visible;
                }
                else
                {
                    this._paperSizeVisibility = Visibility.Collapsed;
                }                

                return this._paperSizeVisibility;
            }
        }
       
        public Visibility PaperTypeVisibility
        {
            get
            {
                if (PageMediaTypeCollection.Count > 0)
                {
                    this._paperTypeVisibility = Visibility.Visible;
                }
                else
                {
                    this._paperTypeVisibility = Visibility.Collapsed;
                }                

                return this._paperTypeVisibility;
            }
        }

        public Visibility PreviousButtonVisibility
        {
            get
            {
                return this.previousButtonVisibility;
            }
            set
            {
                this.previousButtonVisibility = value;
                this.NotifyPropertyChanged("PreviousButtonVisibility");
            }
        }

        #region ..  PropertyChanged  ...

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Gives every ObservableCollection an empty list, which the visibility getters,
        /// PaginationCount and Reset depend on. CopiesCollection stays null until
        /// MaxCopiesSupported is set. Because the empty DuplexingCollection disables duplex, a new
        /// instance starts one-sided.
        /// </summary>
        private NativePrintSupport()
        {
            this.NativePrintersCollection = new ObservableCollection<PrintQueue>();
            this.InputTrayCollection = new ObservableCollection<InputBin>();
            this.DuplexingCollection = new ObservableCollection<Duplexing>();
            this.PrintQualityCollection = new ObservableCollection<OutputQuality>();
            this.OrientationCollection = new ObservableCollection<PageOrientation>();
            this.PageMediaSizeCollection = new ObservableCollection<PageMediaSize>();
            this.PageMediaTypeCollection = new ObservableCollection<PageMediaType>();
            this.PreviewImageCollection = new ObservableCollection<PreviewContent>();
        }
        #endregion

        #region .. Private Methods ..

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region..Public Methods..

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy. The clone shares every collection and the
            // selected printer with the original, and it gets the same PropertyChanged
            // subscribers.
            return MemberwiseClone();
        }

        /// <summary>
        /// Clears the save flag and the capability and preview lists, leaving the printer list, the
        /// orientations and the selected indexes untouched. Clearing the lists in place raises
        /// their CollectionChanged events rather than PropertyChanged.
        /// </summary>
        internal void Reset()
        {
            // A count of 1 makes the following CurrentSelectedPreviewImage = 0 land on the last
            // page, so both navigation flags end false.
            this.PreviewImagesCount = 1;
            this.CurrentSelectedPreviewImage = 0;
            this.CurrentSelectedPreviewImageCounter = 1;
            this.CanLoadPrevious = false;
            this.CanLoadNext = false;
            this.SaveApplicationPreferences = false;
            // This runs while CopiesCollection still holds its entries, so CopiesToBePrinted takes
            // the first one before the list is cleared.
            this.SelectedCopyCountIndex = 0;            
            this.PreviewImageCollection.Clear();           
            // Setting the count to 0 after clearing leaves CanLoadNext false.
            this.PreviewImagesCount = 0;
            this.CopiesCollection.Clear();
            this.DuplexingCollection.Clear();            
            this.InputTrayCollection.Clear();           
            this.PageMediaSizeCollection.Clear();           
            this.PageMediaTypeCollection.Clear();            
            this.PrintQualityCollection.Clear();

        }
        #endregion
    }
}
