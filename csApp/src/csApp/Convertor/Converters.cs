using System;
using System.Globalization;
using System.IO;
using DORVOLIO.Services;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace csApp.Convertor
{
    /// <summary>A count (or a collection's count) as "has any".</summary>
    public class CountToBoolenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is System.Collections.ICollection c ? c.Count > 0 : System.Convert.ToInt32(value ?? 0) > 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class BoolenInvertedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }

    /// <summary>A discount in percent as a label: "-10%", or nothing when there is none.</summary>
    public class FormatDto : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dto = System.Convert.ToDouble(value ?? 0);
            return dto == 0 ? "" : $"-{dto}%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// The cached photo FolderPathDSID/&lt;parameter&gt;/&lt;value&gt;.jpg, where the parameter is
    /// the photo folder (Product, Client, Supplier, User); no image when the file is absent.
    /// </summary>
    public class CacheImageConvertDSID : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;
            var 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
            var file = Path.Combine(公共.FolderPathDSID, parameter.ToString(), value + ".jpg");
            return File.Exists(file) ? ImageSource.FromFile(file) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
