/*
 * Checks the static BaseModel helpers that read values out of Newtonsoft JTokens, pairing each
 * JSON snippet with the value expected, and checks PageContainer's more- and previous-page tests
 * at page boundaries.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElneTo.Tests
{
    public class BaseModelTests
    {
        /// <summary>
        /// Null input is passed on as null instead of being parsed, so each helper is also tried
        /// with no token at all.
        /// </summary>
        static JToken J(string json) => json == null ? null : JToken.Parse(json);

        [Theory]
        [InlineData("false", "False")]
        [InlineData("null", "")]
        [InlineData(null, "")]
        [InlineData("'x y'", "x y")]
        public void ExtractString_GivesTheTokenTextAndEmptyForNull(string json, string expected)
        {
            Assert.Equal(expected, BaseModel.ExtractString(J(json)));
        }

        [Fact]
        public void ExtractInt_ThrowsOnAJsonFloat()
        {
            // Assert.Throws passes only when the exception's type is exactly Exception, not a
            // subclass such as FormatException.
            Assert.Throws<Exception>(() => BaseModel.ExtractInt(J("1.5")));
        }

        /// <summary>
        /// Strings are read with a thousands comma, so '1,234.50' gives 1234.5, while text that is
        /// no number, and null, give 0.
        /// </summary>
        [Theory]
        [InlineData("12.5", 12.5f)]
        [InlineData("7", 7f)]
        [InlineData("'1,234.50'", 1234.5f)]
        [InlineData("'abc'", 0f)]
        [InlineData("null", 0f)]
        public void ExtractFloat_TakesNumbersAndEnUsStrings(string json, float expected)
        {
            Assert.Equal(expected, BaseModel.ExtractFloat(J(json)));
        }

        [Theory]
        [InlineData("{d:'2024-03-05T10:20:30'}")]
        [InlineData("{d:'3/5/2024 10:20:30 AM'}")]
        public void ExtractDateTime_ReadsIsoAndEnUsStrings(string json)
        {
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), BaseModel.ExtractDateTime(J(json)["d"]));
        }

        [Theory]
        [InlineData("{}")]
        [InlineData("{d:'not a date'}")]
        public void ExtractDateTime_MissingOrBadGivesMinValue(string json)
        {
            // With "{}" the indexer finds no d and gives null, so a missing value and a bad one
            // both give MinValue.
            Assert.Equal(DateTime.MinValue, BaseModel.ExtractDateTime(J(json)["d"]));
        }

        [Theory]
        [InlineData("a.b", "1")]
        [InlineData("a.x.y", null)]
        [InlineData("a.b.c", null)]
        public void ExtractJToken_GivesNullWhenANodeOnThePathIsMissing(string path, string expected)
        {
            // For "a.b.c" the walk reaches the value 1 at b, which has no child c, so the result
            // is null, just as for the missing x.
            var token = BaseModel.ExtractJToken(J("{a:{b:1}}"), path.Split('.'));
            Assert.Equal(expected, token?.ToString());
        }

        [Theory]
        [InlineData("'12.5'", "12.50")]
        [InlineData("'1,234.5'", "1234.50")]
        [InlineData("7", "7.00")]
        [InlineData("'n/a'", "n/a")]
        [InlineData("null", "")]
        public void ExtractCurrency_FormatsTwoDecimalsAndKeepsUnparsableText(string json, string expected)
        {
            // The output has two decimals and no thousands separator ('1,234.5' gives '1234.50'),
            // and text that is no number comes back unchanged.
            Assert.Equal(expected, BaseModel.ExtractCurrency(J(json)));
        }
    }

    public class PageContainerTests
    {
        [Theory]
        [InlineData(20, 1, true, false)]
        [InlineData(20, 2, false, true)]
        [InlineData(21, 2, true, true)]
        [InlineData(21, 3, false, true)]
        [InlineData(0, 1, false, false)]
        public void MoreAndPreviousPagesAtTheBoundaries(int total, int page, bool more, bool previous)
        {
            // The cases fit ten items a page: 21 items make three pages, so page 2 has more and
            // page 3 does not; 20 items make two pages; with 0 items page 1 has neither.
            var container = new PageContainer<Item> { NumItemsAcrossAllPages = total, CurrPage = page };
            Assert.Equal(more, container.HasMorePages());
            Assert.Equal(previous, container.HasPreviousPages());
        }
    }
}
