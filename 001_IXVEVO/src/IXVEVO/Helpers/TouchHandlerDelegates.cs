/*
 * Declares handler signatures for touch down, up, move, pan, rotate and zoom, each taking the
 * sender and its own event-args type.
 */
namespace IXVEVO.Helpers
{
    public delegate void TouchDownDelegate(object sender, TouchDownEventArgs e);
    public delegate void TouchUpDelegate(object sender, TouchUpEventArgs e);
    public delegate void TouchMoveDelegate(object sender, TouchMoveEventArgs e);
    public delegate void TouchPanDelegate(object sender, TouchPanEventArgs e);
    public delegate void TouchRotateDelegate(object sender, TouchRotateEventArgs e);
    public delegate void TouchZoomDelegate(object sender, TouchZoomEventArgs e);
}
