/*
 * Turns a page size in WPF device-independent units into display text such as "(8.5 x 11 <unit>)",
 * choosing millimetres or inches from the current culture's region. The bound values are the
 * width, the height, the size's PageMediaSizeName and a list of PageMediaSize entries, and a name
 * match in that list switches a metric region to inches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Printing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace MivoNo.UserControls.WPF.Print.Converters
{
	public class MetricUnitConverter : MarkupExtension, IMultiValueConverter
	{
		private MetricUnitConverter converter;

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (converter == null)
			{
				converter = new MetricUnitConverter();
			}
			return converter;
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			double width = 0.0;
			double height = 0.0;
			string sizeName = string.Empty;
			double unitDivisor = 0.0;
			string dimensionText = string.Empty;
			// Text is produced only when the first three values have these types; otherwise an
			// empty string is returned. values must hold at least four items, because values[3] is
			// read next.
			if (values[0] is double && values[1] is double && values[2] is PageMediaSizeName)
			{
				width = System.Convert.ToDouble(values[0]);
				height = System.Convert.ToDouble(values[1]);
				sizeName = values[2].ToString().ToUpperInvariant();
				RegionInfo regionInfo = new RegionInfo(CultureInfo.CurrentCulture.LCID);
				string unitName = string.Empty;
				if (regionInfo.IsMetric)
				{
					// 3.779 units per millimetre is 96 units per inch divided by 25.4.
					unitDivisor = 3.779;
					unitName = Application.Current.FindResource("str_Millimeter").ToString();
				}
				else
				{
					unitDivisor = 96.0;
					unitName = Application.Current.FindResource("str_Inches").ToString();
				}
				// Both names are upper-cased before comparing, so the match ignores case.
				if (values[3] is List<PageMediaSize> && regionInfo.IsMetric)
				{
					foreach (PageMediaSize item in values[3] as List<PageMediaSize>)
					{
						if (item.PageMediaSizeName.Value.ToString().ToUpperInvariant() == sizeName)
						{
							unitDivisor = 96.0;
							unitName = Application.Current.FindResource("str_Inches").ToString();
							break;
						}
					}
				}
				if (unitDivisor != 0.0)
				{
					// Example: a width of 816 and a height of 1056 in inches give 8.5 and 11, each
					// rounded to one decimal place with ties going to the even digit.
					double roundedHeight = Math.Round(height / unitDivisor, 1, MidpointRounding.ToEven);
					double roundedWidth = Math.Round(width / unitDivisor, 1, MidpointRounding.ToEven);
					dimensionText = "(" + dimensionText + roundedWidth + " x " + roundedHeight + " " + unitName + ")";
				}
			}
			return dimensionText;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
