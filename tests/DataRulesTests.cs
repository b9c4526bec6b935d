/*
 * Checks the text tests in Tools and CoreTools against the .NET parses that follow them. Each text
 * IsDate accepts must also convert with Convert.ToDateTime, and each text IsNumeric accepts must
 * parse with double.Parse, so a wrong "true" throws inside the test. ConvDate must give the same
 * yyyyMMdd digits in several cultures, and the original culture is restored afterwards.
 */
using System;
using System.Globalization;
using DORVOLIO.Core;
using Xunit;

namespace Tests
{
    // The rules the data jobs rest on: what the converters and callers parse after these checks.
    public class DataRulesTests
    {
        [Theory]
        [InlineData("2024-02-29", true)]
        [InlineData("2023-02-29", false)]
        [InlineData("1900-1-1", true)]
        [InlineData("2024-01-05 23:59:59", true)]
        [InlineData("24:00", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        [InlineData("abc", false)]
        public void IsDateAgreesWithConvertToDateTime(string text, bool expected)
        {
            Assert.Equal(expected, Tools.IsDate(text));
            // Convert.ToDateTime throws a FormatException for text it cannot read, which fails the
            // case even though IsDate said true.
            if (expected) Convert.ToDateTime(text);
        }

        [Theory]
        [InlineData("12", true, true)]
        [InlineData("-1.5", true, false)]
        [InlineData(" 7 ", true, true)]
        [InlineData("1e3", true, false)]
        [InlineData("NaN", false, false)]
        [InlineData("Infinity", false, false)]
        [InlineData("12abc", false, false)]
        [InlineData("", false, false)]
        [InlineData(null, false, false)]
        [InlineData("99999999999", true, true)]
        public void IsNumericAgreesWithParse(string text, bool number, bool whole)
        {
            Assert.Equal(number, Tools.IsNumeric(text));
            Assert.Equal(number, CoreTools.IsNumeric(text));
            Assert.Equal(number, Tools.IsNumeric(text, false));
            // The whole flag rejects "-1.5" and "1e3" but accepts "99999999999", which is whole
            // although it is larger than an int can hold.
            Assert.Equal(whole, Tools.IsNumeric(text, true));
            if (number) double.Parse(text);
        }

        [Fact]
        public void ConvDateIsTheSameDayInEveryCulture()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                // th-TH and ar-SA use the Thai Buddhist and Um Al Qura calendars by default, so a
                // culture-formatted year would differ from 2024. "" is the invariant culture.
                foreach (var culture in new[] { "th-TH", "ar-SA", "fr-FR", "" })
                {
                    CultureInfo.CurrentCulture = new CultureInfo(culture);
                    Assert.Equal("20240105", Tools.ConvDate(new DateTime(2024, 1, 5, 23, 59, 59)));
                    Assert.Equal("00010101", Tools.ConvDate(DateTime.MinValue));
                    Assert.Equal("99991231", Tools.ConvDate(DateTime.MaxValue));
                }
            }
            finally { CultureInfo.CurrentCulture = saved; }
        }
    }
}
