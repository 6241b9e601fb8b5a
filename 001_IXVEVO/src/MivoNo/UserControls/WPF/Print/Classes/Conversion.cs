using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using MivoNo.UserControls.WPF.Print.BusinessObjects;

namespace MivoNo.UserControls.WPF.Print.Classes
{
	/// <summary>
	/// Assists in conversion of data between different data types.
	/// </summary>
	internal static class Conversion
	{
		#region Internal Functions

		/// <summary>
		/// Converts enum to collection of strings.
		/// </summary>
		/// <typeparam name="T">The type of the enum.</typeparam>
		/// <returns>The converted collection of strings.</returns>
		internal static ObservableCollection<string> ConvertEnumToCollectionOfStrings<T>()
		{
			// The list is built by looking up names for the values 0, 1, 2 and so on, so it
			// matches the enum's names only when its values run from zero without gaps.
			return GetGenericCollectionOfStrings<T>();
		}

		/// <summary>
		/// Gets generic collection of strings.
		/// </summary>
		/// <typeparam name="T">The type of enum.</typeparam>
		/// <returns>The collection of strings.</returns>
		private static ObservableCollection<string> GetGenericCollectionOfStrings<T>()
		{
			ObservableCollection<string> items = new ObservableCollection<string>();
			Array enumNames = Enum.GetNames(typeof(T));
			int counter = 0;

			if (enumNames != null)
			{
				foreach (string current in enumNames)
				{
                    // A missing value yields a null entry rather than a skipped one, and the list
                    // always has as many entries as the enum has names.
                    items.Add(Enum.GetName(typeof(T), counter));
					counter++;
				}
			}

			return items;
		}

		/// <summary>
		/// Converts enum to collection of TEE.
		/// </summary>
		/// <typeparam name="T">The type of the enum.</typeparam>
		/// <returns>The converted collection.</returns>
		internal static ObservableCollection<T> ConvertEnumToCollectionOfTee<T>()
		{
			return GetGenericCollectionOfTee<T>();
		}

		/// <summary>
		/// Gets generic collection of TEE.
		/// </summary>
		private static ObservableCollection<T> GetGenericCollectionOfTee<T>()
		{
			ObservableCollection<T> items = new ObservableCollection<T>();
			// Enum.GetValues returns the values in ascending unsigned order, so the collection
			// follows that order, not declaration order.
			Array enumValues = Enum.GetValues(typeof(T));
			int counter = 0;

			if (enumValues != null)
			{
				foreach (T current in enumValues)
				{
					items.Add(current);
					counter++;
				}
			}

			return items;
		}

		/// <summary>
		/// Converts to printing preference data.
		/// </summary>
		/// <param name="preferences">The preferences.</param>
		/// <param name="applicationId">The application ID.</param>
		/// <param name="applicationName">Name of the application.</param>
		internal static PrintingPreferencesData ConvertToPrintingPreferenceData(PrintingPreferences preferences, string applicationId, string applicationName)
		{
			PrintingPreferencesData preferenceData = new PrintingPreferencesData();
			
			preferenceData.ApplicationId = applicationId;
            preferenceData.ApplicationName = applicationName;

            // Preferences.Printer must be set; a null printer throws here before any other field
            // is filled.
            preferenceData.Printer = preferences.Printer.FullName.ToString();
            preferenceData.Orientation = preferences.PrintOrientation.ToString();
            preferenceData.Finishing = preferences.Duplexing.ToString();
            preferenceData.PrintCopies = Convert.ToString(preferences.PrintCopies);

            // Unlike the fields below, this checks the nullable name directly, so a size without a
            // name is stored as Unknown.
            if (preferences.PaperMediaSize.PageMediaSizeName != null)
            {
                preferenceData.PaperMediaSize = preferences.PaperMediaSize.PageMediaSizeName.Value.ToString();
            }
            else
            {
                preferenceData.PaperMediaSize = PageMediaSizeName.Unknown.ToString();
            }

            // Enum values of zero or below count as unset and get a default, so a real member
            // whose value is zero is also replaced by the default.
            if (preferences.InputTray > 0)
            {
                preferenceData.PaperSource = preferences.InputTray.ToString();
            }
            else
            {
                preferenceData.PaperSource = InputBin.AutoSelect.ToString();
            }

            if (preferences.PrintQuality > 0)
            {
                preferenceData.PrintQuality = preferences.PrintQuality.ToString();
            }
            else
            {
                preferenceData.PrintQuality = OutputQuality.Normal.ToString();
            }

            if (preferences.PaperMediaType > 0)
            {
                preferenceData.PaperType = preferences.PaperMediaType.ToString();
            }
            else
            {
                preferenceData.PaperType = PageMediaType.Plain.ToString();                
            }

			return preferenceData;
		}

