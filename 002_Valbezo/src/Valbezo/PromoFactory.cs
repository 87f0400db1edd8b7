namespace Valbezo
{
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Factory of promos. The whole application should only have one instance.
    /// </summary>
    public class PromoFactory
    {
        public PromoFactory()
        {
        }

        /// <summary>
        /// Represents the regular expression for either the percentage promo, the replacing price promo, as wall
        /// as the two for one quantity promo. It reads
        ///
        /// ^(?:(?<twoForOne>2For1$)|(?<replacingPrice>(([0-9]+(:[a-zA-Z]+)?)|([0-9]+(:[a-zA-Z]+)(,[0-9]+:[a-zA-Z]+)*))$)|((?<percentageNumber>[0-9]+(\.[0-9]+)?)\%$))
        /// </summary>
        private static Regex _promoTypeExpression
            = new Regex(@"^(?:(?<twoForOne>2For1$)|(?<replacingPrice>(([0-9]+(:[a-zA-Z]+)?)|([0-9]+(:[a-zA-Z]+)(,[0-9]+:[a-zA-Z]+)*))$)|((?<percentageNumber>[0-9]+(\.[0-9]+)?)\%$))");

        /// <summary>
        /// Creates the promo with type, date and in-app entry.
        /// </summary>
        /// <returns>The promo.</returns>
        /// <param name="type">The type of promo.</param>
        /// <param name="datePeriod">The raw date.</param>
        /// <param name="entryName">The In-App entry name the promo is applied to (in the case of a replacing price promo for example). Not always necessary.</param>
        public static IPromo CreatePromo(string type, string datePeriod, string entryName)
        {
            IPromo newPromo = null;
            // Parsed before the type check, so a bad date still logs an error even if the type is
            // also bad.
            PromoPeriod promoPeriod = PromoPeriod.CreatePromoPeriod(datePeriod);
            Match match = _promoTypeExpression.Match(type);

            if (!match.Success)
            {
                ValbezoDebug.LogError("[Shop] Unable to properly parse the promo type : " + type);
                return null;
            }
            else if (promoPeriod == null)
            {
                ValbezoDebug.LogError("[Shop] Unable to properly parse the promo date : " + datePeriod);
                return null;
            }

            float result;
            // The percentage branch is tested first; if the float parse fails it falls through to
            // the other groups, which cannot match, ending in the error below.
            if (match.Groups["percentageNumber"].Success
                && float.TryParse(match.Groups["percentageNumber"].Value, 
                    NumberStyles.Any, 
                    CultureInfo.InvariantCulture,
                    out result))
            {
                newPromo = new PercentagePricePromo(result);
            }
            else if (match.Groups["replacingPrice"].Success)
            {
                string replacingPriceText = match.Groups["replacingPrice"].Value;

                // The entry name is passed so a price without an explicit currency can be resolved
                // for that entry.
                newPromo = new ReplacingPricePromo(VirtualPrice.Parse(replacingPriceText, entryName));
            }
            else if (match.Groups["twoForOne"].Success)
            {
                newPromo = new TwoForOneQuantityPromo();
            }
            else
            {
                ValbezoDebug.LogError("[Shop] Unable to properly parse the promo type " + type);
                return null;
            }

            // Every returned promo carries a non-null period, so Activated depends only on the
            // date.
            newPromo.PromoPeriod = promoPeriod;

            return newPromo;
        }
    }
}
