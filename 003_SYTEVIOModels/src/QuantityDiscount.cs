/*
 * Models a per-customer pricing rule scoped by region, country and transportation unit, ordered by
 * customer, country and discount type. Its price tiers are DiscountPrice children loaded by
 * QuantityDiscount_Id and cached. GetPrice picks the last tier whose Quantity does not exceed a
 * given amount. The related customer, country, region and both transportation units are fetched by
 * id on first read and cached in private fields; none of them has a setter.
 */
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence;

namespace SYTEVIO.Models
{
    /// <summary>
    ///  Represents a customer rule, affecting the price per ton per arrival point
    /// </summary>
    [OrderBy(Columns = "Customer_Id, Country_Id, DiscountType")]
    public class QuantityDiscount : ModelBase
    {
        /// <summary>
        /// Caches for the lazy getters. They hold the first fetched value even if the ids change,
        /// and only Prices can be replaced through a setter.
        /// </summary>
        private Customer customer = null;
        private PersistenceList<DiscountPrice> prices = null;
        private TransportationUnit transportationUnit = null;
        private TransportationUnit otherTransportationUnit = null;
        private Country country = null;
        private Region region = null;

        #region Original properties


        [MappedProperty]
        public int Customer_Id { get; set; }

        [MappedProperty]
        public int Region_Id { get; set; }

        [MappedProperty]
        public int Country_Id { get; set; }

        [MappedProperty]
        public QuantityDiscountType DiscountType { get; set; }

        [MappedProperty]
        public decimal MinimumTotalPrice { get; set; }

        [MappedProperty]
        public int TransportationUnit_Id { get; set; }

        [MappedProperty]
        public decimal MoreThanQuantity { get; set; }

        [MappedProperty]
        public QuantityDiscountType MoreThanDiscountType { get; set; }

        [MappedProperty]
        public decimal OtherTransportationUnitsPercentage { get; set; }

        [MappedProperty]
        public int OtherTransportationUnit_Id { get; set; }


        #endregion

        #region Expanded properties


        [AccessOnQuery("QuantityDiscount_Id", false, true)]
        public PersistenceList<DiscountPrice> Prices
        {
            get
            {
                if (prices == null)
                {
                    // Loaded once; GetPrice relies on both the contents and the order of this
                    // list.
                    prices = ModelBaseFunctions.GetChilds<DiscountPrice>("QuantityDiscount_Id", Id);
                }
                return prices;
            }
            set
            {
                prices = value;
            }
        }

        public Country Country
        {
            get
            {
                if (country == null)
                {
                    country = ModelBaseFunctions.Get<Country>(Country_Id);
                }
                return country;
            }
        }

        public Region Region
        {
            get
            {
                if (region == null)
                {
                    region = ModelBaseFunctions.Get<Region>(Region_Id);
                }
                return region;
            }
        }

        /// <summary>
        /// Get the price to calculate with, based on the amount in tonnes
        /// </summary>
        /// <param name="amount">Amount in the order</param>
        /// <returns>Price, decimal.Zero when no price is found</returns>
        public decimal GetPrice(decimal amount)
        {
            // FindLast returns the last tier with Quantity <= amount. That is the highest tier
            // reached only if Prices is in ascending Quantity order, as DiscountPrice's OrderBy
            // asks. For example, with tiers at 0, 10 and 25 priced 50, 45 and 40, an amount of 18
            // matches 0 and 10, so 45 comes back.
            DiscountPrice buf = this.Prices.FindLast(x => x.Quantity <= amount);
            // An amount below every tier, or an empty tier list, gives zero; for example, an
            // amount of 5 when the lowest tier starts at 10.
            return (buf != null ? buf.Price : decimal.Zero);
        }

        /// <summary>
        /// Turns a discount type into its display label. The three known values get fixed text, and
        /// any other value falls back to its enum name.
        /// </summary>
        public string QuantityDiscountTypeString(QuantityDiscountType discountType)
        {
            switch (discountType)
            {
                case QuantityDiscountType.Bruto:
                    return "Bruto";
                case QuantityDiscountType.Netto:
                    return "Netto";
                case QuantityDiscountType.TransportationUnit:
                    return "Emballage";
                default:
                    // Values outside the three cases print as their enum name, or as their number
                    // if they are not defined in the enum.
                    return discountType.ToString();
            }
        }

        [AccessOnQuery("Customer_Id")]
        public Customer Customer
        {
            get
            {
                if (customer == null)
                {
                    customer = ModelBaseFunctions.Get<Customer>(Customer_Id);
                }
                return customer;
            }
        }

        [AccessOnQuery("Id", true, false)]
        public TransportationUnit TransportationUnit
        {
            get
            {
                if (transportationUnit == null)
                {
                    // TransportationUnit and OtherTransportationUnit share a type but use separate
                    // ids and separate caches.
                    transportationUnit = ModelBaseFunctions.Get<TransportationUnit>(TransportationUnit_Id);
                }
                return transportationUnit;
            }
        }

        [AccessOnQuery("Id", true, false)]
        public TransportationUnit OtherTransportationUnit
        {
            get
            {
                if (otherTransportationUnit == null)
                {
                    otherTransportationUnit = ModelBaseFunctions.Get<TransportationUnit>(OtherTransportationUnit_Id);
                }
                return otherTransportationUnit;
            }
        }
        #endregion
    }
}
