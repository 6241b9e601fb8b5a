using System;
using System.Collections.Generic;
using System.Globalization;
using System.Printing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace MivoNo.UserControls.WPF.Print.Converters
{
	/// <summary>
	/// Formats a page size given in device-independent pixels as "(w x h unit)".
	/// </summary>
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
			double num = 0.0;
			double num2 = 0.0;
			string text = string.Empty;
			double num3 = 0.0;
			string text2 = string.Empty;
			// values needs at least four entries once the first three types match, because
			// values[3] is read next.
			if (values[0] is double && values[1] is double && values[2] is PageMediaSizeName)
			{
				num = System.Convert.ToDouble(values[0]);
				num2 = System.Convert.ToDouble(values[1]);
				text = values[2].ToString().ToUpperInvariant();
				RegionInfo regionInfo = new RegionInfo(CultureInfo.CurrentCulture.LCID);
				string str = string.Empty;
				if (regionInfo.IsMetric)
				{
					// 96 pixels per inch divided by 25.4 mm per inch gives about 3.779. For
					// example, 793.7 / 3.779 is about 210.0 mm.
					num3 = 3.779;
					str = Application.Current.FindResource("str_Millimeter").ToString();
				}
				else
				{
					num3 = 96.0;
					str = Application.Current.FindResource("str_Inches").ToString();
				}
				// In metric regions, a size whose name appears in this list is shown in inches.
				// For example, 816 / 96 gives 8.5.
				if (values[3] is List<PageMediaSize> && regionInfo.IsMetric)
				{
					foreach (PageMediaSize item in values[3] as List<PageMediaSize>)
					{
						if (item.PageMediaSizeName.Value.ToString().ToUpperInvariant() == text)
						{
							num3 = 96.0;
							str = Application.Current.FindResource("str_Inches").ToString();
							break;
						}
					}
				}
				if (num3 != 0.0)
				{
					double num4 = Math.Round(num2 / num3, 1, MidpointRounding.ToEven);
					double num5 = Math.Round(num / num3, 1, MidpointRounding.ToEven);
					// values[0] is printed first, then values[1], each rounded to one decimal
					// place.
					text2 = "(" + text2 + num5 + " x " + num4 + " " + str + ")";
				}
			}
			return text2;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