		/// <summary>
		/// Converts the print setting data to a PrintingPreferences object.
		/// </summary>
		/// <returns> The converted PrintingPreferences object.</returns>
		internal static PrintingPreferences ConvertToPrintingPreference()
		{
			// Reads what is currently selected in the shared print support state; an index of -1
			// means nothing is selected.
			NativePrintSupport nativePrintSupport = NativePrintSupport.Instance;
			PrintingPreferences printingPreferences = new PrintingPreferences();

            printingPreferences.PrintCopies = nativePrintSupport.CopiesToBePrinted;
            if ( (nativePrintSupport.NativePrintersCollection != null) && (nativePrintSupport.SelectedPrinterIndex != -1 ) )
            {
                printingPreferences.Printer = nativePrintSupport.NativePrintersCollection.ElementAt(nativePrintSupport.SelectedPrinterIndex);
            }
            printingPreferences.PaperMediaSize = nativePrintSupport.SelectedPageMediaSize;
            
            if (nativePrintSupport.InputTrayCollection.Count > 0 && nativePrintSupport.SelectedInputBinIndex != -1)
            {
                printingPreferences.InputTray = nativePrintSupport.InputTrayCollection.ElementAtOrDefault(nativePrintSupport.SelectedInputBinIndex);
            }
            if (nativePrintSupport.PageMediaTypeCollection.Count > 0 && nativePrintSupport.SelectedPageMediaTypeIndex != -1)
            {
                printingPreferences.PaperMediaType = nativePrintSupport.PageMediaTypeCollection.ElementAtOrDefault(nativePrintSupport.SelectedPageMediaTypeIndex);
            }

            if (nativePrintSupport.PrintQualityCollection.Count > 0 && nativePrintSupport.SelectedPrintQualityIndex != -1)
            {
                printingPreferences.PrintQuality = nativePrintSupport.PrintQualityCollection.ElementAtOrDefault(nativePrintSupport.SelectedPrintQualityIndex);
            }

            // In duplex mode the binding edge follows orientation: portrait binds on the long
            // edge, landscape on the short edge. If neither flag is set, both properties keep their
            // defaults.
            if (nativePrintSupport.IsPrintingDuplex)
            {
                if (nativePrintSupport.IsOrientationPortrait)
                {
                    printingPreferences.PrintOrientation = PageOrientation.Portrait;
                    printingPreferences.Duplexing = Duplexing.TwoSidedLongEdge;
                }
                else if (nativePrintSupport.IsOrientationLandscape)
                {
                    printingPreferences.PrintOrientation = PageOrientation.Landscape;
                    printingPreferences.Duplexing = Duplexing.TwoSidedShortEdge;
                }
            }
            else
            {
                if (nativePrintSupport.IsOrientationLandscape)
                {
                    printingPreferences.PrintOrientation = PageOrientation.Landscape;
                }
                else if (nativePrintSupport.IsOrientationPortrait)
                {
                    printingPreferences.PrintOrientation = PageOrientation.Portrait;
                }
                
                // Single-sided printing always ends as OneSided, even when no orientation flag is
                // set.
                printingPreferences.Duplexing = Duplexing.OneSided;
            }

            return printingPreferences;
		}

