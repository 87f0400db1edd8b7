namespace Valbezo
{
    /// <summary>
    /// Represents a promo modifying a virtual price
    /// </summary>
    public abstract class PricePromo : Promo<VirtualPrice>
    {
        /// <summary>
        /// Re-declared abstract to pin the generic type to VirtualPrice for all price promos.
        /// </summary>
        public abstract override VirtualPrice ApplyPromo(VirtualPrice basePrice);
    }
}
