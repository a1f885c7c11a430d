/*
 * Value converter that inverts a boolean in both directions, so a view can bind to the opposite of
 * a bool property and write it back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

// https://stackoverflow.com/questions/35103195/how-can-i-use-a-xamarin-converter-to-toggle-a-boolean-and-update-the-view-acc
namespace RalreRel.Views.Converters
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Value must be a boxed bool; null or another type makes this unboxing cast throw.
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
