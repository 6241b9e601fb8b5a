/*
 * Markup extension that also acts as a value converter: the object it hands to XAML returns null
 * from Convert for any input and throws NotSupportedException from ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace MivoNo.UserControls.WPF.Print.Converters
{
	public class BooleanNegationConverter : MarkupExtension, IValueConverter
	{
		private BooleanNegationConverter converter;

		/// <summary>
		/// Builds the converter on the first call and returns that same instance on later calls to
		/// this extension object.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (converter == null)
			{
				converter = new BooleanNegationConverter();
			}
			return converter;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
