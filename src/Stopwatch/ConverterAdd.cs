/*
 * A WPF value converter that adds the integer parameter to the bound value and subtracts it again
 * on the way back. For example, value 0 with parameter 1 shows 1, and 1 converts back to 0.
 */
using System;
using System.Windows.Data;

namespace RobotStudio.UI.Simulation.Stopwatch
{
    /// <summary>
    /// Converter used for couning in GUI
    /// </summary>
    public class ConverterAdd : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToInt32(value) + System.Convert.ToInt32(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToInt32(value) - System.Convert.ToInt32(parameter);
        }
    }
}
