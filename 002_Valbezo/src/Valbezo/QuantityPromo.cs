namespace Valbezo
{
    /// <summary>
    /// Represents a promo modifying a quantity of items
    /// </summary>
    public abstract class QuantityPromo : Promo<int>
    {
        public abstract override int ApplyPromo(int baseQuantity);
    }
}
