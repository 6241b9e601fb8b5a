/*
 * Holds one set of print settings, each kept as a plain string, along with the name and id of the
 * application they belong to. Every property reads or writes only its own backing field, with no
 * validation or conversion, so any string, including null or empty, is stored exactly as given.
 * The names differ in places: Orientation uses _printOrientation, PaperMediaSize uses _paperSize
 * and PrintQuality uses _quality.
 */
using System;

namespace MivoNo.UserControls.WPF.Print.BusinessObjects
{
	internal class PrintingPreferencesData : IEquatable<PrintingPreferencesData>
	{
		private string _applicationName;

		private string _applicationId;

		private string _printer;

		private string _printOrientation;

		private string _paperSize;

		private string _paperSource;

		private string _quality;

		private string _paperType;

		private string _finishing;

		/// <summary>
		/// The copy count is stored as text rather than a number, so any code that needs it as a
		/// number must parse it itself.
		/// </summary>
		private string _printCopies;

		public string ApplicationName
		{
			get
			{
				return _applicationName;
			}
			set
			{
				_applicationName = value;
			}
		}

		public string ApplicationId
		{
			get
			{
				return _applicationId;
			}
			set
			{
				_applicationId = value;
			}
		}

		public string Printer
		{
			get
			{
				return _printer;
			}
			set
			{
				_printer = value;
			}
		}

		public string Orientation
		{
			get
			{
				return _printOrientation;
			}
			set
			{
				_printOrientation = value;
			}
		}

		public string PaperMediaSize
		{
			get
			{
				return _paperSize;
			}
			set
			{
				_paperSize = value;
			}
		}

		public string PaperSource
		{
			get
			{
				return _paperSource;
			}
			set
			{
				_paperSource = value;
			}
		}

		public string PrintQuality
		{
			get
			{
				return _quality;
			}
			set
			{
				_quality = value;
			}
		}

		public string PaperType
		{
			get
			{
				return _paperType;
			}
			set
			{
				_paperType = value;
			}
		}

		public string Finishing
		{
			get
			{
				return _finishing;
			}
			set
			{
				_finishing = value;
			}
		}

		public string PrintCopies
		{
			get
			{
				return _printCopies;
			}
			set
			{
				_printCopies = value;
			}
		}

		/// <summary>
		/// Throws NotSupportedException for any argument, including null, so code that compares two
		/// preference sets has to compare their properties one by one.
		/// </summary>
		public bool Equals(PrintingPreferencesData other)
		{
			throw new NotSupportedException();
		}
	}
}
