namespace Valbezo
{
    /// <summary>
    /// Represents a promo that reduces percentage of a virtual price when it's applied.
    /// </summary>
    public class PercentagePricePromo : PricePromo
    {
        /// <summary>
        /// Percentage of the base price that remains to be paid, not the discount: 80 means pay
        /// 80%.
        /// </summary>
        private float _percentage;
        public PercentagePricePromo(float percentage)
        {
            _percentage = percentage;
        }

        public float Percentage
        {
            get
            {
                return this._percentage;
            }
        }

        public float ReductionPercentage
        {
            get
            {
                // Discount shown to the player; e.g. Percentage 80 gives a reduction of 20.
                return 100f - _percentage;
            }
        }

        public override VirtualPrice ApplyPromo(VirtualPrice basePrice)
        {
            // e.g. base 250 at 80 percent gives 200; rounding depends on VirtualPrice's operators.
            return basePrice * this._percentage / 100f;
        }
    }
}
