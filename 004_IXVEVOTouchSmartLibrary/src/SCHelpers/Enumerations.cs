using System;

namespace IXVEVO.TouchSmart.Library.SCHelpers
{
    /// <summary>
    /// The resources for which a SmartCenter subscribes its built-in handlers, one bit each.
    /// </summary>
    [Flags]
    public enum ResourceEvents
    {
        None = 0,
        Touch = 1,
        Theme = 2,
        Dictionary = 4,
        Layout = 8,
        All = Touch | Theme | Dictionary | Layout
    }

    /// <summary>
    /// The window sizes that the SmartCenter derives, and the layouts of the canvas program.
    /// </summary>
    public enum LayoutState
    {
        Idle,
        Minimum,
        Small,
        Medium,
        WideInteractive,
        Large,
        ImageEditLayout,
        ThumbnailPrintLayout,
        Invisible
    }

    public enum TouchState
    {
        Idle,
        Down,
        Up,
        Move
    }

    /// <summary>
    /// The shell's notifications to an application, each announced by a registered window message.
    /// </summary>
    public enum AppNotification
    {
        AppAttached,
        MinimalResources,
        NormalResources,
        SmartCenterHomeView,
        SmartCenterLargeView
    }
}
