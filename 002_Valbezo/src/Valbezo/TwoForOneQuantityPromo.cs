namespace Valbezo
{
    /// <summary>
    /// Represents a promo that gives the user two times the quantity
    /// of a given item.
    /// </summary>
    public class TwoForOneQuantityPromo : QuantityPromo
    {
        public TwoForOneQuantityPromo()
        {
            
        }

        public override int ApplyPromo(int baseQuantity)
        {
            // e.g. 5 becomes 10; very large quantities overflow int without a check.
            return baseQuantity * 2;
        }
    }
}
