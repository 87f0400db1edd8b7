namespace Valbezo
{
    /// <summary>
    /// Base class for a promo affecting a basic value
    /// </summary>
    /// <remarks>
    /// <see cref="Valbezo.Promo&lt;T&gt;.ApplyPromo"/> need only to handle the cases where the date is met. Does not 
    /// need to take in account the Activated property. The use of the promo needs to be done with this property
    /// in mind.
    /// </remarks>
    public abstract class Promo<T> : IPromo
    {
        /// <summary>
        /// Does not check Activated; callers must test it before applying.
        /// </summary>
        public abstract T ApplyPromo(T reference);

        /// <summary>
        /// Gets or sets the promo period. A promo with a period
        /// <c>null</c> will always be inactive. 
        /// </summary>
        /// <value>The promo period.</value>
        public PromoPeriod PromoPeriod { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Valbezo.Promo`1"/>: Is activated.
        /// </summary>
        /// <value><c>true</c> if activated; otherwise, <c>false</c>.</value>
        public bool Activated
        {
            get
            {
                // A null period means never active, regardless of the promo type.
                return this.PromoPeriod != null && this.PromoPeriod.NowInPeriod();
            }
        }
    }
}
