/*
 * XAML value converters that turn a bound list into a boolean. One returns true when the list has
 * items; the opposite one returns true when the list is empty or null.
 */
using System;
using Xamarin.Forms;
using System.Collections;
using System.Globalization;

namespace RalreRel.Views.Converters
{
    public class DataListNotEmptyConverter : IValueConverter
    {
        public object Convert(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            if (parValue == null)
                return false;
            // A non-null value that is not an IList throws InvalidCastException here.
            return ((IList) parValue).Count != 0;
        }

        public object ConvertBack(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            // The value passes back unchanged, since the boolean cannot be turned back into a
            // list.
            return parValue;
        }
    }


    // Opposite of DataListNotEmptyConverter
    public class DataListEmptyConverter : IValueConverter
    {
        /// <summary>
        /// These methods are virtual, so a derived converter can override the mapping.
        /// </summary>
        public virtual object Convert(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            if (parValue == null)
                return true;
            return ((IList)parValue).Count == 0;
        }

        public virtual object ConvertBack(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            return parValue;
        }
    }
}
