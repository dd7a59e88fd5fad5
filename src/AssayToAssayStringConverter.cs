using System;
using System.Collections.Generic;
using System.Windows.Data;

using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen
{
	/// <summary>
	/// Turns a List&lt;IValvariaAssay&gt; into a list of their names in the same order; any other
	/// value, including null, yields an empty list.
	/// </summary>
	public class AssayToAssayStringConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			List<string> ret = new List<string>();
			if (value is List<IValvariaAssay>) {
				(value as List<IValvariaAssay>).ForEach(a => {
					ret.Add(a.Name);
				});
			}
			return ret;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
