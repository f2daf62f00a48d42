/*
 * Saved template for an order action, holding its kind, customer, load address and name. Its
 * freight lines are FavoriteOrderLine rows that point back through FavoriteOrderAction_Id and load
 * on first read.
 */
using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Factory;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SYTEVIO.Models
{
    /// <summary>
    /// Sorted by its own Id.
    /// </summary>
    [OrderBy(Columns = "Id")]
    public class FavoriteOrderAction : ModelBase
    {
        private PersistenceList<FavoriteOrderLine> orderLines;

        [MappedProperty]
        [DisplayName("Soort")]
        public OrderActionTypeEnum OrderActionType { get; set; }

        [MappedProperty]
        [Required]
        [DisplayName("Laadadres")]
        public int LoadAddress_Id { get; set; }

        [MappedProperty]
        [Required]
        [DisplayName("Klant")]
        public int Customer_Id { get; set; }

        [MappedProperty]
        [Required]
        public string Name { get; set; }


        [AccessOnQuery("FavoriteOrderAction_Id", false, true)]
        public PersistenceList<FavoriteOrderLine> OrderLines
        {
            get
            {
                // Fetched once by matching each child's FavoriteOrderAction_Id to this Id; the
                // cached list stays until the setter replaces it.
                if (orderLines == null)
                {
                    orderLines = ModelBaseFunctions.GetChilds<FavoriteOrderLine>("FavoriteOrderAction_Id", Id);
                }

                return orderLines;
            }

            set
            {
                orderLines = value;
            }
        }

        /// <summary>
        /// Overrides the base hook with no work, so nothing is adjusted before this record is
        /// saved.
        /// </summary>
        public override void BeforeSaving()
        {
            
        }
    }
}
