namespace Valbezo
{
    /// <summary>
    /// Represents a promo that replaces the basic price with
    /// another price
    /// </summary>
    public class ReplacingPricePromo : PricePromo
    {
        private VirtualPrice _replacingPrice;
        public ReplacingPricePromo(VirtualPrice replacingPrice)
        {
            _replacingPrice = replacingPrice;
        }

        public override VirtualPrice ApplyPromo(VirtualPrice basePrice)
        {
            // The base price is ignored entirely; the replacement may even be higher.
            return _replacingPrice;
        }
    }
}
