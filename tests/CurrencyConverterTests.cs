/*
 * Checks conversion against a ratio of fixed rates, accepting a lower-case code, returning the
 * amount after a round trip, and giving zero for an unknown source or target code.
 */
using TordeRel;
using Xunit;

namespace Tests
{
    public class CurrencyConverterTests
    {
        [Fact]
        public void ConvertsThroughUsdAtFixedRates()
        {
            Assert.Equal(10 * 1.2740 / 1.6286, CurrencyConverter.Convert(10, "eur", "GBP"), 10);
            Assert.Equal(10, CurrencyConverter.Convert(CurrencyConverter.Convert(10, "JPY", "CHF"), "CHF", "JPY"), 10);
        }

        [Fact]
        public void UnknownCurrencyGivesZero()
        {
            Assert.Equal(0, CurrencyConverter.Convert(10, "XYZ", "USD"));
            Assert.Equal(0, CurrencyConverter.Convert(10, "USD", "XYZ"));
        }
    }
}
