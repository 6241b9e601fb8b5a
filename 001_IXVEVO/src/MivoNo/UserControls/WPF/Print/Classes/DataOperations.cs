/*
 * Keeps printing preferences and paper-size lists in one XML file under the common application
 * data folder, and serves them to callers through one in-memory XmlDocument. Initialize must run
 * first: it loads the file, or builds and saves a fresh one with a DataRoot root holding the
 * built-in preferred sizes and the North American table, then loads it back. Per-application
 * settings are Application elements under DataRoot, matched on both Id and Name, and each write
 * saves the whole document. The paper-size readers rebuild and save a missing section before
 * reading it, then parse each PaperSize entry into a PageMediaSize.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Printing;
using System.Windows;
using MivoNo.UserControls.WPF.Print.BusinessObjects;

namespace MivoNo.UserControls.WPF.Print.Classes
{
	/// <summary>
	/// Each instance holds its own document, and every save writes that whole document over the
	/// same file, so the last instance to save decides the file's content.
	/// </summary>
	internal class DataOperations
	{
		#region MEMBERS
		private static string dataFileLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TouchSmartData\\Smart Printing\\Data\\XML";
		private static string dataFileName = "PrintingPreferences.xml";
		private XmlDocument xmlDocument;
		/// <summary>
		/// Built once from the two static fields, ending in \XML\PrintingPreferences.xml; every
		/// load, save and delete goes through this one path.
		/// </summary>
		private string dataLocationFullPath = dataFileLocation + Path.DirectorySeparatorChar + dataFileName;

		#endregion

		#region PAPER SIZES
		/// <summary>
		/// Written into a new file, and written again whenever the PreferredPaperSizes section is
		/// missing; Letter here is 8.5 * 96 by 11 * 96, that is 816 by 1056.
		/// </summary>
		List<PageMediaSize> preferredPaperSizeCollection = new List<PageMediaSize>()
        {            
            new PageMediaSize(PageMediaSizeName.NorthAmerica4x6,4 * 96,6 * 96),
            new PageMediaSize(PageMediaSizeName.NorthAmerica5x7, 5 * 96, 7 * 96),
            new PageMediaSize(PageMediaSizeName.ISOA4, 793.7007874015748, 1122.5196850393702),        
            new PageMediaSize(PageMediaSizeName.NorthAmericaLetter,8.5 * 96, 11 * 96),            
           
        };

		/// <summary>
		/// Each entry is a name, a width and a height joined by "#$#", split apart when the North
		/// American section is built; the Letter entry's 816 and 1056 equal the values the
		/// preferred list gives for Letter.
		/// </summary>
		List<string> northAmericanPaperSizeCollection = new List<string>()
        {
            "NorthAmericaLetter#$#816#$#1056",
            "NorthAmericaLetterExtra#$#912#$#1152",
            "NorthAmericaLetterPlus#$#816#$#1218.14173228346",
            "NorthAmericaLetterRotated#$#1056#$#816",
            "NorthAmericaLegal#$#816#$#1344",
            "NorthAmericaLegalExtra#$#912#$#1440",
            "NorthAmericaTabloid#$#1056#$#1632",
            "NorthAmericaTabloidExtra#$#1123#$#1728",
            "NorthAmericaExecutive#$#695.811023622047#$#1008",
            "NorthAmericaStatement#$#528#$#816",
            "NorthAmericaQuarto#$#812.59842519685#$#1039.37007874016",
            "NorthAmericaNote#$#816#$#1056",
            "NorthAmericaSuperA#$#857.952755905512#$#1345.51181102362",
            "NorthAmericaSuperB#$#1152.75590551181#$#1840.62992125984",
            "NorthAmerica4x6#$#384#$#576",
            "NorthAmerica4x8#$#384#$#768",
            "NorthAmerica5x7#$#480#$#672",
            "NorthAmerica8x10#$#768#$#960",
            "NorthAmerica9x11#$#864#$#1056",
            "NorthAmerica10x12#$#960#$#1152",
            "NorthAmerica10x11#$#960#$#1056",
            "NorthAmerica10x14#$#960#$#1344",
            "NorthAmerica11x17#$#1056#$#1632",
            "NorthAmerica14x17#$#1344#$#1632",
            "NorthAmericaCSheet#$#1632#$#2112",
            "NorthAmericaDSheet#$#2112#$#3264",
            "NorthAmericaESheet#$#3264#$#4224",
            "NorthAmericaNumber9Envelope#$#371.905511811024#$#851.905511811024",
            "NorthAmericaNumber10Envelope#$#395.716535433071#$#912",
            "NorthAmericaNumber10EnvelopeRotated#$#912#$#395.716535433071",
            "NorthAmericaNumber11Envelope#$#432#$#995.905511811024",
            "NorthAmericaNumber12Envelope#$#455.811023622047#$#1056",
            "NorthAmericaNumber14Envelope#$#480#$#1104",
            "NorthAmericaMonarchEnvelope#$#371.905511811024#$#720",
            "NorthAmericaPersonalEnvelope#$#347.716535433071#$#624",
            "NorthAmericaGermanStandardFanfold#$#816#$#1152",
            "NorthAmericaGermanLegalFanfold#$#816#$#1248",
            "NorthAmericaArchitectureESheet#$#3456#$#4608",
            "NorthAmericaArchitectureDSheet#$#2304#$#3456",
            "NorthAmericaArchitectureCSheet#$#1728#$#2304",
            "NorthAmericaArchitectureBSheet#$#1152#$#1728",
            "NorthAmericaArchitectureASheet#$#864#$#1152"
        };
		#endregion

		#region CONSTRUCTOR
		public DataOperations()
		{
		}

		#endregion

		#region MEMBER FUNCTIONS

		/// <summary>
		/// The paper-size readers use xmlDocument without a null check, so this has to run before
		/// any of them.
		/// </summary>
		internal void Initialize()
		{
			// CreateFreshXML adds a declaration and a root to this same document, so it has to
			// start empty.
			xmlDocument = new XmlDocument();

			if (File.Exists(dataLocationFullPath))
			{
				try
				{
					LoadXML();
				}
				catch (Exception ex)
				{
					// Any failed load leaves an empty document with no root; for errors other than
					// XmlException it stays that way, so writes are skipped,
					// GetPreferredPaperSizes returns the built-in list and
					// GetNorthAmericaPaperSizes returns an empty one.
					xmlDocument = new XmlDocument();
					if (ex is XmlException)
					{
						// This may have happened because the data file got corrupt earlier.
						// Deleting and recreating it will solve the problem.
						File.Delete(dataLocationFullPath);
						CreateFreshXML();
						LoadXML();
					}
				}
			}
			else
			{
				// A missing file gets the default content, saved first and then read back, so the
				// document in memory matches the one on disk.
				CreateFreshXML();
				LoadXML();
			}
		}


		/// <summary>
		/// Builds into the current xmlDocument field and saves it; callers reset the field to a new
		/// document first, because a document may have only one root element.
		/// </summary>
		private void CreateFreshXML()
		{
			if (!Directory.Exists(dataFileLocation))
			{
				Directory.CreateDirectory(dataFileLocation);
			}

			XmlDeclaration xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", "yes");

			XmlElement root = xmlDocument.CreateElement("DataRoot");
			root.SetAttribute("Version", "1.0");
			xmlDocument.AppendChild(xmldecl);
			xmlDocument.AppendChild(root);

			// Both sections are created through the same document that owns root, which
			// AppendChild requires.
			XmlElement preferredPaperSizeElement = Conversion.ConvertToXmlElement(ref xmlDocument, preferredPaperSizeCollection);
			XmlElement northAmericanPaperSizeElement = GetXmlElementForNorthAmericanPaperSizes(ref xmlDocument);

			root.AppendChild(preferredPaperSizeElement);
			root.AppendChild(northAmericanPaperSizeElement);

			xmlDocument.Save(dataLocationFullPath);
		}

		/// <summary>
		/// Takes the document by ref only to create nodes and does not attach the result, so the
		/// caller picks where it goes. "NorthAmerica4x6#$#384#$#576" becomes a PaperSize with Name
		/// NorthAmerica4x6, Width 384 and Height 576, kept as text without parsing.
		/// </summary>
		private XmlElement GetXmlElementForNorthAmericanPaperSizes(ref XmlDocument xmlDocument)
		{
			XmlElement paperSizesElement = xmlDocument.CreateElement("NorthAmericanPaperSizes");
			foreach (string paperSizeDetails in northAmericanPaperSizeCollection)
			{
				string[] detailsCollection = paperSizeDetails.Split(new string[] { "#$#" }, StringSplitOptions.None);

				XmlAttribute nameAttribute = xmlDocument.CreateAttribute("Name");
				nameAttribute.Value = detailsCollection[0];

				XmlAttribute widthAttribute = xmlDocument.CreateAttribute("Width");
				widthAttribute.Value = detailsCollection[1];

				XmlAttribute heightAttribute = xmlDocument.CreateAttribute("Height");
				heightAttribute.Value = detailsCollection[2];

				XmlElement paperSizeElement = xmlDocument.CreateElement("PaperSize");
				paperSizeElement.Attributes.Append(nameAttribute);
				paperSizeElement.Attributes.Append(widthAttribute);
				paperSizeElement.Attributes.Append(heightAttribute);

				paperSizesElement.AppendChild(paperSizeElement);

			}

			return paperSizesElement;
		}

		/// <summary>
		/// Replaces xmlDocument with a new XmlDataDocument before loading, so if Load throws, the
		/// field is left holding that new, empty document.
		/// </summary>
		private void LoadXML()
		{
			XmlTextReader reader = new XmlTextReader(dataLocationFullPath);
			// With no resolver, external DTDs and entities named in the file are not fetched.
			reader.XmlResolver = null;
			try
			{
				xmlDocument = new XmlDataDocument();
				xmlDocument.Load(reader);
			}
			finally
			{
				// Closing in finally releases the file even when parsing fails, so Initialize can
				// delete it straight afterwards.
				reader.Close();
			}
		}

		/// <summary>
		/// The new element is built before the old one is looked up; a match is replaced where it
		/// stands, keeping its position, otherwise the element is added at the end of DataRoot.
		/// </summary>
		internal void WriteApplicationPrintSetting(PrintingPreferencesData preferences, string applicationId, string applicationName)
		{
			XmlElement elementToWrite = Conversion.ConvertToXmlElement(ref xmlDocument, preferences);
			XmlElement oldElement = GetXMLElementByApplicationAttributes(applicationId, applicationName);

			if ((xmlDocument != null) && (xmlDocument.DocumentElement != null))
			{
				if (oldElement != null)
				{
					xmlDocument.DocumentElement.ReplaceChild(elementToWrite, oldElement);
				}
				else
				{
					xmlDocument.DocumentElement.AppendChild(elementToWrite);
				}

				// Saves the whole document on every write; nothing is written when the document
				// has no root.
				xmlDocument.Save(dataLocationFullPath);
			}
		}

		internal PrintingPreferencesData ReadApplicationPrintSetting(string applicationId, string applicationName)
		{
			// When no Application element matches, null is what goes to the converter.
			XmlElement settingToRead = GetXMLElementByApplicationAttributes(applicationId, applicationName);
			return (Conversion.ConvertToPrintingPreferencesData(settingToRead));
		}

		/// <summary>
		/// Returns the first Application child of DataRoot whose Id and Name both match. A null
		/// argument is compared as an empty string, but an element lacking either attribute never
		/// matches, even then.
		/// </summary>
		private XmlElement GetXMLElementByApplicationAttributes(string applicationId, string applicationName)
		{
			if ((xmlDocument != null) && (xmlDocument.DocumentElement != null))
			{
				foreach (XmlNode applicationNode in xmlDocument.DocumentElement.SelectNodes("/DataRoot/Application"))
				{
					XmlElement applicationElement = applicationNode as XmlElement;
					if ((applicationElement != null)
						&& applicationElement.HasAttribute("Id") && (applicationElement.GetAttribute("Id") == (applicationId ?? string.Empty))
						&& applicationElement.HasAttribute("Name") && (applicationElement.GetAttribute("Name") == (applicationName ?? string.Empty)))
					{
						return applicationElement;
					}
				}
			}

			return null;
		}

		internal List<PageMediaSize> GetPreferredPaperSizes()
		{
			List<PageMediaSize> paperSizeCollection = new List<PageMediaSize>();
			
			// A document left without a root by a failed load gives the built-in list.
			if (xmlDocument.DocumentElement == null)
			{
				return new List<PageMediaSize>(preferredPaperSizeCollection);
			}
			// The XPath is absolute, so it finds the section from the document root whatever node
			// it runs on.
			XmlElement preferredPaperSizesElement = (xmlDocument.DocumentElement.SelectSingleNode("/DataRoot/PreferredPaperSizes") as XmlElement);
			if (preferredPaperSizesElement != null)
			{
				XmlNodeList paperSizeList = preferredPaperSizesElement.SelectNodes("/DataRoot/PreferredPaperSizes/PaperSize");
				paperSizeCollection = GetPaperSizes(paperSizeList);
			}
			else
			{
				// A missing section is rebuilt from the built-in list and saved, then read back
				// through the same lookup, so the result is parsed exactly as a stored section
				// would be.
				XmlElement preferredPaperSizeElement = Conversion.ConvertToXmlElement(ref xmlDocument, preferredPaperSizeCollection);
				xmlDocument.DocumentElement.AppendChild(preferredPaperSizeElement);
				xmlDocument.Save(dataLocationFullPath);

				preferredPaperSizesElement = (xmlDocument.DocumentElement.SelectSingleNode("/DataRoot/PreferredPaperSizes") as XmlElement);
				if (preferredPaperSizesElement != null)
				{
					XmlNodeList paperSizeList = preferredPaperSizesElement.SelectNodes("/DataRoot/PreferredPaperSizes/PaperSize");
					paperSizeCollection =  GetPaperSizes(paperSizeList);
				}
			}

			return paperSizeCollection;
		}

		internal List<PageMediaSize> GetNorthAmericaPaperSizes()
		{
			List<PageMediaSize> paperSizeCollection = new List<PageMediaSize>();
			// Unlike the preferred list, a rootless document gives an empty list here, not the
			// built-in table.
			if (xmlDocument.DocumentElement == null)
			{
				return paperSizeCollection;
			}

			XmlElement northAmericanPaperSizesElement = (xmlDocument.DocumentElement.SelectSingleNode("/DataRoot/NorthAmericanPaperSizes") as XmlElement);
			if (northAmericanPaperSizesElement != null)
			{
				XmlNodeList paperSizeList = northAmericanPaperSizesElement.SelectNodes("/DataRoot/NorthAmericanPaperSizes/PaperSize");
				paperSizeCollection = GetPaperSizes(paperSizeList);
			}
			else
			{
				// Same rebuild, save and reread path as GetPreferredPaperSizes, using the built-in
				// North American table.
				XmlElement northAmericanPaperSizeElement = GetXmlElementForNorthAmericanPaperSizes(ref xmlDocument);
				xmlDocument.DocumentElement.AppendChild(northAmericanPaperSizeElement);
				xmlDocument.Save(dataLocationFullPath);

				northAmericanPaperSizesElement = (xmlDocument.DocumentElement.SelectSingleNode("/DataRoot/NorthAmericanPaperSizes") as XmlElement);
				if (northAmericanPaperSizesElement != null)
				{
					XmlNodeList paperSizeList = northAmericanPaperSizesElement.SelectNodes("/DataRoot/NorthAmericanPaperSizes/PaperSize");
					paperSizeCollection = GetPaperSizes(paperSizeList);
				}
			}

			return paperSizeCollection;
		}

		/// <summary>
		/// Entries with non-numeric or non-positive sizes, or names that are not PageMediaSizeName
		/// values, are skipped one by one without failing the whole list. Numbers are stored with
		/// a dot, whatever the current culture.
		/// </summary>
		private List<PageMediaSize> GetPaperSizes(XmlNodeList paperSizeList)
		{
			List<PageMediaSize> paperSizeCollection = new List<PageMediaSize>();
			if (paperSizeList != null)
			{
				foreach (XmlElement paperSizeElement in paperSizeList)
				{
					try
					{
						string paperName = paperSizeElement.GetAttribute("Name");
						string paperWidth = paperSizeElement.GetAttribute("Width");
						string paperHeight = paperSizeElement.GetAttribute("Height");

						// A missing attribute reads as an empty string, which fails to convert and
						// drops that entry; "384" gives 384.0.
						double width = Convert.ToDouble(paperWidth, CultureInfo.InvariantCulture);
						double height = Convert.ToDouble(paperHeight, CultureInfo.InvariantCulture);
						if ((width <= 0) || (height <= 0))
						{
							continue;
						}

						// Parsing ignores case, so "northamerica4x6" still gives NorthAmerica4x6;
						// a name matching no value throws and drops the entry.
						PageMediaSizeName paperType = (PageMediaSizeName)Enum.Parse(typeof(PageMediaSizeName), paperName, true);
						PageMediaSize paperSize = new PageMediaSize(paperType, width, height);

						paperSizeCollection.Add(paperSize);
					}
					catch (Exception)
					{ }
				}
			}

			return paperSizeCollection;

		}

		#endregion


	}
}
