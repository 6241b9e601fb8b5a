/*
 * Declares internal enumerations for print content kinds, print failure reasons, scale direction,
 * paper orientation and printing applications. Several end with a None or Unsupported member, and
 * orientation starts with Auto.
 */
namespace MivoNo.UserControls.WPF.Print.Enumerations
{
    internal enum PrintContentEnum
    {
        Visual,
        FlowDocument,
        ImageSource,
        UIElement,
        Uri,
        Unsupported
    }

    internal enum PrintExceptionsEnum
    {
        InvalidPrintQueueStatus,
        InvalidPrintTicketStatus,
        InvalidPrintContent
    }

    internal enum ScaleDirectionEnum
    {
        Horizontal,
        Vertical,
        Both, 
        None
    }

    internal enum PaperOrientationEnum
    {
        Auto,
        Landscape,
        Portrait
    }

    internal enum PrintApplicationEnum
    {
        Calendar,
        Notes,
        RecipeBox,
        None
    }
}
