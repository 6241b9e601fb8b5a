/*
 * Turns a print queue status into a user-facing error message, looked up by key in the
 * application's resources, so the text comes from whatever resource dictionaries are loaded. Many
 * statuses share one of four keys. Statuses that describe normal operation (None, Printing,
 * Processing, Waiting, WarmingUp, TonerLow, PowerSave) return an empty string.
 */
using System.Windows;
using System.Printing;

namespace MivoNo.UserControls.WPF.Print.Exception_Handling
{
    internal static class ExceptionHandler
    {
        #region Methods

        #region GetLocalizedPrintQueueStatusMessage

        /// <summary>
        /// Gets Status Message Translated to the currentUI Culture.
        /// </summary>
        /// <param name="PrintStatus">Printer Status.</param>
        public static string GetLocalizedPrintQueueStatusMessage(System.Printing.PrintQueueStatus PrintStatus)
        {
            // Stays empty for each case that breaks without assigning it, so an empty result means
            // there is no message to show.
            string _message = string.Empty;

            // PrintQueueStatus is a flags enum, and each case label matches one exact value. A
            // combined status such as PaperJam | Offline matches no case and falls to default,
            // which returns ERR_PrinterProblem rather than the paper message.
            switch (PrintStatus)
            {
                case PrintQueueStatus.Busy:
                    // FindResource searches the application's resources and throws if the key is
                    // not found. Application.Current must exist when this runs.
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.DoorOpen:
                    _message = Application.Current.FindResource("ERR_PrinterProblem").ToString();
                    break;
                case PrintQueueStatus.Error:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.IOActive:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.Initializing:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.ManualFeed:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                // None means no condition is reported, so the message stays empty.
                case PrintQueueStatus.None:
                    break;
                // NoToner has its own key, so its text can differ from the generic printer-problem
                // message.
                case PrintQueueStatus.NoToner:
                    _message = Application.Current.FindResource("ERR_PrinterTonnerProblem").ToString();
                    break;
                case PrintQueueStatus.NotAvailable:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.Offline:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.OutOfMemory:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.OutputBinFull:
                    _message = Application.Current.FindResource("ERR_PrinterProblem").ToString();
                    break;
                case PrintQueueStatus.PagePunt:
                    _message = Application.Current.FindResource("ERR_PrinterProblem").ToString();
                    break;
                case PrintQueueStatus.PaperJam:
                    _message = Application.Current.FindResource("ERR_PrinterPaperProblem").ToString();
                    break;
                case PrintQueueStatus.PaperOut:
                    _message = Application.Current.FindResource("ERR_PrinterPaperProblem").ToString();
                    break;
                case PrintQueueStatus.PaperProblem:
                    _message = Application.Current.FindResource("ERR_PrinterPaperProblem").ToString();
                    break;
                case PrintQueueStatus.Paused:
                    _message = Application.Current.FindResource("ERR_PrinterNotAvailable").ToString();
                    break;
                case PrintQueueStatus.PendingDeletion:
                    _message = Application.Current.FindResource("ERR_PrinterProblem").ToString();
                    break;
                // Printing, Processing, Waiting and WarmingUp are normal activity and produce no
                // message.
                case PrintQueueStatus.Printing:
                    break;
                case PrintQueueStatus.Processing:
                    break;
                case PrintQueueStatus.Waiting:
                    break;
                case PrintQueueStatus.WarmingUp:
                    break;
                case PrintQueueStatus.ServerUnknown:
                    _message = Application.Current.FindResource("ERR_PrinterProblem").ToString();
                    break;
                // Low toner produces no message here, unlike NoToner above.
                case PrintQueueStatus.TonerLow:
                    break;
                case PrintQueueStatus.UserIntervention:
                    _message = Application.Current.FindResource("ERR_PrinterProblem").ToString();
                    break;
                case PrintQueueStatus.PowerSave:
                    break;
                // Any value not listed above, including combinations of flags, gets the generic
                // printer-problem message.
                default:
                    _message = Application.Current.FindResource("ERR_PrinterProblem").ToString();
                    break;
            }

            // For example, PaperOut returns the ERR_PrinterPaperProblem text, Busy returns the
            // ERR_PrinterNotAvailable text, and PowerSave returns an empty string.
            return _message;
        }

        #endregion
        #endregion

    }
}
