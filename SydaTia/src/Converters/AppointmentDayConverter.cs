using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SydaTia.Converters
{
    /// <summary>
    /// (a calendar day, the days with meetings) to bold when the day has a meeting.
    /// </summary>
    public class AppointmentDayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var days = values[1] as IEnumerable<DateTime>;
            bool hasMeeting = values[0] is DateTime && days != null && new List<DateTime>(days).Contains(((DateTime)values[0]).Date);
            return hasMeeting ? FontWeights.Bold : FontWeights.Normal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
