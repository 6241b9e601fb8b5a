/*
 * Appends an exception's type and stack trace, stamped with the current time, to a text log under
 * the local application data folder, and creates the folder and file when they are absent. Before
 * appending, it drops older text so the log starts at the first entry dated two days ago. The
 * whole file is read and rewritten on every call, the exception message is not written, and any
 * exception raised inside is swallowed.
 */
using System;
using System.IO;
using System.Text;

namespace MivoNo.UserControls.WPF.Print.Exception_Handling
{
	internal static class ExceptionLogger
	{
		private static string strLogPathName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\TouchSmartData\\Log\\TouchSmartPrintLog.txt";

		private static string strDirectoryPathName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\TouchSmartData\\Log";

		public static void AppendToLog(Exception excep)
		{
			try
			{
				string entry = "Application Name:Integrated Printing Application\n Exception Type:" + excep.GetType().ToString() + "\n" + excep.StackTrace;
				if (!Directory.Exists(strDirectoryPathName))
				{
					Directory.CreateDirectory(strDirectoryPathName);
				}
				StringBuilder stringBuilder = new StringBuilder();
				if (!File.Exists(strLogPathName))
				{
					File.Create(strLogPathName).Close();
				}
				else
				{
					StreamReader streamReader = new StreamReader(strLogPathName);
					if (streamReader != null)
					{
						stringBuilder.Append(streamReader.ReadToEnd());
						// Dates are matched as MM/dd/yyyy text. If no entry from exactly two days
						// ago exists, IndexOf returns -1 and nothing is trimmed; at index 0 there
						// is nothing before the match to remove.
						int twoDaysAgoIndex = stringBuilder.ToString().IndexOf(DateTime.Now.AddDays(-2.0).ToString("MM/dd/yyyy"));
						if (twoDaysAgoIndex > 0)
						{
							stringBuilder.Remove(0, twoDaysAgoIndex);
						}
					}
					streamReader.Close();
					streamReader.Dispose();
				}
				stringBuilder.Append(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + Environment.NewLine);
				stringBuilder.Append(entry + Environment.NewLine);
				stringBuilder.Append("---------------------------------------------------------------------------------------------------" + Environment.NewLine);
				File.WriteAllText(strLogPathName, stringBuilder.ToString());
			}
			catch
			{
			}
		}
	}
}
