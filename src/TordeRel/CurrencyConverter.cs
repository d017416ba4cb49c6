/*
 * Converts an amount between the fixed set of currency codes listed in the two switches. Each code
 * is mapped to a constant factor, once for the source and once for the target, and the result is
 * the amount times the source factor divided by the target factor. Nothing is read from outside
 * the method, so the same inputs always give the same result.
 */
namespace TordeRel
{
    public static class CurrencyConverter
    {
        /// <summary>
        /// Both codes are matched case-insensitively. A null code throws on the upper-casing call,
        /// and a code that is not listed converts to 0.
        /// </summary>
        public static double Convert(double amount, string currencyCode_From, string currencyCode_To)
        {
            // Upper-casing with the invariant culture lets "eur" and "Eur" hit the "EUR" case
            // without the current culture changing the letters.
            currencyCode_From = currencyCode_From.ToUpperInvariant();
            currencyCode_To = currencyCode_To.ToUpperInvariant();
            // A factor left at 0 marks a code that no case matched. For an unknown source this
            // makes the product, and so the result, 0.
            double amountInUSD_From = 0;

            double amountInUSD_To = 0;

            // Looks up the source factor. The two switches hold the same codes and factors, so a
            // code added to only one of them converts in one direction only.
            switch (currencyCode_From)
            {
                case "USD":
                    amountInUSD_From = 1;
                    break;
                case "EUR":
                    amountInUSD_From = 1.2740;
                    break;
                case "CAD":
                    amountInUSD_From = 0.9005;
                    break;
                case "GBP":
                    amountInUSD_From = 1.6286;
                    break;
                case "KRW":
                    amountInUSD_From = 0.000981;
                    break;
                case "SEK":
                    amountInUSD_From = 0.1387;
                    break;
                case "NZD":
                    amountInUSD_From = 0.8320;
                    break;
                case "AUD":
                    amountInUSD_From = 0.9340;
                    break;
                case "NOK":
                    amountInUSD_From = 0.1559;
                    break;
                case "RUB":
                    amountInUSD_From = 0.02606;
                    break;
                case "CHF":
                    amountInUSD_From = 1.05450;
                    break;
                case "JPY":
                    amountInUSD_From = 0.009527;
                    break;
                case "DKK":
                    amountInUSD_From = 0.1711;
                    break;
                case "BRL":
                    amountInUSD_From = 0.41969;
                    break;
                case "MXN":
                    amountInUSD_From = 0.0751;
                    break;
                case "CNY":
                    amountInUSD_From = 0.1629;
                    break;
                case "TRY":
                    amountInUSD_From = 0.4450;
                    break;
                case "TWD":
                    amountInUSD_From = 0.0323;
                    break;
                case "PLN":
                    amountInUSD_From = 0.3049;
                    break;
                case "CZK":
                    amountInUSD_From = 0.04630;
                    break;
                case "ISK":
                    amountInUSD_From = 0.008288;
                    break;
            }

            // Looks up the target factor from the same table used for the source.
            switch (currencyCode_To)
            {
                case "USD":
                    amountInUSD_To = 1;
                    break;
                case "EUR":
                    amountInUSD_To = 1.2740;
                    break;
                case "CAD":
                    amountInUSD_To = 0.9005;
                    break;
                case "GBP":
                    amountInUSD_To = 1.6286;
                    break;
                case "KRW":
                    amountInUSD_To = 0.000981;
                    break;
                case "SEK":
                    amountInUSD_To = 0.1387;
                    break;
                case "NZD":
                    amountInUSD_To = 0.8320;
                    break;
                case "AUD":
                    amountInUSD_To = 0.9340;
                    break;
                case "NOK":
                    amountInUSD_To = 0.1559;
                    break;
                case "RUB":
                    amountInUSD_To = 0.02606;
                    break;
                case "CHF":
                    amountInUSD_To = 1.05450;
                    break;
                case "JPY":
                    amountInUSD_To = 0.009527;
                    break;
                case "DKK":
                    amountInUSD_To = 0.1711;
                    break;
                case "BRL":
                    amountInUSD_To = 0.41969;
                    break;
                case "MXN":
                    amountInUSD_To = 0.0751;
                    break;
                case "CNY":
                    amountInUSD_To = 0.1629;
                    break;
                case "TRY":
                    amountInUSD_To = 0.4450;
                    break;
                case "TWD":
                    amountInUSD_To = 0.0323;
                    break;
                case "PLN":
                    amountInUSD_To = 0.3049;
                    break;
                case "CZK":
                    amountInUSD_To = 0.04630;
                    break;
                case "ISK":
                    amountInUSD_To = 0.008288;
                    break;
            }

            // An unknown target leaves its factor at 0. Returning 0 here avoids dividing by it,
            // which with doubles would give infinity or NaN rather than throw.
            if (amountInUSD_To == 0)
                return 0;

            // Worked example: 10 EUR to USD gives 10 * 1.2740 / 1 = 12.74, and converting 12.74
            // USD back to EUR gives 12.74 * 1 / 1.2740 = 10. Converting a code to itself cancels
            // and returns the amount.
            return (amount * amountInUSD_From / amountInUSD_To);
        }
    }
}
