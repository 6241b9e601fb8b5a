/*
 * Attaches to one WPF Window and turns window messages, a watched theme file and size changes into
 * events, dependency-property values and window resources. Construction quits the application
 * unless a "chromeless" argument is present, registers named window messages, and then waits for
 * SourceInitialized. There it hooks WndProc, starts a FileSystemWatcher on Theme.xml, attaches the
 * default handlers chosen by the flags and pushes an initial theme and layout. Touch, theme and
 * layout values pass through OnPre methods that compare them with the last published value and
 * raise the public event only on a change, while app notifications are raised every time. Closing
 * the window removes the hook, the watcher and the size handler, and Message and Request write XML
 * files under local application data on a thread-pool thread.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace IXVEVO.TouchSmart.Library
{
    /// <summary>
    /// The SmartCenter class handles the window messages and file
    /// notifications about theme, touch, layout and other events for a WPF app.
    /// </summary>
    public class SmartCenter : DependencyObject
    {
        /// <summary>
        /// Being private, this constructor keeps outside code from building an instance without a
        /// window, which every handler in the class dereferences.
        /// </summary>
        private SmartCenter()
        {
        }

        /// <summary>
        /// The window parameter provided is the Window that
        /// should serve as the container for the SmartCenter.
        /// </summary>
        /// <param name="window"></param>
        public SmartCenter(Window window)
        {
            // The window must be stored before SmartCenterCreate runs, because that method
            // subscribes to this field's SourceInitialized event.
            this.window = window;
            // All sets every resource bit, so Window_SourceInitialized attaches each of the four
            // default handlers for touch, theme, dictionary and layout.
            this.flags = IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.All;

            // If the command line lacks "chromeless", this call requests shutdown and returns
            // early, but the Loaded subscription below is still made.
            SmartCenterCreate();

            // Loaded is used only to hide the window from Alt+Tab, since the comment in
            // Window_Loaded notes that the window is valid for that only at this point.
            window.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        /// <summary>
        /// The window parameter provided is the Window that
        /// should serve as the container for the SmartCenter.
        /// Additionally, the set of resources for which the SmartCenter
        /// should initialize can also be specified as an enumeration.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="flags"></param>
        public SmartCenter(Window window, IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents flags)
        {
            this.window = window;
            // The flags are tested bit by bit in Window_SourceInitialized. A bit left out means
            // its default handler is not attached, but the matching public event is still raised
            // for outside subscribers.
            this.flags = flags;

            SmartCenterCreate();

            window.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        /// <summary>
        /// With the default level "0" the switch is off, so the WndProc trace writes are skipped
        /// unless configuration raises the "SC" switch to Info or Verbose.
        /// </summary>
        private static System.Diagnostics.TraceSwitch traceSwitch =
            new System.Diagnostics.TraceSwitch(
            "SC",
            "SmartCenter tracing",
            "0");
        /// <summary>
        /// This is the window whose Resources every default handler writes into and whose handle
        /// receives the registered messages.
        /// </summary>
        private Window window;
        /// <summary>
        /// These flags are read once, in Window_SourceInitialized, to decide which default handlers
        /// subscribe to the public events.
        /// </summary>
        private IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents flags;

        /// <summary>
        /// The handle is captured after SourceInitialized. It is used to remove the hook on close
        /// and to compare against the lParam of the large-view message.
        /// </summary>
        private IntPtr windowHandle;
        /// <summary>
        /// The watcher is created and started in Window_SourceInitialized and disposed in
        /// Window_Closed, so it exists only while the window's source does.
        /// </summary>
        private System.IO.FileSystemWatcher watcher;

        /// <summary>
        /// The serializers stay null until Window_SourceInitialized creates them, so
        /// OnPreThemeChanged, OnMessage and OnRequest rely on the window's source having been
        /// initialized first.
        /// </summary>
        private System.Xml.Serialization.XmlSerializer themeserializer;
        private System.Xml.Serialization.XmlSerializer messageserializer;
        private System.Xml.Serialization.XmlSerializer requestserializer;

        /// <summary>
        /// RegisterWindowMessage returns the same ID for the same string in every process of the
        /// session, which lets a sender that registers these strings reach WndProc.
        /// </summary>
        private uint registeredMessageLButtonDown;
        private uint registeredMessageLButtonUp;
        private uint registeredMessageMouseMove;

        /// <summary>
        /// These hold the last published touch, theme and layout values. The OnPre methods compare
        /// new values against them with Equals and publish only when the values differ.
        /// </summary>
        private IXVEVO.TouchSmart.Library.SCHelpers.TouchClass touchmessage;
        private IXVEVO.TouchSmart.Library.SCHelpers.ThemeClass thememessage;
        private IXVEVO.TouchSmart.Library.SCHelpers.LayoutClass layoutmessage;

        /// <summary>
        /// These IDs are matched in WndProc and mapped to AppNotification values, which are then
        /// passed to OnPreAppEvent.
        /// </summary>
        private uint registeredMessageAppAttached;
        private uint registeredMessageMinimalResources;
        private uint registeredMessageNormalResources;
        private uint registeredMessageSmartCenterHomeView;
        private uint registeredMessageSmartCenterLargeView;

        
        /// <summary>
        /// A TouchEvent is triggered when the apparent position
        /// of a touch on the screen has been signaled.
        /// </summary>
        public event EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs> TouchEvent;

        /// <summary>
        /// An AppEvent is triggered when the notification of
        /// certain changes in applications is received.
        /// </summary>
        public event EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs> AppEvent;

        /// <summary>
        /// A LayoutChanged event is triggered as the result
        /// of a layout change caused either by desktop/application
        /// resizing or the expansion/contraction of resources due to
        /// memory reconfiguration. In general, this event should not be
        /// caught but can be caught for custom application where
        /// specific sizes are required.
        /// </summary>
        public event EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs> LayoutChanged;

        /// <summary>
        /// A ThemeChanged event is triggered as the result
        /// of a change is system preferences and is used to
        /// expand the user theme into dependency properties and resources.
        /// </summary>
        public event EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs> ThemeChanged;

        /// <summary>
        /// A DictionaryChanged event is triggered as the result
        /// of a change is system preferences and is used to
        /// expand the user theme into application resources and
        /// can be used to load a completely custom set of resources.
        /// </summary>
        public event EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs> DictionaryChanged;
        
        ///////////////////////////////////////////////////////////////////
        // Checkout DependencyProperties to see why this is public static readonly
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register("Layout", typeof(IXVEVO.TouchSmart.Library.SCHelpers.LayoutState), typeof(SmartCenter), new UIPropertyMetadata(IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Medium));

        /// <summary>
        /// The specialized LayoutState property provides
        /// an enumeration of desktop/window sizes. This
        /// property may or may not be supported by the SmartCenter.
        /// </summary>
        public IXVEVO.TouchSmart.Library.SCHelpers.LayoutState Layout
        {
            // SetValue raises dependency-property change notification so bindings update.
            // OnPreLayoutChanged assigns only the State part of the layout, and only when the
            // layout changed.
            set { SetValue(LayoutProperty, value); }
            get { return (IXVEVO.TouchSmart.Library.SCHelpers.LayoutState)GetValue(LayoutProperty); }
        }

        ///////////////////////////////////////////////////////////////////
        // Checkout DependencyProperties to see why this is public static readonly
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(IXVEVO.TouchSmart.Library.SCHelpers.ThemeClass), typeof(SmartCenter), new UIPropertyMetadata(new IXVEVO.TouchSmart.Library.SCHelpers.ThemeClass()));

        /// <summary>
        /// The Theme property provides a dynamic container whose
        /// values reflect changing user-preferences.
        /// </summary>
        public IXVEVO.TouchSmart.Library.SCHelpers.ThemeClass Theme
        {
            // The metadata default is a single ThemeClass instance created at registration, so
            // every SmartCenter returns that same object until OnPreThemeChanged assigns a theme.
            set { SetValue(ThemeProperty, value); }
            get { return (IXVEVO.TouchSmart.Library.SCHelpers.ThemeClass)GetValue(ThemeProperty); }
        }
        
        ///////////////////////////////////////////////////////////////////
        // Checkout DependencyProperties to see why this is public static readonly
        public static readonly DependencyProperty TouchProperty =
            DependencyProperty.Register("Touch", typeof(IXVEVO.TouchSmart.Library.SCHelpers.TouchClass), typeof(SmartCenter), new UIPropertyMetadata(new IXVEVO.TouchSmart.Library.SCHelpers.TouchClass()));

        /// <summary>
        /// The touch property provides a dynamic container
        /// whose values are updated based on contact with
        /// the MouseMultiTouch device.
        /// </summary>
        public IXVEVO.TouchSmart.Library.SCHelpers.TouchClass Touch
        {
            // This is assigned only from OnPreTouchEvent, and only when the incoming touch differs
            // from the cached touchmessage.
            set { SetValue(TouchProperty, value); }
            get { return (IXVEVO.TouchSmart.Library.SCHelpers.TouchClass)GetValue(TouchProperty); }
        }

        ///////////////////////////////////////////////////////////////////
        // Checkout DependencyProperties to see why this is public static readonly
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(SmartCenter), new UIPropertyMetadata(null));

        /// <summary>
        /// The BackgroundBrush property reflects the current
        /// background dynamically based on changing user preferences.
        /// </summary>
        public Brush BackgroundBrush
        {
            // The brush stays null until SmartCenter_ThemeChanged runs, which happens only when
            // the Theme flag attached that handler.
            set { SetValue(BackgroundBrushProperty, value); }
            get { return (Brush)GetValue(BackgroundBrushProperty); }
        }

        ///////////////////////////////////////////////////////////////////
        // Checkout DependencyProperties to see why this is public static readonly
        public static readonly DependencyProperty NotificationProperty =
            DependencyProperty.Register("Notification", typeof(IXVEVO.TouchSmart.Library.SCHelpers.AppNotification), typeof(SmartCenter), new UIPropertyMetadata(default(IXVEVO.TouchSmart.Library.SCHelpers.AppNotification)));

        /// <summary>
        /// The appnotification property provides
        /// an enumeration of SmartCenter events that
        /// may be needed within the application.
        /// </summary>
        public IXVEVO.TouchSmart.Library.SCHelpers.AppNotification Notification
        {
            // OnPreAppEvent sets this before AppEvent is raised, so subscribers reading the
            // property see the notification being delivered.
            set { SetValue(NotificationProperty, value); }
            get { return (IXVEVO.TouchSmart.Library.SCHelpers.AppNotification)GetValue(NotificationProperty); }
        }

        /// <summary>
        /// Runs from both constructors, before the window has an HWND. That is why the message hook
        /// itself is deferred to SourceInitialized.
        /// </summary>
        private void SmartCenterCreate()
        {
            // If trace log is configured... verify its status
            TRACE.InitializeLogFile(
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);

            // Only run when started with the chromeless command line flag.

            bool IsChromeless = false;
            // Every argument is checked, including the executable path at index 0. The test is
            // CompareTo equal to zero, so "chromeless" must be the whole argument: "-chromeless"
            // or "/chromeless" do not match.
            foreach (string str in System.Environment.GetCommandLineArgs())
            {
                if (str.CompareTo("chromeless").Equals(0))
                {
                    IsChromeless = true;
                }
            }
            // Without the argument the application is asked to shut down and nothing below runs.
            // No messages are registered and no SourceInitialized handler is attached.
            if (IsChromeless == false)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Try to load the touch dispatcher .NET Assembly
            try
            {
                // Loads an assembly by its full display name. Any exception, for example when it
                // cannot be found, is swallowed and startup continues without it.
                System.Reflection.Assembly.Load(
                    "LUZHP,Version=2.0.0.0,Culture=neutral,PublicKeyToken=5b744bac3e20de8f,processorArchitecture=MSIL"
                );
            }
            catch
            {
            }

            // Define a window message for the windows used to announce
            // familiar touch events.
            registeredMessageLButtonDown = IXVEVO.TouchSmart.Library.SCHelpers.TouchInfo.RegisterWindowMessage(
                "98c417a0-2fef-11dc-a000-001a6b408264");
            // The three touch IDs map in WndProc to TouchState.Down, Up and Move respectively, and
            // each is forwarded with its raw wParam and lParam.
            registeredMessageLButtonUp = IXVEVO.TouchSmart.Library.SCHelpers.TouchInfo.RegisterWindowMessage(
                "98c417a1-2fef-11dc-a000-001a6b408264");
            registeredMessageMouseMove = IXVEVO.TouchSmart.Library.SCHelpers.TouchInfo.RegisterWindowMessage(
                "98c4179f-2fef-11dc-a000-001a6b408264");

            // These fresh instances are the first comparison targets, so whether the very first
            // touch, theme or layout is reported depends on how each type's Equals treats a
            // default instance.
            touchmessage = new IXVEVO.TouchSmart.Library.SCHelpers.TouchClass();
            thememessage = new IXVEVO.TouchSmart.Library.SCHelpers.ThemeClass();
            layoutmessage = new IXVEVO.TouchSmart.Library.SCHelpers.LayoutClass();

            // Each string is registered with the same call, and the resulting ID is compared
            // against incoming message numbers in WndProc.
            registeredMessageAppAttached = IXVEVO.TouchSmart.Library.SCHelpers.AppNotifyMessages.RegisterWindowMessage("38EA258B-FC18-452B-9ACB-F9AFF559E90A");
            registeredMessageMinimalResources = IXVEVO.TouchSmart.Library.SCHelpers.AppNotifyMessages.RegisterWindowMessage("A0D1CAA6-0D54-4d1e-B4E1-61770C166264");
            registeredMessageNormalResources = IXVEVO.TouchSmart.Library.SCHelpers.AppNotifyMessages.RegisterWindowMessage("BB3B073F-84B9-4dc5-A839-1A74E76BDD4C");
            registeredMessageSmartCenterHomeView = IXVEVO.TouchSmart.Library.SCHelpers.AppNotifyMessages.RegisterWindowMessage("D3AA6DE7-4EB8-410D-B7C6-D19BD2F59032");
            registeredMessageSmartCenterLargeView = IXVEVO.TouchSmart.Library.SCHelpers.AppNotifyMessages.RegisterWindowMessage("12B83DE1-AC57-4B7E-AB93-2AEC16E17DBE");

            // Setup that needs the HWND, the serializers and the watcher continues in
            // Window_SourceInitialized.
            window.SourceInitialized += new EventHandler(Window_SourceInitialized);
        }

        /// <summary>
        /// SourceInitialized is the first point where the window has an HWND. The handler removes
        /// itself so setup runs once, and Closed is subscribed here so teardown only follows a
        /// completed setup.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            window.Closed += new EventHandler(Window_Closed);
            window.SourceInitialized -= new EventHandler(Window_SourceInitialized);

            // Declare our serializer for handling
            // reading and writing SmartCenter Theme data as XML
            themeserializer = new System.Xml.Serialization.XmlSerializer(
                typeof(IXVEVO.TouchSmart.Library.SCHelpers.Theme));
            // Serializers for outgoing message and request files, used by OnMessage and OnRequest
            // on thread-pool threads.
            messageserializer = new System.Xml.Serialization.XmlSerializer(
                typeof(IXVEVO.TouchSmart.Library.SCHelpers.Message));
            requestserializer = new System.Xml.Serialization.XmlSerializer(
                typeof(IXVEVO.TouchSmart.Library.SCHelpers.Request));

            // WindowInteropHelper.Handle is valid once the source is initialized. AddHook makes
            // WndProc see each message before WPF's own processing, and setting handled to true
            // stops it there.
            windowHandle =
                (new System.Windows.Interop.WindowInteropHelper(window)).Handle;
            System.Windows.Interop.HwndSource hwndSource =
                System.Windows.Interop.HwndSource.FromHwnd(windowHandle);
            hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));

            // Check to ensure the proper local applicationdata
            // directory is present to contain the theme.xml file.
            string theme_folder =
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                System.IO.Path.DirectorySeparatorChar +
                "MellaDor" + System.IO.Path.DirectorySeparatorChar +
                "TouchSmart" + System.IO.Path.DirectorySeparatorChar +
                "SmartCenter 2.0" + System.IO.Path.DirectorySeparatorChar +
                "Themes";

            // The folder must exist before watcher.Path is assigned, because FileSystemWatcher
            // rejects a directory that does not exist.
            while (!System.IO.Directory.Exists(theme_folder))
                System.IO.Directory.CreateDirectory(theme_folder);

            // The watcher reports only last-write changes to Theme.xml in this folder and no
            // subfolders. Raising is enabled last, after the handler is attached, and its events
            // arrive on a worker thread.
            watcher = new System.IO.FileSystemWatcher();
            watcher.Path = theme_folder;
            watcher.IncludeSubdirectories = false;
            watcher.Filter = "Theme.xml";
            watcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
            watcher.Changed += new System.IO.FileSystemEventHandler(Watcher_Changed);
            watcher.EnableRaisingEvents = true;

            // To catch display setting changes
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            // Both resizing the window and changing display settings lead to OnPreLayoutChanged,
            // which recomputes the layout band.
            window.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);

            // Each default handler subscribes to the public event itself, so it runs alongside any
            // outside subscribers, in order of subscription.
            if ((flags & IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Touch) == IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Touch)
            {
                TouchEvent += new EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs>(SmartCenter_TouchEvent);
            }

            if ((flags & IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Theme) == IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Theme)
            {
                ThemeChanged += new EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs>(SmartCenter_ThemeChanged);
            }

            if ((flags & IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Dictionary) == IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Dictionary)
            {
                DictionaryChanged += new EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs>(SmartCenter_DictionaryChanged);
            }

            if ((flags & IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Layout) == IXVEVO.TouchSmart.Library.SCHelpers.ResourceEvents.Layout)
            {
                LayoutChanged += new EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs>(SmartCenter_LayoutChanged);
            }

            // Loads Theme.xml right away instead of waiting for the first write. The event
            // arguments are only forwarded, and `this` becomes the sender that theme handlers
            // receive.
            OnPreThemeChanged(this, new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Changed, string.Empty, string.Empty));
            // Plain EventArgs skips the Idle and Minimum checks, so only the ratio bands apply. If
            // the window has no actual size yet, the ratio is 0 and the state is Small.
            OnPreLayoutChanged(this, new EventArgs());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // But the window is only valid at 'loaded' state for alt tab hiding...
            Window window = sender as Window;
            // Uses the sender of the event rather than the window field, although both refer to
            // the window whose Loaded event was subscribed.
            IXVEVO.TouchSmart.Library.SCHelpers.WindowManipulation.HideFromAltTab(window);
        }

        /// <summary>
        /// Tears down what Window_SourceInitialized set up. DictionaryChanged and AppEvent
        /// subscribers are left attached.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            window.Closed -= new EventHandler(Window_Closed);

            EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs> layouthandler;
            // The null check is needed because an event with no subscribers is null.
            // GetInvocationList returns a snapshot, so removing handlers inside the loop does not
            // disturb the iteration.
            if ((LayoutChanged != null) && (LayoutChanged.GetInvocationList().Length > 0))
            {
                foreach (Delegate handler in LayoutChanged.GetInvocationList())
                {
                    layouthandler = (EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs>)handler;
                    // Every subscriber is removed, outside ones included, not just the default
                    // handler this class attached.
                    LayoutChanged -= layouthandler;
                }
            }

            EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs> themehandler;
            if ((ThemeChanged != null) && (ThemeChanged.GetInvocationList().Length > 0))
            {
                foreach (Delegate handler in ThemeChanged.GetInvocationList())
                {
                    themehandler = (EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs>)handler;
                    ThemeChanged -= themehandler;
                }
            }

            EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs> touchhandler;
            if ((TouchEvent != null) && (TouchEvent.GetInvocationList().Length > 0))
            {
                foreach (Delegate handler in TouchEvent.GetInvocationList())
                {
                    touchhandler = (EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs>)handler;
                    TouchEvent -= touchhandler;
                }
            }

            // Removing with new delegate instances works because delegate equality compares the
            // target and the method, not the delegate object.
            window.SizeChanged -= new SizeChangedEventHandler(Window_SizeChanged);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            watcher.Changed -= new System.IO.FileSystemEventHandler(Watcher_Changed);
            // Disposing stops the watcher, so no further Theme.xml notifications are marshalled to
            // a closed window.
            watcher.Dispose();

            System.Windows.Interop.HwndSource hwndSource = System.Windows.Interop.HwndSource.FromHwnd(windowHandle);
            // The hook is looked up again from the stored handle, and the equal WndProc delegate
            // removes the one added at source initialization.
            hwndSource.RemoveHook(new System.Windows.Interop.HwndSourceHook(WndProc));

            // Pairs with the InitializeLogFile call made in SmartCenterCreate.
            TRACE.CloseLogFile();
        }

        /// <summary>
        /// Registered message IDs from RegisterWindowMessage lie in the range 0xC000 to 0xFFFF, so
        /// the int casts in the comparisons stay positive. Matched custom messages are marked
        /// handled and return zero, while the end-session branches leave handled false.
        /// </summary>
        private IntPtr WndProc(IntPtr windowHandle, int message, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            if (traceSwitch.TraceVerbose)
                System.Diagnostics.Trace.WriteLine("WndProc msg: " + message);

            // Cleared first so that any message not matched below passes on to WPF and default
            // processing.
            handled = false;
            if (message == (int)registeredMessageLButtonDown)
            {
                // The raw wParam and lParam go into TouchEventArgs unchanged, and OnPreTouchEvent
                // then drops the event if the resulting touch equals the last one.
                OnPreTouchEvent(this, new IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.TouchState.Down, wideParam, longParam));
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == (int)registeredMessageLButtonUp)
            {
                OnPreTouchEvent(this, new IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.TouchState.Up, wideParam, longParam));
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == (int)registeredMessageMouseMove)
            {
                OnPreTouchEvent(this, new IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.TouchState.Move, wideParam, longParam));
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == (int)registeredMessageAppAttached)
            {
                // App notifications are not deduplicated, so every occurrence of these messages
                // updates Notification and raises AppEvent.
                OnPreAppEvent(this, new IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.AppNotification.AppAttached));
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == (int)registeredMessageMinimalResources)
            {
                OnPreAppEvent(this, new IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.AppNotification.MinimalResources));
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == (int)registeredMessageNormalResources)
            {
                OnPreAppEvent(this, new IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.AppNotification.NormalResources));
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == (int)registeredMessageSmartCenterHomeView)
            {
                OnPreAppEvent(this, new IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.AppNotification.SmartCenterHomeView));
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == (int)registeredMessageSmartCenterLargeView)
            {
                // Receiving the LargeMode message is only interested by SmartCenter
                // and LargeModeApps. As such, it is important to inform the receiver
                // whether or not they are supposed to pay attention to the view message.
                IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs e = new IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs(IXVEVO.TouchSmart.Library.SCHelpers.AppNotification.SmartCenterLargeView);
                // lParam carries the large window's handle. LargeMode is true only when it equals
                // this window's handle, so another window's handle still raises AppEvent but with
                // LargeMode false.
                e.LargeWindow = longParam;
                if (longParam.Equals(this.windowHandle))
                {
                    e.LargeMode = true;
                }
                else
                {
                    e.LargeMode = false;
                }
                OnPreAppEvent(this, e);
                handled = true;
                return IntPtr.Zero;
            }
            else if (message == IXVEVO.TouchSmart.Library.NativeMethods.TabletConstants.WM_TABLET_QUERYSYSTEMGESTURESTATUS)
            {
                // Disable flicks, press-and-hold and the forced touch UI
                handled = true;
                // Answers the tablet gesture-status query with the bitwise OR of three disable
                // flags, and handled was set above so WPF does not answer it too.
                return new IntPtr(
                    IXVEVO.TouchSmart.Library.NativeMethods.TabletConstants.TABLET_DISABLE_FLICKS
                    | IXVEVO.TouchSmart.Library.NativeMethods.TabletConstants.TABLET_DISABLE_PRESSANDHOLD
                    | IXVEVO.TouchSmart.Library.NativeMethods.TabletConstants.TABLET_DISABLE_TOUCHUIFORCEOFF
                );
            }
            else if (message == IXVEVO.TouchSmart.Library.NativeMethods.RestartManagerConstants.WM_QUERYENDSESSION)
            {
                // Make sure we can be restarted via Restart Manager
                if (traceSwitch.TraceInfo)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("lParam: 0x{0:x}", longParam));
                }
                // lParam is masked with ENDSESSION_CLOSEAPP. When that bit is set the hook returns
                // 1, and otherwise control falls to the final return of zero.
                if (((uint)longParam & IXVEVO.TouchSmart.Library.NativeMethods.RestartManagerConstants.ENDSESSION_CLOSEAPP) > 0)
                {
                    if (traceSwitch.TraceInfo)
                    {
                        string myName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                        System.Diagnostics.Trace.WriteLine(myName + ": WM_QUERYENDSESSION, ENDSESSION_CLOSEAPP");
                    }
                    return new IntPtr(1);
                }
            }
            else if (message == IXVEVO.TouchSmart.Library.NativeMethods.RestartManagerConstants.WM_ENDSESSION)
            {
                // Exit asap
                if (traceSwitch.TraceInfo)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("lParam: 0x{0:x}", longParam));
                }
                // The same mask test as the query branch. With the bit set, the application is
                // shut down, and handled stays false.
                if (((uint)longParam & IXVEVO.TouchSmart.Library.NativeMethods.RestartManagerConstants.ENDSESSION_CLOSEAPP) > 0)
                {
                    if (traceSwitch.TraceInfo)
                    {
                        string myName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                        System.Diagnostics.Trace.WriteLine(myName + ": WM_ENDSESSION, ENDSESSION_CLOSEAPP");
                    }
                    System.Windows.Application.Current.Shutdown();
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Notification is updated before OnAppEvent runs, so AppEvent subscribers and bindings
        /// observe the same value.
        /// </summary>
        private void OnPreAppEvent(object sender, IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs e)
        {
            Notification = e.Notification;
            OnAppEvent(sender, e);
        }

        /// <summary>
        /// Protected and virtual so a subclass can override raising. The null check covers the case
        /// of no subscribers.
        /// </summary>
        protected virtual void OnAppEvent(object sender, IXVEVO.TouchSmart.Library.SCHelpers.AppEventArgs e)
        {
            if (null != AppEvent)
                AppEvent.Invoke(sender, e);
        }

        /// <summary>
        /// When TouchClass.Equals reports the new touch equal to the cached one, for example
        /// repeated move messages with unchanged points, neither the property nor TouchEvent is
        /// updated.
        /// </summary>
        private void OnPreTouchEvent(object sender, IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs e)
        {
            // Check for touch change to save traffic over property-change events to controls
            if (!e.Touch.Equals(touchmessage))
            {
                // The property and the cache receive the same instance, so the next comparison is
                // against exactly what was published.
                Touch = e.Touch;
                touchmessage = e.Touch;
                OnTouchEvent(sender, e);
            }
        }

        protected virtual void OnTouchEvent(object sender, IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs e)
        {
            if (null != TouchEvent)
                TouchEvent.Invoke(sender, e);
        }

        /// <summary>
        /// Default touch handler, attached only with the Touch flag. It publishes window resources
        /// that XAML can reference by key.
        /// </summary>
        private void SmartCenter_TouchEvent(object sender, IXVEVO.TouchSmart.Library.SCHelpers.TouchEventArgs e)
        {
            Visibility visibility = System.Windows.Visibility.Collapsed;

            // Any state other than Idle shows the touch visuals, and Idle collapses them.
            if (e.Touch.State != IXVEVO.TouchSmart.Library.SCHelpers.TouchState.Idle)
            {
                visibility = System.Windows.Visibility.Visible;
            }

            // Default items to use the ones from the default framework
            window.Resources["TouchVisibility"] = visibility;
            window.Resources["TouchPoint1"] = e.Touch.FirstPoint;
            window.Resources["TouchPoint2"] = e.Touch.SecondPoint;
        }

        /// <summary>
        /// FileSystemWatcher raises on a worker thread, while theme handling sets dependency
        /// properties and resources owned by the UI thread. Invoke blocks the worker until
        /// OnPreThemeChanged finishes on the dispatcher.
        /// </summary>
        private void Watcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            // A watcher thread detected a change. We need to service the
            // UI because we will change properties and resources via the
            // ui dispatcher thread.

            window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new EventHandler<System.IO.FileSystemEventArgs>(OnPreThemeChanged), sender, e);
        }

        /// <summary>
        /// Rebuilds the theme from Theme.xml each time, including at startup. Each failure stage is
        /// caught separately, and whatever the args hold at that point is still compared with the
        /// last theme.
        /// </summary>
        private void OnPreThemeChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            // Load a fresh copy of the theme.xml file
            // into our .NET property-friendly container
            IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs eventargs = new IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs();

            string theme_file =
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                System.IO.Path.DirectorySeparatorChar +
                "MellaDor" + System.IO.Path.DirectorySeparatorChar +
                "TouchSmart" + System.IO.Path.DirectorySeparatorChar +
                "SmartCenter 2.0" + System.IO.Path.DirectorySeparatorChar +
                "Themes" + System.IO.Path.DirectorySeparatorChar +
                "Theme.xml";

            try
            {
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing. A missing file or folder surfaces as an IOException and is
                // caught by the outer handler.
                using (System.IO.StreamReader streamreader = new System.IO.StreamReader(System.IO.File.Open(theme_file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
                {

                    try
                    {
                        // XmlSerializer reports malformed XML as InvalidOperationException, which
                        // the middle catch handles.
                        IXVEVO.TouchSmart.Library.SCHelpers.Theme xmltheme = (IXVEVO.TouchSmart.Library.SCHelpers.Theme)themeserializer.Deserialize(streamreader);

                        try
                        {
                            // Convert from HTML color notation => .NET
                            eventargs.Theme.PrimaryForegroundColor =
                                (System.Windows.Media.Color)ColorConverter.ConvertFromString(xmltheme.PrimaryForegroundColor);
                            eventargs.Theme.PrimaryBackgroundColor =
                                (System.Windows.Media.Color)ColorConverter.ConvertFromString(xmltheme.PrimaryBackgroundColor);
                            eventargs.Theme.SecondaryForegroundColor =
                                (System.Windows.Media.Color)ColorConverter.ConvertFromString(xmltheme.SecondaryForegroundColor);
                            eventargs.Theme.SecondaryBackgroundColor =
                                (System.Windows.Media.Color)ColorConverter.ConvertFromString(xmltheme.SecondaryBackgroundColor);

                            // A missing picture element becomes an empty string, which
                            // BackgroundBrushFactory treats as having no picture.
                            if (xmltheme.BackgroundPicture == null)
                                eventargs.Theme.BackgroundPicturePath = System.String.Empty;
                            else
                                eventargs.Theme.BackgroundPicturePath = xmltheme.BackgroundPicture;

                            eventargs.Theme.Valid = true;
                        }
                        catch (System.FormatException)
                        {
                            // theme malformed, do nothing
                            // eventargs.Theme.Valid == false
                        }
                    }
                    catch (System.InvalidOperationException)
                    {
                        // theme file read errors, do nothing
                        // eventargs.Theme.Valid == false
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // file read errors means the file is not present
                // eventargs.Theme.Valid == false
            }

            // Always check and then propagate "delayed" events, usually to dependencyObjects
            // to reduce number of cross-thread events
            if (!eventargs.Theme.Equals(thememessage))
            {
                // Published only when ThemeClass.Equals finds a difference, so repeated writes of
                // an identical file do not raise events again. Theme and the cache share one
                // instance.
                Theme = eventargs.Theme;
                thememessage = eventargs.Theme;

                OnThemeChanged(sender, eventargs);

                // in special case, also propagate Dictionary
                OnDictionaryChanged(sender, eventargs);
            }
        }

        /// <summary>
        /// Protected and virtual so a subclass can override raising. The null check covers the case
        /// of no subscribers.
        /// </summary>
        protected virtual void OnThemeChanged(object sender, IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs e)
        {
            if (null != ThemeChanged)
                ThemeChanged.Invoke(sender, e);
        }

        protected virtual void OnDictionaryChanged(object sender, IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs e)
        {
            if (null != DictionaryChanged)
                DictionaryChanged.Invoke(sender, e);
        }

        /// <summary>
        /// The gradient runs from the Shade result at the center to the primary background color at
        /// the edge. A non-empty path replaces it with an image brush, unless building the image
        /// throws.
        /// </summary>
        private Brush BackgroundBrushFactory(string backgroundPicturePath, Color primaryBackgroundColor, Color primaryForegroundColor)
        {
            Brush bgbrush =
                new RadialGradientBrush(
                    IXVEVO.TouchSmart.Library.SCHelpers.ColorUtilities.Shade(primaryBackgroundColor, primaryForegroundColor, 117),
                    primaryBackgroundColor
                );

            // The path is a relative or an absolute Uri. If constructing the image throws, the radial
            // gradient is kept as the brush.
            if (backgroundPicturePath != string.Empty)
            {
                try
                {
                    ImageBrush imagebrush = new ImageBrush();
                    // UriKind.RelativeOrAbsolute accepts both a full path and a relative one. A
                    // failure here leaves bgbrush as the gradient.
                    imagebrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(backgroundPicturePath, System.UriKind.RelativeOrAbsolute));
                    bgbrush = imagebrush;
                }
                catch
                {
                    // image missing on disk or malformed, keep the gradient brush
                }
            }

            return bgbrush;
        }

        /// <summary>
        /// Default theme handler, attached only with the Theme flag. Colors are structs, so each
        /// resource receives its own copy.
        /// </summary>
        private void SmartCenter_ThemeChanged(object sender, IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs e)
        {
            // Use distinct object instances to make developer life easier (no cloning when assigning values)

            // Default items to use the ones from the new theme
            window.Resources["PrimaryForegroundColor"] = e.Theme.PrimaryForegroundColor;
            window.Resources["PrimaryBackgroundColor"] = e.Theme.PrimaryBackgroundColor;
            window.Resources["SecondaryForegroundColor"] = e.Theme.SecondaryForegroundColor;
            window.Resources["SecondaryBackgroundColor"] = e.Theme.SecondaryBackgroundColor;
            // The raw path string is published unchanged, and it is empty when the theme had no
            // picture.
            window.Resources["BackgroundPicture"] = e.Theme.BackgroundPicturePath;
            
            Brush bgbrush = BackgroundBrushFactory(e.Theme.BackgroundPicturePath, e.Theme.PrimaryBackgroundColor, e.Theme.PrimaryForegroundColor);
            
            // The same brush instance is stored in the window resources and in the BackgroundBrush
            // property.
            window.Resources["BackgroundBrush"] = bgbrush;
            BackgroundBrush = bgbrush;
        }

        /// <summary>
        /// Attached only with the Dictionary flag. Works on Application.Current resources, so it
        /// affects the whole application rather than this window alone.
        /// </summary>
        private void SmartCenter_DictionaryChanged(object sender, IXVEVO.TouchSmart.Library.SCHelpers.ThemeChangedArgs e)
        {
            IXVEVO.TouchSmart.Library.SCHelpers.ColorUtilities.ToHSL(e.Theme.SecondaryBackgroundColor);

            // The new dictionary holds only the marker key "ThemeDictionaryMerged". BeginInit and
            // EndInit bracket its initialization.
            System.Windows.ResourceDictionary resourcedictionary = new System.Windows.ResourceDictionary();

            resourcedictionary.BeginInit();
            resourcedictionary["ThemeDictionaryMerged"] = true;
            resourcedictionary.EndInit();

            int index = -1;
            // Finds the first merged dictionary carrying the marker, so repeated theme changes
            // replace it in place instead of appending another one each time.
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                if (Application.Current.Resources.MergedDictionaries[i].Contains("ThemeDictionaryMerged"))
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                Application.Current.Resources.MergedDictionaries[index] = resourcedictionary;
            }
            else
            {
                // No marked dictionary exists yet, which is the case on the first theme push, so
                // it is appended at the end and has the highest lookup priority among merged
                // dictionaries.
                Application.Current.Resources.MergedDictionaries.Add(resourcedictionary);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both resize sources pass their own EventArgs. Only the SizeChangedEventArgs from
            // this path enables the Idle and Minimum checks.
            OnPreLayoutChanged(sender, e);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            OnPreLayoutChanged(sender, e);
        }
        
        /// <summary>
        /// Classifies the window against the primary screen, both measured in device-independent
        /// units, then compares the result with the cached layout and publishes only a change.
        /// </summary>
        private void OnPreLayoutChanged(object sender, System.EventArgs e)
        {
            IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs eventargs = new IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs();

            // Ratio of the window's largest side to the primary screen's largest side
            double sizeRatio = Math.Max(window.ActualWidth, window.ActualHeight)
                / Math.Max(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);

            // Example on a 1920 by 1080 screen, where the divisor is 1920: 1800 gives 0.9375,
            // Large; 1500 gives 0.78125, WideInteractive; 1000 gives 0.52, Medium; 500 gives 0.26,
            // Small. A ratio of exactly 0.90 is WideInteractive, and exactly 0.30 is Small.
            if (sizeRatio > 0.90)
            {
                eventargs.Layout.State = IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Large;
                eventargs.Layout.Valid = true;
            }
            else if (sizeRatio <= 0.30)
            {
                eventargs.Layout.State = IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Small;
                eventargs.Layout.Valid = true;
            }
            else if (sizeRatio > 0.30 && sizeRatio <= 0.68295)
            {
                eventargs.Layout.State = IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Medium;
                eventargs.Layout.Valid = true;
            }
            else
            {
                eventargs.Layout.State = IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.WideInteractive;
                eventargs.Layout.Valid = true;
            }

            // Additional set of states based on specialized SizeChangedEventArgs
            if (e.GetType() == typeof(System.Windows.SizeChangedEventArgs))
            {
                System.Windows.SizeChangedEventArgs sizechangedevent =
                    e as System.Windows.SizeChangedEventArgs;

                // A window resized to almost nothing is idle
                if ((sizechangedevent.NewSize.Height < 3) && (sizechangedevent.NewSize.Width < 3))
                {
                    eventargs.Layout.State = IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Idle;
                    eventargs.Layout.Valid = true;
                }

                if ((sizechangedevent.NewSize.Width >= 3) && (sizechangedevent.NewSize.Height >= 3) &&
                    (sizechangedevent.NewSize.Width <= 10) && (sizechangedevent.NewSize.Height <= 10))
                {
                    eventargs.Layout.State = IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Minimum;
                    eventargs.Layout.Valid = true;
                }
            }
            
            // always check and then propagate "delayed" events, usually to dependencyObjects
            // to reduce number of cross-thread events
            if (!eventargs.Layout.Equals(layoutmessage))
            {
                // The dependency property takes only the state, while the cache keeps the whole
                // LayoutClass for the next Equals comparison.
                Layout = eventargs.Layout.State;
                layoutmessage = eventargs.Layout;

                OnLayoutChanged(sender, eventargs);
            }
        }

        /// <summary>
        /// Protected and virtual so a subclass can override raising. The null check covers the case
        /// of no subscribers.
        /// </summary>
        protected virtual void OnLayoutChanged(object sender, IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs e)
        {
            if (null != LayoutChanged)
                LayoutChanged.Invoke(sender, e);
        }

        /// <summary>
        /// Default layout handler, attached only with the Layout flag. It publishes one visibility
        /// resource per band plus two mode flags.
        /// </summary>
        private void SmartCenter_LayoutChanged(object sender, IXVEVO.TouchSmart.Library.SCHelpers.LayoutChangedArgs e)
        {
            // Defaults to the medium layout
            Visibility smallVisibility = System.Windows.Visibility.Collapsed;
            Visibility mediumVisibility = System.Windows.Visibility.Visible;
            Visibility wideInteractiveVisibility = System.Windows.Visibility.Collapsed;
            Visibility largeVisibility = System.Windows.Visibility.Collapsed;

            // Idle and Minimum match none of these branches, so they keep the Medium defaults. An
            // Idle layout therefore shows the medium visuals with IdleMode true.
            if (e.Layout.State == IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Small)
            {
                smallVisibility = System.Windows.Visibility.Visible;
                mediumVisibility = System.Windows.Visibility.Collapsed;
            }
            else if (e.Layout.State == IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Large)
            {
                mediumVisibility = System.Windows.Visibility.Collapsed;
                largeVisibility = System.Windows.Visibility.Visible;
            }
            else if (e.Layout.State == IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.WideInteractive)
            {
                mediumVisibility = System.Windows.Visibility.Collapsed;
                wideInteractiveVisibility = System.Windows.Visibility.Visible;
            }

            // Default items to use the ones from the default framework
            window.Resources["LayoutVisibilitySmall"] = smallVisibility;
            window.Resources["LayoutVisibilityMedium"] = mediumVisibility;
            window.Resources["LayoutVisibilityWideInteractive"] = wideInteractiveVisibility;
            window.Resources["LayoutVisibilityLarge"] = largeVisibility;

            bool idlemode = false;
            bool minmode = false;

            // The states are exclusive, so at most one of IdleMode and MinimumMode ends up true.
            if (e.Layout.State == IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Idle)
            {
                idlemode = true;
            }
            if (e.Layout.State == IXVEVO.TouchSmart.Library.SCHelpers.LayoutState.Minimum)
            {
                minmode = true;
            }

            // Default items to use the ones from the default framework
            window.Resources["IdleMode"] = idlemode;
            window.Resources["MinimumMode"] = minmode;
        }

        /// <summary>
        /// Runs on a thread-pool thread through Message. It creates the Messages folder if needed,
        /// picks an unused file name, and writes the message as UTF-16 XML.
        /// </summary>
        private void OnMessage(object sender, IXVEVO.TouchSmart.Library.SCHelpers.MessageEventArgs e)
        {
            string messages_folder =
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                System.IO.Path.DirectorySeparatorChar +
                "MellaDor" + System.IO.Path.DirectorySeparatorChar +
                "TouchSmart" + System.IO.Path.DirectorySeparatorChar +
                "SmartCenter 2.0" + System.IO.Path.DirectorySeparatorChar +
                "Messages";

            while (!System.IO.Directory.Exists(messages_folder))
                System.IO.Directory.CreateDirectory(messages_folder);

            string messages_file =
                messages_folder + System.IO.Path.DirectorySeparatorChar;

            // Generate a random file path instead of using a single
            // file for all the possible messages obtained on the file system
            string random_file =
                messages_file +
                System.IO.Path.GetRandomFileName();
            // GetRandomFileName yields a name like "abcd1234.xyz". Its extension is dropped and
            // ".xml" appended, giving "abcd1234.xml", and the loop draws again while that file
            // exists.
            string messages_xml =
                messages_file +
                System.IO.Path.GetFileNameWithoutExtension(random_file) +
                ".xml";

            while (System.IO.File.Exists(messages_xml))
            {
                random_file =
                    messages_file +
                    System.IO.Path.GetRandomFileName();
                messages_xml =
                    messages_file +
                    System.IO.Path.GetFileNameWithoutExtension(random_file) +
                    ".xml";
            }

            try
            {
                // append is false, so the named file is created or overwritten. IOException from
                // opening or writing drops the message without a report.
                using (System.IO.StreamWriter streamwriter =
                    new System.IO.StreamWriter(messages_xml, false, System.Text.Encoding.Unicode))
                {
                    // Only Expiration, Icon, Title and Text are copied into the serializable
                    // Message.
                    IXVEVO.TouchSmart.Library.SCHelpers.Message xml = new IXVEVO.TouchSmart.Library.SCHelpers.Message();
                    xml.Expiration = e.Message.Expiration;
                    xml.Icon = e.Message.Icon;
                    xml.Title = e.Message.Title;
                    xml.Text = e.Message.Text;

                    try
                    {
                        messageserializer.Serialize(streamwriter, xml);
                    }
                    catch (System.InvalidOperationException)
                    {
                        // ignore the message
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // ignore the message
            }
        }

        /// <summary>
        /// Returns at once, and the file is written on a thread-pool thread. Two calls in a row may
        /// finish in either order.
        /// </summary>
        public void Message(object sender, IXVEVO.TouchSmart.Library.SCHelpers.MessageEventArgs e)
        {
            EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.MessageEventArgs> handler_OnMessage =
                new EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.MessageEventArgs>(OnMessage);
            // The delegate itself is passed as the async state so the callback can call EndInvoke
            // on that same delegate.
            handler_OnMessage.BeginInvoke(sender, e, new AsyncCallback(MessageCallback), handler_OnMessage);
        }

        /// <summary>
        /// EndInvoke completes the asynchronous call. Any exception not caught inside OnMessage is
        /// rethrown here, on the callback's thread.
        /// </summary>
        static void MessageCallback(IAsyncResult ar)
        {
            EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.MessageEventArgs> xhandler = (EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.MessageEventArgs>)ar.AsyncState;
            xhandler.EndInvoke(ar);
        }

        /// <summary>
        /// The same folder, naming and UTF-16 writing scheme as OnMessage, but in the Requests
        /// folder and copying only Action.
        /// </summary>
        private void OnRequest(object sender, IXVEVO.TouchSmart.Library.SCHelpers.RequestEventArgs e)
        {
            string requests_folder =
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                System.IO.Path.DirectorySeparatorChar +
                "MellaDor" + System.IO.Path.DirectorySeparatorChar +
                "TouchSmart" + System.IO.Path.DirectorySeparatorChar +
                "SmartCenter 2.0" + System.IO.Path.DirectorySeparatorChar +
                "Requests";

            while (!System.IO.Directory.Exists(requests_folder))
                System.IO.Directory.CreateDirectory(requests_folder);

            string requests_file =
                requests_folder + System.IO.Path.DirectorySeparatorChar;

            // Generate a random file path instead of using a single
            // file for all the possible messages obtained on the file system
            string random_file =
                requests_file +
                System.IO.Path.GetRandomFileName();
            string requests_xml =
                requests_file +
                System.IO.Path.GetFileNameWithoutExtension(random_file) +
                ".xml";

            while (System.IO.File.Exists(requests_xml))
            {
                random_file =
                    requests_file +
                    System.IO.Path.GetRandomFileName();
                requests_xml =
                    requests_file +
                    System.IO.Path.GetFileNameWithoutExtension(random_file) +
                    ".xml";
            }

            try
            {
                using (System.IO.StreamWriter streamwriter =
                    new System.IO.StreamWriter(requests_xml, false, System.Text.Encoding.Unicode))
                {
                    IXVEVO.TouchSmart.Library.SCHelpers.Request xml = new IXVEVO.TouchSmart.Library.SCHelpers.Request();
                    // RequestEventArgs exposes its payload through a property named Message, and
                    // only Action is taken from it.
                    xml.Action = e.Message.Action;

                    try
                    {
                        requestserializer.Serialize(streamwriter, xml);
                    }
                    catch (System.InvalidOperationException)
                    {
                        // ignore the message
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // ignore the message
            }
        }

        /// <summary>
        /// Returns at once, and the request file is written on a thread-pool thread by OnRequest.
        /// </summary>
        public void Request(object sender, IXVEVO.TouchSmart.Library.SCHelpers.RequestEventArgs e)
        {
            EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.RequestEventArgs> handler_OnRequest =
                new EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.RequestEventArgs>(OnRequest);
            handler_OnRequest.BeginInvoke(sender, e, new AsyncCallback(RequestCallback), handler_OnRequest);
        }

        /// <summary>
        /// EndInvoke completes the asynchronous call. Any exception not caught inside OnRequest is
        /// rethrown here, on the callback's thread.
        /// </summary>
        static void RequestCallback(IAsyncResult ar)
        {
            EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.RequestEventArgs> xhandler = (EventHandler<IXVEVO.TouchSmart.Library.SCHelpers.RequestEventArgs>)ar.AsyncState;
            xhandler.EndInvoke(ar);
        }
    }
}