		/// <summary>
		/// Converts to xml element.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <param name="preferences">The preferences data.</param>
		/// <returns> Returns XML element. </returns>
		internal static XmlElement ConvertToXmlElement(ref XmlDocument xmlDocument, PrintingPreferencesData preferences)
		{
			// The element is created in the given document but not appended to it; the caller
			// attaches it. Child order below sets the order in the saved file.
			XmlElement xmlApplicationRoot = xmlDocument.CreateElement("Application");
			xmlApplicationRoot.SetAttribute("Id", preferences.ApplicationId);
			xmlApplicationRoot.SetAttribute("Name", preferences.ApplicationName);

			XmlElement xmlElementPrinter = xmlDocument.CreateElement("Printer");
            xmlElementPrinter.InnerText = preferences.Printer;

			XmlElement xmlElementPaperSize = xmlDocument.CreateElement("PaperSize");
            xmlElementPaperSize.InnerText = preferences.PaperMediaSize;

			XmlElement xmlElementPrintQuality = xmlDocument.CreateElement("PrintQuality");
            xmlElementPrintQuality.InnerText = preferences.PrintQuality;
			
			XmlElement xmlElementPrintCopies = xmlDocument.CreateElement("PrintCopies");
			xmlElementPrintCopies.InnerText = preferences.PrintCopies.ToString();

			XmlElement xmlElementPaperSource = xmlDocument.CreateElement("PaperSource");
            xmlElementPaperSource.InnerText = preferences.PaperSource;

			XmlElement xmlElementPaperType = xmlDocument.CreateElement("PaperType");
            xmlElementPaperType.InnerText = preferences.PaperType;

			XmlElement xmlElementOrientation = xmlDocument.CreateElement("Orientation");
            xmlElementOrientation.InnerText = preferences.Orientation;

			XmlElement xmlElementFinishing = xmlDocument.CreateElement("Finishing");
            xmlElementFinishing.InnerText = preferences.Finishing;

			xmlApplicationRoot.AppendChild(xmlElementPrinter);
			xmlApplicationRoot.AppendChild(xmlElementPaperSize);
			xmlApplicationRoot.AppendChild(xmlElementPrintQuality);
			xmlApplicationRoot.AppendChild(xmlElementPrintCopies);
			xmlApplicationRoot.AppendChild(xmlElementPaperSource);
			xmlApplicationRoot.AppendChild(xmlElementPaperType);
			xmlApplicationRoot.AppendChild(xmlElementOrientation);
			xmlApplicationRoot.AppendChild(xmlElementFinishing);

			return xmlApplicationRoot;
		}

        /// <summary>
        /// Converts to printing preferences.
        /// </summary>
        /// <param name="preferencesData">The preferences data.</param>
		internal static PrintingPreferences ConvertToPrintingPreferences(PrintingPreferencesData preferencesData)
		{
			// Null input returns null. Otherwise every enum field that fails Enum.IsDefined falls
			// back to a fixed default rather than throwing.
			PrintingPreferences preferences = null;

			if (preferencesData != null)
			{
				preferences = new PrintingPreferences();

                //set input tray
                if (Enum.IsDefined(typeof(InputBin), preferencesData.PaperSource))
                {
                    // Enum.IsDefined matches names case-sensitively, so the case-insensitive parse
                    // only runs on names already matched exactly. A stored "autoselect" falls back
                    // to the default.
                    preferences.InputTray = (InputBin)Enum.Parse(typeof(InputBin), preferencesData.PaperSource, true);
                }
                else
                {
                    preferences.InputTray = InputBin.AutoSelect;
                }

                //set duplexing
                if ( Enum.IsDefined(typeof(Duplexing), preferencesData.Finishing) )
                {
                    preferences.Duplexing = (Duplexing)Enum.Parse(typeof(Duplexing), preferencesData.Finishing, true);
                }
                else
                {
                    preferences.Duplexing = Duplexing.OneSided;
                }

                //set print orientation
                if (Enum.IsDefined(typeof(PageOrientation), preferencesData.Orientation))
                {
                    preferences.PrintOrientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), preferencesData.Orientation, true);
                }
                else
                {
                    preferences.PrintOrientation = PageOrientation.Portrait;
                }

