/*
 * Moves a date later by one working day for each holiday or weekend day from a start date through
 * that date, both ends counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalroTec.Utils
{
    internal static class DueDateEngine
    {
        public static DateTime CalculateDateWithHolidaysDelay(DateTime baseDate,
            DateTime dateTime,
            IEnumerable<DateTime> holidays,
            IEnumerable<DayOfWeek> weekends)
        {
            var daysToDelay = 0;
            // Runs at least once, so baseDate is checked even when it is after dateTime; a Friday
            // start to a Monday with Saturday-Sunday weekends counts two days.
            do
            {
                if (holidays.Any(x => x.Date == baseDate.Date) || weekends.Any(x => x == baseDate.DayOfWeek))
                {
                    daysToDelay++;
                }

                baseDate = baseDate.AddDays(1);
            } while (baseDate.Date <= dateTime.Date);

            // Only working days are counted down, so that Monday moves to Wednesday, keeping its
            // time of day.
            while (daysToDelay > 0)
            {
                dateTime = dateTime.AddDays(1);
                if (!holidays.Any(x => x.Date == dateTime.Date) &&
                    !weekends.Any(x => x == dateTime.DayOfWeek))
                {
                    daysToDelay--;
                }
            }

            return dateTime;
        }
    }
}
