/*
 * Parses promo date text into a PromoPeriod and reports whether the local current time falls
 * inside it. CreatePromoPeriod matches the text against one anchored regex built from named-group
 * fragments, picks a period kind from which groups succeeded, and fills only the fields that kind
 * reads. It returns null when parsing fails. NowInPeriod switches on the stored kind and compares
 * those fields with DateTime.Now, while CreateAlwaysPromoPeriod builds a period that matches at
 * every moment.
 */
using System;
using System.Text.RegularExpressions;

namespace Valbezo
{
    /// <summary>
    /// A promo period represents either a date, a period or a recurring date in the follwing formats :
    /// - dd/mm/yyyy
    /// - dd/mm/yyyy:dd/mm/yyyy
    /// - Recurring:Monday (for instance any day of the week)
    /// - Recurring:dd (for instance every 13 of each month)
    /// - Recurring:dd/mm (13 of december every year)
    /// </summary>
    public class PromoPeriod
    {
        /// <summary>
        /// The kind selects which fields NowInPeriod compares. Each period returned by
        /// CreatePromoPeriod has its kind set explicitly, so the enum's default value is never
        /// relied on.
        /// </summary>
        private enum EPromoPeriodType
        {
            E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_WEEK,
            E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_MONTH,
            E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_YEAR,
            E_PROMO_PERIOD_TYPE_DAY,
            E_PROMO_PERIOD_TYPE_PERIOD,
            E_PROMO_PERIOD_TYPE_ALWAYS
        };

        /// <summary>
        /// Set once during creation and never changed afterwards, so a PromoPeriod is effectively
        /// immutable after construction.
        /// </summary>
        private EPromoPeriodType _ePromoPeriodType;

        private DayOfWeek _recurringDayOfWeek;
        private int _recurringDayOfMonth;
        private int _recurringMonthOfYear;
        /// <summary>
        /// _startDate is midnight of the start day. _endDate is midnight of the day after the given
        /// end day, and it is only set for the PERIOD kind.
        /// </summary>
        private DateTime _startDate, _endDate;

        /// <summary>
        /// Private so that instances come only from the two factory methods, which always set the
        /// kind.
        /// </summary>
        private PromoPeriod()
        {
        
        }

        //First define the regular expressions of the specific parts first
        private static string _sDayOfWeekRegex = @"(?<dayOfWeek>Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday)";
        /// <summary>
        /// Static initializers run in textual order, so these fragments must stay above
        /// _dateExpression. If they were moved below it, they would still be null when the pattern
        /// is concatenated, and the null parts would be treated as empty strings.
        /// </summary>
        private static string _sDayOfMonthRegex = @"(?<dayOfMonth>[0-9]+)";
        private static string _sMonthOfYearRegex = @"(/(?<monthOfYear>[0-9]+))";

        /// <summary>
        /// Matches "Recurring:" followed by a weekday name, a day number, or a day number with
        /// "/month". For example, "Recurring:13" sets only dayOfMonth, while "Recurring:13/12" also
        /// sets monthOfYear.
        /// </summary>
        private static string _sRecurringRegex = @"(?<recurring>Recurring:(" + _sDayOfWeekRegex + @"|" + _sDayOfMonthRegex + _sMonthOfYearRegex + "?))";

        /// <summary>
        /// Day comes first, then month, then year. Each part is any run of digits, so range
        /// checking is left to the DateTime constructor.
        /// </summary>
        private static string _sStartDayRegex = @"(?<startDay>(?<startDayDay>[0-9]+)/(?<startDayMonth>[0-9]+)/(?<startDayYear>[0-9]+))";
        private static string _sEndDayRegex = @"(?<endDay>:(?<endDayDay>[0-9]+)/(?<endDayMonth>[0-9]+)/(?<endDayYear>[0-9]+))";

        //Then use this expression
        private static Regex _dateExpression = new Regex("^(" + _sRecurringRegex + @"|(" + _sStartDayRegex + _sEndDayRegex + "?))$");

