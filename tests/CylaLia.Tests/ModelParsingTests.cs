/*
 * Checks DateTimeParser with dates typed using the client's separator. CTParse reads the
 * dash-separated format with the given separator in place of the dash, and CTToShortDateString
 * writes the date back in the same form. Text that cannot be parsed, or empty text, yields
 * DateTime.FromOADate(0) instead of an exception.
 */
using System;
using System.Globalization;
using CylaLia.WebAPI.Model;
using Xunit;

namespace CylaLia.Tests
{
    public class ModelParsingTests
    {
        [Fact]
        public void DateTimeParserTurnsTheClientSeparatorBackIntoTheFormat()
        {
            var date = DateTimeParser.CTParse("24.12.2026", "dd-MM-yyyy", ".", CultureInfo.InvariantCulture);
            Assert.Equal(new DateTime(2026, 12, 24), date);
            Assert.Equal("24.12.2026", date.CTToShortDateString("dd-MM-yyyy", "."));
        }

        [Fact]
        public void DateTimeParserFallsBackToTheZeroDateOnBadInput()
        {
            Assert.Equal(DateTime.FromOADate(0), DateTimeParser.CTParse("not a date", "dd-MM-yyyy", ".", CultureInfo.InvariantCulture));
            Assert.Equal(DateTime.FromOADate(0), DateTimeParser.CTParse(""));
        }
    }
}