                //set page media type
                if (Enum.IsDefined(typeof(PageMediaType), preferencesData.PaperType))
                {
                    preferences.PaperMediaType = (PageMediaType)Enum.Parse(typeof(PageMediaType), preferencesData.PaperType, true);
                }
                else
                {
                    preferences.PaperMediaType = PageMediaType.Plain;
                }

                //set print quality
                if (Enum.IsDefined(typeof(OutputQuality), preferencesData.PrintQuality))
                {
                    preferences.PrintQuality = (OutputQuality)Enum.Parse(typeof(OutputQuality), preferencesData.PrintQuality, true);
                }
                else
                {
                    preferences.PrintQuality = OutputQuality.Normal;
                }

                //set printer
                PrinterLayer printerLayer = PrinterLayer.Instance;
                // The printer is resolved first because the paper size lookup depends on it.
                preferences.Printer = printerLayer.GetPrinterByName(preferencesData.Printer);

                //set paper media size
                preferences.PaperMediaSize = printerLayer.GetPageMediaSize(preferences.Printer, preferencesData.PaperMediaSize);

                //set print copies count
                preferences.PrintCopies = Convert.ToInt32(preferencesData.PrintCopies);
			}

			return preferences;
		}

		/// <summary>
		/// Converts the xml element to printing preference data.
		/// </summary>
		/// <param name="rawData">The raw data.</param>
		/// <returns>Returns the converted data.</returns>
		internal static PrintingPreferencesData ConvertToPrintingPreferencesData(XmlElement rawData)
		{
			PrintingPreferencesData preferencesData = null;

			if (rawData != null)
			{
				preferencesData = new PrintingPreferencesData();

                preferencesData.ApplicationId = rawData.GetAttribute("Id");
                preferencesData.ApplicationName = rawData.GetAttribute("Name");

				// Every child element must be present; a missing one makes SelectSingleNode return
				// null, and reading InnerText then throws NullReferenceException.
				XmlElement xmlElementPrinter = (XmlElement)rawData.SelectSingleNode("Printer");
                preferencesData.Printer = xmlElementPrinter.InnerText;

				XmlElement xmlElementPaperSize = (XmlElement)rawData.SelectSingleNode("PaperSize");
                preferencesData.PaperMediaSize = xmlElementPaperSize.InnerText;

				XmlElement xmlElementPrintQuality = (XmlElement)rawData.SelectSingleNode("PrintQuality");
                preferencesData.PrintQuality = xmlElementPrintQuality.InnerText;

				XmlElement xmlElementPrintCopies = (XmlElement)rawData.SelectSingleNode("PrintCopies");
				preferencesData.PrintCopies = xmlElementPrintCopies.InnerText;

				XmlElement xmlElementPaperSource = (XmlElement)rawData.SelectSingleNode("PaperSource");
                preferencesData.PaperSource = xmlElementPaperSource.InnerText;

				XmlElement xmlElementPaperType = (XmlElement)rawData.SelectSingleNode("PaperType");
                preferencesData.PaperType = xmlElementPaperType.InnerText;

				XmlElement xmlElementOrientation = (XmlElement)rawData.SelectSingleNode("Orientation");
                preferencesData.Orientation = xmlElementOrientation.InnerText;

				XmlElement xmlElementFinishing = (XmlElement)rawData.SelectSingleNode("Finishing");
                preferencesData.Finishing = xmlElementFinishing.InnerText;
			}

			return preferencesData;
		}

		/// <summary>
		/// Converts to observable collection of strings.
		/// </summary>
		/// <param name="readOnlyCollection">The read only collection.</param>
		internal static ObservableCollection<T> ConvertToObservableCollectionOfStrings<T>(ReadOnlyCollection<T> readOnlyCollection)
		{
			ObservableCollection<T> converted = new ObservableCollection<T>();

			foreach (T current in readOnlyCollection)
			{
				converted.Add(current);
			}

			return converted;
		}

        /// <summary>
        /// Converts to page media size string.
        /// </summary>
        /// <param name="pageMediaSize">Size of the page media.</param>
        internal static string ConvertToPageMediaSizeString(PageMediaSize pageMediaSize, List<PageMediaSize> northAmericanPaperSizes)
        {
            // Units come from the current culture's region, but North American sizes in the list
            // always use inches.
            RegionInfo currentRegionInfo = new RegionInfo(CultureInfo.CurrentCulture.LCID);
            string convertedValue = string.Empty;
            double heightDivisor = 0.0, widthDivisor = 0.0;
            string dimensionUnitString = string.Empty;

            //In case of international markets, the dimensions should be mentioned in millimeters
            if (currentRegionInfo.IsMetric)
            {
                // Page sizes are in 1/96-inch units, so 96 per inch and about 3.779 per millimetre
                // (96 / 25.4). For example, A4 at 793.7 x 1122.5 shows as 210 x 297 mm.
                heightDivisor = 3.779;
                widthDivisor = 3.779;
                dimensionUnitString = System.Windows.Application.Current.FindResource("str_Millimeter").ToString();
            }
            //In all other cases, the dimensions should be mentioned in 'inches'
            else
            {
                heightDivisor = 96;
                widthDivisor = 96;
                dimensionUnitString = System.Windows.Application.Current.FindResource("str_Inches").ToString();
            }

            //However if the paper is a North American paper size, then the dimension should be mentioned 'inches'.
            foreach (PageMediaSize supportedPaperSize in northAmericanPaperSizes)
            {   
                //Compare the paper size names in upper case; a custom size without a name matches none.
                if ( supportedPaperSize.PageMediaSizeName.ToString().ToUpperInvariant() == pageMediaSize.PageMediaSizeName.ToString().ToUpperInvariant() )
                {
                    heightDivisor = 96;
                    widthDivisor = 96;
                    dimensionUnitString = System.Windows.Application.Current.FindResource("str_Inches").ToString();
                    break;
                }                    
            }
            
            // Both divisors are always set to nonzero values above, so this condition always
            // holds.
            if (heightDivisor != 0 && widthDivisor != 0)
            {
                if (pageMediaSize.Height != null && pageMediaSize.Width != null)
                {
                    double heightValue = (double)pageMediaSize.Height;
                    double widthValue = (double)pageMediaSize.Width;

                    // Rounds to one decimal with banker's rounding, so US Letter at 816 x 1056
                    // shows as 8.5 x 11 inches.
                    double height = Math.Round(heightValue / heightDivisor, 1, MidpointRounding.ToEven);
                    double width = Math.Round(widthValue / widthDivisor, 1, MidpointRounding.ToEven);

                    // Returns an empty string when either dimension is missing; otherwise a text
                    // like "(8.5 x 11 mm)" using the localized unit.
                    convertedValue = "(" + convertedValue + width.ToString() + " x " + height.ToString() + " " + dimensionUnitString + ")";
                }
            }

            return convertedValue;
        }

		/// <summary>
		/// Converts to print ticket.
		/// </summary>
		/// <param name="printTicket">The print ticket.</param>
		internal static PrintTicket ConvertToPrintTicket(PrintTicket printTicket)
		{
			NativePrintSupport nativePrintSupport = NativePrintSupport.Instance;
			
			// Each setting is copied only when a list exists and an entry is selected, so
			// unselected settings keep what the incoming ticket already had.
			if (nativePrintSupport.CopiesCollection.Count > 0 && nativePrintSupport.SelectedCopyCountIndex != -1)
			{
				printTicket.CopyCount = nativePrintSupport.CopiesCollection.ElementAtOrDefault(nativePrintSupport.SelectedCopyCountIndex);
			}

			if (nativePrintSupport.InputTrayCollection.Count > 0 && nativePrintSupport.SelectedInputBinIndex != -1)
			{
				printTicket.InputBin = nativePrintSupport.InputTrayCollection.ElementAtOrDefault(nativePrintSupport.SelectedInputBinIndex);
			}

			if (nativePrintSupport.PrintQualityCollection.Count > 0 && nativePrintSupport.SelectedPrintQualityIndex != -1)
			{
				printTicket.OutputQuality = nativePrintSupport.PrintQualityCollection.ElementAtOrDefault(nativePrintSupport.SelectedPrintQualityIndex);
			}

			if (nativePrintSupport.PageMediaSizeCollection.Count > 0 && nativePrintSupport.SelectedPageMediaSizeIndex != -1)
			{
				printTicket.PageMediaSize = nativePrintSupport.PageMediaSizeCollection.ElementAtOrDefault(nativePrintSupport.SelectedPageMediaSizeIndex);
			}

			if (nativePrintSupport.PageMediaTypeCollection.Count > 0 && nativePrintSupport.SelectedPageMediaTypeIndex != -1)
			{
				printTicket.PageMediaType = nativePrintSupport.PageMediaTypeCollection.ElementAtOrDefault(nativePrintSupport.SelectedPageMediaTypeIndex);
			}

			// Orientation is always overwritten, and portrait is used whenever the landscape flag
			// is off.
			printTicket.PageOrientation = nativePrintSupport.IsOrientationLandscape ? PageOrientation.Landscape : PageOrientation.Portrait;
			// Two-sided binds as NativePrintSupport.IsOrientationPortrait does: portrait on the long
			// edge, landscape on the short edge.
			printTicket.Duplexing = !nativePrintSupport.IsPrintingDuplex ? Duplexing.OneSided
				: nativePrintSupport.IsOrientationPortrait ? Duplexing.TwoSidedLongEdge : Duplexing.TwoSidedShortEdge;

			return printTicket;
		}

		/// <summary>
		/// Converts to bitmap image.
		/// </summary>
		/// <param name="uri">The URI.</param>
		internal static BitmapImage ConvertToBitmapImage(Uri uri)
		{
			BitmapImage imageConverted = new BitmapImage();

			imageConverted.BeginInit();

			// OnLoad reads the whole image during EndInit, so the source is not held open after
			// this returns.
			imageConverted.CacheOption = BitmapCacheOption.OnLoad;
			imageConverted.UriSource = uri;

			imageConverted.EndInit();

			return imageConverted;
		}

		/// <summary>
		/// Converts to bitmap image.
		/// </summary>
		/// <param name="imageSource">The image source.</param>
		internal static BitmapImage ConvertToBitmapImage(ImageSource imageSource)
		{
			// The image is re-encoded as BMP and decoded again, giving a new BitmapImage at the
			// source's size in device-independent units. Anything that is not a BitmapSource makes
			// the cast yield null, and frame creation then fails.
			MemoryStream memStream = new MemoryStream();

			//Convert the ImageSource to MemoryStream
			BitmapEncoder encoder = new BmpBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(imageSource as BitmapSource));
			encoder.Save(memStream);

			//Convert the MemoryStream to BitmapImage
			MemoryStream movDataStream = new MemoryStream(memStream.ToArray());

			BitmapImage imageConverted = new BitmapImage();

			imageConverted.BeginInit();
			imageConverted.CacheOption = BitmapCacheOption.OnLoad;
			imageConverted.StreamSource = movDataStream;
			// Decode size follows the source's DIP size rounded to whole pixels, so an image with
			// a DPI other than 96 is rescaled to that pixel count.
			imageConverted.DecodePixelWidth = Convert.ToInt32(imageSource.Width);
			imageConverted.DecodePixelHeight = Convert.ToInt32(imageSource.Height);
			imageConverted.EndInit();

			return imageConverted;
		}

        /// <summary>
        /// Converts to XmlElement.
        /// </summary>
        /// <param name="xmlDocument">The XmlDocument.</param>
        /// <param name="preferredPapersizes">The List of PageMediaSize that needs to be converted to XmlElement.</param>
        internal static XmlElement ConvertToXmlElement(ref XmlDocument xmlDocument,List<PageMediaSize> preferredPapersizes)
        {
            //Create an xml element as the root node 
            //which would consist all the PaperSize nodes
            XmlElement preferredSizesRoot = xmlDocument.CreateElement("PreferredPaperSizes");
            // Every size needs a name, width and height; a null Value throws while the XML is
            // being built.
            foreach (PageMediaSize paperSize in preferredPapersizes)
            {
                //Create an attribute node for the paper size's name.
                XmlAttribute attrName = xmlDocument.CreateAttribute("Name");
                attrName.Value = ((PageMediaSizeName)paperSize.PageMediaSizeName).ToString();

                //Create an attribute node for the paper size's width.
                XmlAttribute attrWidth = xmlDocument.CreateAttribute("Width");
                attrWidth.Value = paperSize.Width.Value.ToString(CultureInfo.InvariantCulture);

                //Create an attribute node for the paper size's height.
                XmlAttribute attrHeight = xmlDocument.CreateAttribute("Height");
                attrHeight.Value = paperSize.Height.Value.ToString(CultureInfo.InvariantCulture);

                //Create an xml element for the paper size
                XmlElement paperSizeElement = xmlDocument.CreateElement("PaperSize");
                //Append the attributes created-off above.
                paperSizeElement.Attributes.Append(attrName);
                paperSizeElement.Attributes.Append(attrWidth);
                paperSizeElement.Attributes.Append(attrHeight);
                
                //Append the paper size xml element to the root node.
                preferredSizesRoot.AppendChild(paperSizeElement);
            }

            return preferredSizesRoot;
        }

		/// <summary>
		/// Converts to bitmap image properties.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <param name="widthDIP">The width DIP.</param>
		/// <param name="heightDIP">The height DIP.</param>
		/// <param name="dpiHorizontal">The dpi horizontal.</param>
		/// <param name="dpiVertical">The dpi vertical.</param>
		internal static void ConvertToBitmapImageProperties(Uri uri, out double widthDIP, out double heightDIP, out double dpiHorizontal, out double dpiVertical)
		{
			BitmapImage bitmapImage = ConvertToBitmapImage(uri);

			// These are pixel counts, not device-independent units; they are equal only at 96 DPI.
			widthDIP = bitmapImage.PixelWidth;
			heightDIP = bitmapImage.PixelHeight;

			dpiHorizontal = bitmapImage.DpiX;
			dpiVertical = bitmapImage.DpiY;
		}

		/// <summary>
		/// Converts to print queue status.
		/// </summary>
		/// <param name="printStatus">The print status.</param>
		internal static PrintQueueStatus ConvertToPrintQueueStatus(string printStatus)
		{
			PrintQueueStatus convertedStatus = PrintQueueStatus.None;
			
			// Same exact-case name check as above; anything else, including combined flag names,
			// returns None.
			if (Enum.IsDefined(typeof(PrintQueueStatus), printStatus))
			{
				convertedStatus = (PrintQueueStatus)Enum.Parse(typeof(PrintQueueStatus), printStatus, true);
			}

			return convertedStatus;
		}

		#endregion Internal Functions
	}
}
