/*
 * Parses and formats nullable dates with explicit format strings, and convert chains parse and
 * then toString to re-express a date string in another layout. A blank format throws
 * ArgumentException, while a blank or unparseable value yields null instead of an exception.
 */
using System;
using System.Globalization;

namespace Resto.Front.Api.qualaTec
{
    public class DateTimeConvertHelper
    {
        public static DateTime? parse(string format, String value)
        {
            if (string.IsNullOrEmpty(format)) {
                throw new ArgumentException("Format is null!");
            }
            if (string.IsNullOrEmpty(value)) {
                return null;
            }
            DateTime outDate;
            // The exact parse uses the current culture because the provider is null, and the whole
            // value must fit the format, so trailing text makes this return null.
            if (!DateTime.TryParseExact(value , format, null, DateTimeStyles.None, out outDate)) {
                return null;
            }
            return outDate;
        }

        public static string toString(string format, DateTime? value)
        {
            if (string.IsNullOrEmpty(format)) {
                throw new ArgumentException("Format is null!");
            }
            if (value == null || !value.HasValue) {
                return null;
            }
            return value.Value.ToString(format);
        }

        public static string convert(string formatIn, string formatOut, string value)
        {
            if (string.IsNullOrEmpty(formatIn)) {
                throw new ArgumentException("formatIn is null!");
            }
            if (string.IsNullOrEmpty(formatOut)) {
                throw new ArgumentException("formatOut is null!");
            }
            if (string.IsNullOrEmpty(value)) {
                return null;
            }
            var date = parse(formatIn, value);
            if (date == null || !date.HasValue) {
                return null;
            }
            // Example: formatIn dd.MM.yyyy with formatOut yyyy.MM.dd keeps the same date but moves
            // the year to the front.
            return toString(formatOut, date);
        }
    }
}
