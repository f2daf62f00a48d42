/*
 * Holds one price tier of a QuantityDiscount: the Price that QuantityDiscount.GetPrice returns
 * once an amount reaches Quantity. The tier is linked through QuantityDiscount_Id and sorted by
 * Quantity.
 */
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    [OrderBy(Columns = "Quantity")]
    public class DiscountPrice : ModelBase
    {

        #region Original properties

        [MappedProperty]
        public int QuantityDiscount_Id { get; set; }

        [MappedProperty]
        public decimal Quantity { get; set; }

        [MappedProperty]
        public decimal Price { get; set; }

        #endregion
    }
}
