/*
 * Models one invoice line, linked to its invoice, order and order action by id. Order and
 * OrderAction are fetched on first read and cached, while Files runs a new query on every read.
 * The line's Total and Tax percentage feed the tax sums computed in Invoice.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence;

namespace SYTEVIO.Models
{
    /// <summary>
    ///  Represents a line in an <see cref="Invoice"/>
    /// </summary>
    public class InvoiceLine : ModelBase
    {
        /// <summary>
        /// Caches for Order and OrderAction. They are not reset when Order_Id or OrderAction_Id
        /// change.
        /// </summary>
        private Order order = null;

        private OrderAction orderAction = null;
        #region Original properties

        [MappedProperty]
        public int Invoice_Id { get; set; }

        [MappedProperty]
        public int Order_Id { get; set; }

        [MappedProperty]
        public int OrderAction_Id { get; set; }

        [MappedProperty]
        [Required]
        public string Description { get; set; }

        [MappedProperty]
        public decimal PriceEach { get; set; }

        [MappedProperty]
        public decimal Amount { get; set; }

        [MappedProperty]
        public decimal Tax { get; set; }

        [MappedProperty]
        public decimal Total { get; set; }

        [MappedProperty]
        public string Ledger { get; set; }
        #endregion

        public Order Order
        {
            get
            {
                if (order == null)
                {
                    order = ModelBaseFunctions.Get<Order>(Order_Id);
                }
                return order;
            }
        }

        public OrderAction OrderAction
        {
            get
            {
                if (orderAction == null)
                {
                    orderAction = ModelBaseFunctions.Get<OrderAction>(OrderAction_Id);
                }
                return orderAction;
            }
        }

        public List<ActionFile> Files
        {
            get
            {
                // Not cached: each read builds a filter from OrderAction_Id and queries again, so
                // code that reads it repeatedly should keep the result.
                return ModelBaseFunctions.Find<ActionFile>("OrderAction_Id = " + OrderAction_Id);
            }
            // Ignores its value; the list always comes from the query above.
            set
            { }
        }
    }
}