        /// <summary>
        /// Period of the ALWAYS kind, which NowInPeriod treats as true without reading any dates.
        /// </summary>
        public static PromoPeriod CreateAlwaysPromoPeriod()
        {
            return new PromoPeriod { _ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_ALWAYS };
        }

        /// <summary>
        /// Creates a promo period with the raw text of a promo date.
        /// </summary>
        /// <returns>null or the created promo period.</returns>
        /// <param name="unParsedDate">Raw date.</param>
        public static PromoPeriod CreatePromoPeriod(string unParsedDate)
        {
            // The pattern is anchored at both ends, so trailing text or extra spaces make the
            // match fail and the method returns null.
            Match match = _dateExpression.Match(unParsedDate);
            
            if (!match.Success)
            {
                ValbezoDebug.LogError("[Shop] Unable to properly parse date " + unParsedDate);
                return null;
            }

            PromoPeriod promoPeriod = new PromoPeriod();
            if (match.Groups["recurring"].Success)
            {
                // the date is recurrant case
                // we try to know if it's every day of the week or every day of the month
                if (match.Groups["dayOfWeek"].Success)
                {
                    string dayOfWeek = match.Groups["dayOfWeek"].Value;

                    promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_WEEK;

                    // The regex admits only these seven English names with exact case, so the
                    // final else runs only if the regex and this chain stop agreeing.
                    if (dayOfWeek == "Monday")
                    {
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Monday;
                    }
                    else if (dayOfWeek == "Tuesday")
                    {
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Tuesday;
                    }
                    else if (dayOfWeek == "Wednesday")
                    {
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Wednesday;
                    }
                    else if (dayOfWeek == "Thursday")
                    {
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Thursday;
                    }
                    else if (dayOfWeek == "Friday")
                    {
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Friday;
                    }
                    else if (dayOfWeek == "Saturday")
                    {
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Saturday;
                    }
                    else if (dayOfWeek == "Sunday")
                    {
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Sunday;
                    }
                    else
                    {
                        ValbezoDebug.LogError("[Shop] Should not happen : Unknown day of week : " + dayOfWeek);
                        return null;
                    }
                    
                    return promoPeriod;
                }
                else if (match.Groups["dayOfMonth"].Success)
                {
                    // The regex guarantees digits here. The value is stored before the kind is
                    // chosen because both recurring day kinds use it.
                    promoPeriod._recurringDayOfMonth = Int32.Parse(match.Groups["dayOfMonth"].Value);
                    if (match.Groups["monthOfYear"].Success)
                    {
                        promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_YEAR;

                        promoPeriod._recurringMonthOfYear = Int32.Parse(match.Groups["monthOfYear"].Value);
                        // An out-of-range month only logs a warning and the period is still
                        // returned. With month 13, now.Month never equals it, so the period never
                        // becomes active.
                        if (promoPeriod._recurringMonthOfYear > 12 || promoPeriod._recurringMonthOfYear <= 0)
                        {
                            ValbezoDebug.LogWarning("[Shop] Month " + promoPeriod._recurringMonthOfYear + " does not exist...");
                        }
                        else
                        {
                            // DaysInMonth is called with year 2012, which is a leap year, so day
                            // 29 of month 2 passes the check. For "Recurring:31/4", April has 30
                            // days, so a warning is logged and the period is still returned.
                            if (promoPeriod._recurringDayOfMonth <= 0 ||
                                promoPeriod._recurringDayOfMonth > DateTime.DaysInMonth(2012, promoPeriod._recurringMonthOfYear))
                            {
                                ValbezoDebug.LogWarning("[Shop] Day " + promoPeriod._recurringDayOfMonth
                                    + " does not exist in the month " + promoPeriod._recurringMonthOfYear);
                            }
                        }
                        return promoPeriod;
                    }
                    else
                    {
                        promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_MONTH;

                        // Day 31 passes even though some months are shorter. Such a period is
                        // active only in months that have that day.
                        if (promoPeriod._recurringDayOfMonth <= 0 || promoPeriod._recurringDayOfMonth > 31)
                        {
                            ValbezoDebug.LogWarning("[Shop] Day " + promoPeriod._recurringDayOfMonth + " does not exist.");
                        }
                        
                        return promoPeriod;
                    }
                }
                else
                {
                    ValbezoDebug.LogError(@"[Shop] Should not happen : Recurring but neither day of week nor day of month.");
                    return null;
                }
            }
            else if (match.Groups["startDay"].Success &&
                match.Groups["startDayDay"].Success && match.Groups["startDayMonth"].Success && match.Groups["startDayYear"].Success)
            {
                //First get the values of the start day
                int startDayDay = Int32.Parse(match.Groups["startDayDay"].Value);
                int startDayMonth = Int32.Parse(match.Groups["startDayMonth"].Value);
                int startDayYear = Int32.Parse(match.Groups["startDayYear"].Value);

                // For a date that does not exist, the DateTime constructor throws, and the parse
                // then fails with null instead of propagating the exception.
                try
                {
                    promoPeriod._startDate = new DateTime(startDayYear, startDayMonth, startDayDay);
                }
                catch (Exception)
                {
                    ValbezoDebug.LogError("[Shop] The date " + startDayDay + "/" + startDayMonth + "/" + startDayYear + " does not exist!");
                    return null;
                }

                //Then make some controls
                if (match.Groups["endDay"].Success &&
                    match.Groups["endDayDay"].Success && match.Groups["endDayMonth"].Success && match.Groups["endDayYear"].Success)
                {
                    //If we have the end day too then we have a period
                    promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_PERIOD;

                    //First get the values of the end day
                    int endDayDay = Int32.Parse(match.Groups["endDayDay"].Value);
                    int endDayMonth = Int32.Parse(match.Groups["endDayMonth"].Value);
                    int endDayYear = Int32.Parse(match.Groups["endDayYear"].Value);

                    try
                    {
                        promoPeriod._endDate = new DateTime(endDayYear, endDayMonth, endDayDay);
                        // Moving one day forward makes the end day inclusive: NowInPeriod accepts
                        // any moment up to and including midnight that ends it. A start without an
                        // end is handled as a single DAY.
                        promoPeriod._endDate = promoPeriod._endDate.AddDays(1);
                    }
                    catch (Exception)
                    {
                        ValbezoDebug.LogError("[Shop] The date " + endDayDay + "/" + endDayMonth + "/" + endDayYear + " does not exist!");
                        return null;
                    }
                }
                else
                {
                    // With no end part, only the calendar date of _startDate matters. Its time of
                    // day is midnight and is never compared.
                    promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_DAY;
                }

                return promoPeriod;
            }
            else
            {
                ValbezoDebug.LogError("[Shop] Should not happen : neither start day nor recurring!");
                return null;
            }
        }

        
        /// <summary>
        /// This method gives the information whether the actual time (..now..) is whithin the promotion period.
        /// </summary>
        public bool NowInPeriod()
        {
            // Local time is read once, so every comparison below uses the same instant.
            DateTime now = DateTime.Now;
            
            //Now test
            switch (_ePromoPeriodType)
            {
                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_DAY:
                    // Comparing day, month and year ignores the time, so the whole local day
                    // counts.
                    return (_startDate.Day == now.Day && _startDate.Month == now.Month && _startDate.Year == now.Year);

                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_PERIOD:
                    // Both bounds are inclusive. For a period of d1 through d3, the period runs
                    // from midnight starting d1 to midnight after d3.
                    return (_startDate <= now && now <= _endDate);

                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_WEEK:
                    return (_recurringDayOfWeek == now.DayOfWeek);

                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_MONTH:
                    // Matches on every month's day with that number, and a day number above a
                    // month's length never matches in that month.
                    return (_recurringDayOfMonth == now.Day);

                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_YEAR:
                    // Both the day and the month must match, and the year is ignored, so the
                    // period repeats every year.
                    return (_recurringDayOfMonth == now.Day && _recurringMonthOfYear == now.Month);

                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_ALWAYS:
                    return true;
                // Each of the six enum values has a case above, so this branch is reached only if
                // a new kind is added without a comparison for it.
                default:
                    ValbezoDebug.LogError("[Shop] Unknown date comparisson operation!");
                    return false;
            }
        }
    }
}
