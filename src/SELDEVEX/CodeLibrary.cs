/*
 * Holds general string and date helpers with no shared state. Each method works only from its
 * arguments and the clock, except the login check, which reads the stored authentication token.
 */
using System.Text.RegularExpressions;
using System.Web;

namespace SELDEVEX
{
    public class CodeLibrary
    {
        /// <summary>
        /// Academic years start in month 8. With Y = Year - 2000, month 8 or later gives "Y/Y+1"
        /// and an earlier month gives "Y-1/Y". Numbers aren't padded, so Y = 5 in month 9 gives
        /// "5/6".
        /// </summary>
        public static string GetCurrentAcademicYearCode()
        {
            string  AcademicYearCode = "";
            DateTime DateTimeNow = DateTime.Now;
            if(DateTimeNow.Month >= 8)
            {
                AcademicYearCode += (DateTimeNow.Year - 2000).ToString();
            }
            else
            {
                AcademicYearCode += ((DateTimeNow.Year - 2000) - 1).ToString();
            }
            AcademicYearCode += "/";
            if(DateTimeNow.Month >= 8)
            {
                AcademicYearCode += ((DateTimeNow.Year - 2000) + 1).ToString();
            }
            else
            {
                AcademicYearCode += (DateTimeNow.Year - 2000).ToString();
            }
            return AcademicYearCode;
        }

        /// <summary>
        /// Only null is replaced; an empty string is returned unchanged.
        /// </summary>
        public static string? NZ(string? Value, string ValueIfNull)
        {
            if(Value is null)
            {
                return ValueIfNull;
            }
            return Value;
        }

        public static string? RemoveHTML(string? HTML)
        {
            if (HTML is null) { return null; }
            //Attempt to preserve some white ine structures
            HTML = Regex.Replace(HTML, "<p[^>]*>", "\r\n");
            // Opening tags that start with "<p" became line breaks above; this lazy pattern then
            // strips every remaining tag, so "<b>Hi</b>" becomes "Hi".
            HTML = Regex.Replace(HTML, "<.*?>", string.Empty);
            // Entities are decoded only once the tags are gone, so an escaped "<" stays as text.
            HTML = HttpUtility.HtmlDecode(HTML);

            // Each run of three consecutive CRLF pairs is removed outright rather than shortened.
            return HTML.Replace("\r\n\r\n\r\n", string.Empty);
        }

        public static string SplitStringByCapitalLetter(string StringToSplit)
        {
            // Splits before a capital that follows a lowercase letter or starts a capitalized
            // word, never at position 0: "StudentRef" gives "Student Ref" and "HTMLPage" gives
            // "HTML Page".
            return string.Join(" ", Regex.Split(StringToSplit, "(?<!^)(?:(?<=[a-z])(?=[A-Z])|(?=[A-Z][a-z]))"));
        }

        /// <summary>
        /// These checks only report whether parsing succeeds, using the current culture and
        /// discarding the parsed value.
        /// </summary>
        public static bool IsNumeric(string input)
        {
            return double.TryParse(input, out double _);
        }

        public static bool IsInt32(string input)
        {
            return Int32.TryParse(input, out int _);
        }

        public static bool IsDate(string input)
        {
            return DateTime.TryParse(input, out DateTime _);
        }

        public static bool IsTime(string input)
        {
            return TimeSpan.TryParse(input, out TimeSpan _);
        }

        public static bool IsBoolean(string input)
        {
            return bool.TryParse(input, out bool _);
        }


        /// <summary>
        /// The absolute HourDifference picks the unit, while TimeDifference keeps the sign set by
        /// FutureIsPositive, so past dates come out negative when it is true. With 168 = 7×24 and
        /// 744 = 31×24: 90 minutes ago gives Hours 1 and "1h"; 10 days gives 240 hours, Days/7 = 1,
        /// "1w"; 40 days gives 960 hours, Days/31 = 1, "1mo"; under a minute gives "now".
        /// </summary>
        public static string DateAge(DateTime ComparisionDate, bool FutureIsPositive, bool ComparisonWithMidnight)
        {
            DateTime DateComparison = ComparisonWithMidnight==true ? DateTime.Today : DateTime.Now;
            double HourDifference = Math.Abs((DateComparison - ComparisionDate).TotalHours);
            TimeSpan TimeDifference;
            if(FutureIsPositive == true)
            {
                TimeDifference = ComparisionDate - DateComparison;
            }
            else
            {
                TimeDifference = DateComparison - ComparisionDate;
            }
            if (HourDifference < 1)
            {
                if(TimeDifference.Minutes == 0)
                {
                    return "now";
                }
                return TimeDifference.Minutes.ToString() + "m";
            }
            else if(HourDifference < 24)
            {
                return TimeDifference.Hours.ToString() + "h";
            }
            else if(HourDifference < 168)
            {
                return TimeDifference.Days.ToString() + "d";
            }
            else if(HourDifference < 744)
            {
                return (TimeDifference.Days / 7).ToString() + "w";
            }
            return (TimeDifference.Days / 31).ToString() + "mo";
        }

        /// <summary>
        /// Any non-empty stored token counts as logged in; it is not checked with the server.
        /// </summary>
        public static async Task<bool> IsLoggedIn()
        {
            return !string.IsNullOrEmpty(await SELDEVEX.SecureStorageHelper.GetAuthenticatonToken());
        }
    }
}
