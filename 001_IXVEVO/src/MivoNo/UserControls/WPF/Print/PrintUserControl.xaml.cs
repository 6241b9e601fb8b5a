/*
 * Hosts a print screen whose work is done by a BusinessLayer: button clicks, orientation choices
 * and content from the caller go to it, and its callbacks come back as four direct routed events
 * for the host. The constructor wires the business-layer callbacks and creates print support.
 * Loaded binds grdMainContainer to that print support and attaches the UI handlers, and Unloaded
 * detaches them and clears the binding. Reset runs on the completion, cancel, Okay and Previous
 * paths; it plays the close storyboard, stops message boxes and resets the business layer, and
 * Show turns messages back on.
 */
namespace MivoNo.UserControls.WPF.Print {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using MivoNo.UserControls.WPF.Print.Classes;
    using System.Collections.Generic;
    using System.Printing;
    
    
    /// <summary>
    /// PrintUserControl
    /// </summary>
    public partial class PrintUserControl : System.Windows.Controls.UserControl {

        /// <summary>
        /// Created once per control and kept for its life; the printing state lives here.
        /// </summary>
        BusinessLayer businessLayer;
        System.Globalization.CultureInfo culture;

        #region Routed Events

        /// <summary>
        /// With Direct routing these events are raised only on this control and don't bubble, so
        /// the host must attach handlers to this instance.
        /// </summary>
        public static readonly RoutedEvent ApplicationPrintingCancelledEvent = EventManager.RegisterRoutedEvent("ApplicationPrintingCancelled", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PrintUserControl));
        public static readonly RoutedEvent PreviousButtonClickedEvent = EventManager.RegisterRoutedEvent("PreviousButtonClicked", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PrintUserControl));
        public static readonly RoutedEvent ApplicationPrintingCompletedEvent = EventManager.RegisterRoutedEvent("ApplicationPrintingCompleted", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PrintUserControl));
        /// <summary>
        /// Raised with the saved document's location as the event Source rather than this control.
        /// </summary>
        public static readonly RoutedEvent ApplicationLaunchXPSDocEvent = EventManager.RegisterRoutedEvent("ApplicationLaunchXPSDoc", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PrintUserControl));

        public event RoutedEventHandler ApplicationPrintingCancelled
        {
            add { this.AddHandler(ApplicationPrintingCancelledEvent, value); }
            remove { this.RemoveHandler(ApplicationPrintingCancelledEvent, value); }
        }

        public event RoutedEventHandler PreviousButtonClicked
        {
            add { this.AddHandler(PreviousButtonClickedEvent, value); }
            remove { this.RemoveHandler(PreviousButtonClickedEvent, value); }
        }

        public event RoutedEventHandler ApplicationPrintingCompleted
        {
            add { this.AddHandler(ApplicationPrintingCompletedEvent, value); }
            remove { this.RemoveHandler(ApplicationPrintingCompletedEvent, value); }
        }

        public event RoutedEventHandler ApplicationLaunchXPSDoc
        {
            add { this.AddHandler(ApplicationLaunchXPSDocEvent, value); }
            remove { this.RemoveHandler(ApplicationLaunchXPSDocEvent, value); }
        }

        #endregion

        /// <summary>
        /// PrintUserControl constructor
        /// </summary>
        public PrintUserControl(System.Globalization.CultureInfo applicationCulture,string applicationName,string applicationId,System.Windows.Visibility previousButtonVisibility)
        {
            // Named elements exist only after InitializeComponent, and the string dictionaries
            // load for the given culture before the business layer is made.
            this.InitializeComponent();
            MivoNo.UserControls.WPF.PrintUserControl.Classes.StringResourceLoader.LoadStringDictionaries(applicationCulture);
            this.businessLayer = new BusinessLayer();
            businessLayer.ApplicationName = applicationName;
            businessLayer.ApplicationId = applicationId;
            culture = applicationCulture;
            this.businessLayer.ShowMessageBoxForMessage += new BusinessLayer.ShowMessageBoxMessageEventHandler(businessLayer_ShowMessageBoxForMessage);
            this.businessLayer.NotifyPrintCompleted += new BusinessLayer.NotifyPrintCompletedEventHandler(businessLayer_NotifyPrintCompleted);
            this.businessLayer.NotifyOpenPrint += new BusinessLayer.NotifyOpenPrintEventHandler(businessLayer_NotifyOpenPrint);

            this.Loaded += new RoutedEventHandler(PrintUserControl_Loaded);
            this.Unloaded += new RoutedEventHandler(PrintUserControl_Unloaded);

            // Print support is created only after the application name and id are on the business
            // layer and the three callbacks are attached.
            businessLayer.InstantiatePrintSupport(previousButtonVisibility);
        }

        void businessLayer_NotifyOpenPrint(string SavedLocation)
        {
            // RoutedEventArgs(event, source) puts the path in Source, so handlers read it from
            // e.Source.
            object openDocLocation = SavedLocation;
            RoutedEventArgs args = new RoutedEventArgs(ApplicationLaunchXPSDocEvent, openDocLocation);
            RaiseEvent(args);
        }

        /// <summary>
        /// Reset stops further messages and resets the business layer, Close collapses the control,
        /// and only then is the host told of completion.
        /// </summary>
        void businessLayer_NotifyPrintCompleted()
        {
            Reset();
            this.Close();
            RoutedEventArgs args = new RoutedEventArgs(ApplicationPrintingCompletedEvent);

            this.RaiseEvent(args);
        }

        void PrintUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with a new delegate works because delegates compare by target and method,
            // so each line removes the one Loaded added.
            this.btnPrint.Click -= new RoutedEventHandler(btnPrint_Click);
            this.btnCancelPrint.Click -= new RoutedEventHandler(btnCancelPrint_Click);
            this.btnPrevious.Click -= new RoutedEventHandler(btnPrevious_Click);
            this.btnNextPage.Click -= new RoutedEventHandler(btnNextPage_Click);
            this.btnPreviousPage.Click -= new RoutedEventHandler(btnPreviousPage_Click);
            this.rdbLandscape.PreviewMouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(rdbLandscape_PreviewMouseLeftButtonUp);
            this.rdbPortrait.PreviewMouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(rdbPortrait_PreviewMouseLeftButtonUp);
            this.MessageBoxUC.OkayButtonClicked -= new RoutedEventHandler(MessageBoxUC_OkayButtonClicked);
            this.grdOuterContainer.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(grdOuterContainer_PreviewMouseLeftButtonDown);
            // A closed screen's bindings stay live until cleared; the next screen's previews are
            // elements that only one list may hold.
            this.grdMainContainer.DataContext = null;
        }

        void PrintUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Bound on each Loaded so the bindings read the business layer's current print
            // support; Unloaded sets it back to null.
            this.grdMainContainer.DataContext = this.businessLayer.nativePrintSupport;

            // Handlers are attached while loaded and removed on Unloaded, so an unloaded control
            // doesn't react to its buttons.
            this.btnPrint.Click += new RoutedEventHandler(btnPrint_Click);
            this.btnCancelPrint.Click += new RoutedEventHandler(btnCancelPrint_Click);
            this.btnPrevious.Click += new RoutedEventHandler(btnPrevious_Click);
            this.btnNextPage.Click += new RoutedEventHandler(btnNextPage_Click);
            this.btnPreviousPage.Click += new RoutedEventHandler(btnPreviousPage_Click);
            this.rdbLandscape.PreviewMouseLeftButtonUp+=new System.Windows.Input.MouseButtonEventHandler(rdbLandscape_PreviewMouseLeftButtonUp);
            this.rdbPortrait.PreviewMouseLeftButtonUp+=new System.Windows.Input.MouseButtonEventHandler(rdbPortrait_PreviewMouseLeftButtonUp);
            this.MessageBoxUC.OkayButtonClicked += new RoutedEventHandler(MessageBoxUC_OkayButtonClicked);
            this.grdOuterContainer.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(grdOuterContainer_PreviewMouseLeftButtonDown);
        }

        /// <summary>
        /// Preview events tunnel from the outer grid first, so a click anywhere outside the copies
        /// spinner closes its open popup before the clicked element handles the click. A click
        /// whose source is the spinner leaves it open.
        /// </summary>
        void grdOuterContainer_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.lbxSpinnerPrintCopies.IsPopUpOpen && 
                e.Source != this.lbxSpinnerPrintCopies)
            {
                this.lbxSpinnerPrintCopies.IsPopUpOpen = false;
            }
        }

        /// <summary>
        /// The orientation of the clicked button is passed directly instead of reading the radio
        /// buttons' checked state.
        /// </summary>
        void rdbPortrait_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            businessLayer.UpdatePreviewForCurrentOrientation(System.Printing.PageOrientation.Portrait);
        }

        void rdbLandscape_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            businessLayer.UpdatePreviewForCurrentOrientation(System.Printing.PageOrientation.Landscape);
        }

        /// <summary>
        /// Confirming the message box counts as cancelling: the screen resets and
        /// ApplicationPrintingCancelled is raised.
        /// </summary>
        void MessageBoxUC_OkayButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Reset();
            RoutedEventArgs args = new RoutedEventArgs(ApplicationPrintingCancelledEvent);

            this.RaiseEvent(args);
        }

        /// <summary>
        /// Shows each business-layer message with both dialog flags false, whatever isYesNoDialog
        /// and allowNegation ask for.
        /// </summary>
        void businessLayer_ShowMessageBoxForMessage(string message, object sender, bool isYesNoDialog, bool allowNegation)
        {
            MessageBoxUC.Show(message, sender, false,false);
        }

        void businessLayer_ShowMessageBoxForException(Exception exception, object sender, bool isYesNoDialog, bool allowNegation)
        {
            this.MessageBoxUC.Show(exception, sender, isYesNoDialog, allowNegation);
        }

        /// <summary>
        /// The business layer tracks the current preview page; this control only forwards the
        /// request.
        /// </summary>
        void btnPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            this.businessLayer.MoveToPreviousImagePreview();
        }

        void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            this.businessLayer.MoveToNextImagePreview();
        }

        /// <summary>
        /// Resets before the host is told, so the screen is already closing when the host handles
        /// PreviousButtonClicked.
        /// </summary>
        void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
                Reset();
                RoutedEventArgs args = new RoutedEventArgs(PreviousButtonClickedEvent);

                this.RaiseEvent(args);
        }

        /// <summary>
        /// Completion is reported through NotifyPrintCompleted, not here.
        /// </summary>
        void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            businessLayer.Print();
        }

        /// <summary>
        /// Follows the same reset-then-raise order as the message box's Okay button.
        /// </summary>
        void btnCancelPrint_Click(object sender, RoutedEventArgs e)
        {
            Reset();
            RoutedEventArgs args = new RoutedEventArgs(ApplicationPrintingCancelledEvent);

            this.RaiseEvent(args);
        }

        /// <summary>
        /// FindResource throws if the key is missing; the null check covers a resource that isn't a
        /// Storyboard. Begin with isControllable true plays the close animation on the outer grid.
        /// The message handler is then removed, so the business layer's messages go unshown until
        /// Show runs again.
        /// </summary>
        void Reset()
        {
            Storyboard closeStoryboard = this.FindResource("OnCloseWindowClick") as Storyboard;
            if (closeStoryboard != null)
            {
                closeStoryboard.Begin(this.grdOuterContainer, true);
            }
            businessLayer.ShowMessageBoxForMessage -= new BusinessLayer.ShowMessageBoxMessageEventHandler(businessLayer_ShowMessageBoxForMessage);
            businessLayer.Reset();

        }

        #region Visibility Methods

        public void Show()
        {
            // Reset takes the message handler off; a screen shown again shows messages again.
            businessLayer.ShowMessageBoxForMessage -= new BusinessLayer.ShowMessageBoxMessageEventHandler(businessLayer_ShowMessageBoxForMessage);
            // Removing first leaves exactly one subscription, whether the handler was still
            // attached from the constructor or an earlier Show, or was taken off by Reset.
            businessLayer.ShowMessageBoxForMessage += new BusinessLayer.ShowMessageBoxMessageEventHandler(businessLayer_ShowMessageBoxForMessage);
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only collapses the control; business-layer state stays until Reset.
        /// </summary>
        public void Close()
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes just the copies spinner's popup; visibility and state are left as they are.
        /// </summary>
        public void CloseAnimation()
        {
            this.lbxSpinnerPrintCopies.IsPopUpOpen = false;
        }
        #endregion

        #region Content Set Methods

        /// <summary>
        /// Each single-item overload wraps its argument in a one-element list for the business
        /// layer. Overloads are picked at compile time by static type: since UIElement derives from
        /// Visual, a UIElement argument goes to the UIElement overload, and only a Visual-typed one
        /// reaches this one.
        /// </summary>
        public void SetPrintContent(Visual content, List<PageMediaSize> preferredPaperSizes)
        {
            List<Visual> contents = new List<Visual>() { content };
            businessLayer.SetPrintContents(contents, preferredPaperSizes);
        }

        /// <summary>
        /// A List&lt;UIElement&gt; isn't a List&lt;Visual&gt;, so each list argument matches only
        /// its own overload.
        /// </summary>
        public void SetPrintContent(List<Visual> contents, List<PageMediaSize> preferredPaperSizes)
        {
            businessLayer.SetPrintContents(contents, preferredPaperSizes);
        }

        public void SetPrintContent(FlowDocument flowDocument, List<PageMediaSize> preferredPaperSizes)
        {
            List<FlowDocument> flowDocumentCollection = new List<FlowDocument>() { flowDocument };
            businessLayer.SetPrintContents(flowDocumentCollection, preferredPaperSizes);
        }

        public void SetPrintContent(List<FlowDocument> flowDocumentCollection, List<PageMediaSize> preferredPaperSizes)
        {
            businessLayer.SetPrintContents(flowDocumentCollection, preferredPaperSizes);
        }

        public void SetPrintContent(Uri uri, List<PageMediaSize> preferredPaperSizes)
        {
            List<Uri> uriCollection = new List<Uri>() { uri };
            businessLayer.SetPrintContents(uriCollection, preferredPaperSizes);
        }

        public void SetPrintContent(List<Uri> uriCollection, List<PageMediaSize> preferredPaperSizes)
        {
            businessLayer.SetPrintContents(uriCollection, preferredPaperSizes);
        }

        public void SetPrintContent(UIElement content, List<PageMediaSize> preferredPaperSizes)
        {
            List<UIElement> uiElementCollection = new List<UIElement>() { content };
            businessLayer.SetPrintContents(uiElementCollection, preferredPaperSizes);
        }

        public void SetPrintContent(List<UIElement> uiElementCollection, List<PageMediaSize> preferredPaperSizes)
        {
            businessLayer.SetPrintContents(uiElementCollection, preferredPaperSizes);
        }

        public void SetPrintContent(ImageSource imageSource, List<PageMediaSize> preferredPaperSizes)
        {
            List<ImageSource> imageSourceCollection = new List<ImageSource>() { imageSource };
            businessLayer.SetPrintContents(imageSourceCollection, preferredPaperSizes);
        }

        /// <summary>
        /// preferredPaperSizes is passed on unchanged by every overload; this control neither
        /// checks nor reorders it.
        /// </summary>
        public void SetPrintContent(List<ImageSource> imageSourceCollection, List<PageMediaSize> preferredPaperSizes)
        {
            businessLayer.SetPrintContents(imageSourceCollection, preferredPaperSizes);
        }
        #endregion
    }
}

