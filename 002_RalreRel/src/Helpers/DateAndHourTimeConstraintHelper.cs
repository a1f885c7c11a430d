/*
 * Classifies a date against the current local time: now or later is FutureDate, anything earlier
 * is PastDate.
 */
using System;

namespace RalreRel.Helpers
{
    public class DateAndHourTimeConstraintHelper
    {
        public static DateAndHourTimeConstraint GetDateTimeConstraintForDate(DateTime parDate)
        {
            if (parDate >= DateTime.Now)
            {
                return DateAndHourTimeConstraint.FutureDate;
            }

            return DateAndHourTimeConstraint.PastDate;
        }
    }
}
