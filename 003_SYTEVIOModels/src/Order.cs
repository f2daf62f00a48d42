/*
 * Persisted order header for a customer, holding the pricing surcharges, state and discount
 * choice, and owning a list of order actions. Customer, User and the action lists are loaded
 * lazily from their ids on first read and cached in fields. TotalWeight and TotalPrice are
 * recomputed on every read by walking OrderActions and their OrderLines. Their results therefore
 * reflect whatever those cached lists hold at that moment.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;

namespace SYTEVIO.Models
{
    public class Order : ModelBase
    {
        [MappedProperty]
        [DataType(DataType.Date)]
        public DateTime OrderDate { get; set; }

        [MappedProperty]
        [Required,
        DisplayName("Opdrachtgever")]
        public int Customer_Id { get; set; }
        /// <summary>
        /// Cached customer; with no setter it is only ever filled from Customer_Id on first read.
        /// </summary>
        private Customer customer;
        [AccessOnQuery("Customer_Id", false, false)]
        public Customer Customer
        {
            get
            {
                if (customer == null)
                {
                    customer = Get<Customer>(this.Customer_Id);
                }
                return customer;
            }
        }

        /// <summary>
        /// Starts empty, and the getter replaces a stored null with an empty string, so Memo never
        /// reads as null.
        /// </summary>
        private string memo = String.Empty;
        [MappedProperty]
        public string Memo {
            get
            {
                if (memo == null)
                {
                    memo = String.Empty;
                }
                return memo;
            }
            set
            {
                memo = value;
            }
        }


        [MappedProperty]
        public Models.QuantityDiscountType QuantityDiscountType { get; set; }

        [MappedProperty]
        public bool IsCustomerOrder { get; set; }

        /// <summary>
        /// Maps the discount type to a Dutch display label; any value without a case yields an
        /// empty string.
        /// </summary>
        public string GetDiscountTypeString()
        {
            switch (this.QuantityDiscountType)
            {
                case Models.QuantityDiscountType.Bruto:
                    return "Bruto gewicht";
                case Models.QuantityDiscountType.Netto:
                    return "Netto gewicht";
                case Models.QuantityDiscountType.TransportationUnit:
                    return "Emballage";
                default:
                    return "";
            }
        }

        [MappedProperty]
        [DisplayName("Vaste order prijs")]
        public decimal FixedPrice { get; set; }


        [MappedProperty]
        [DisplayName("Brandstof toeslag")]
        public decimal FuelPrice { get; set; }


        [MappedProperty]
        [DisplayName("Tol toeslag")]
        public decimal TollSurcharge { get; set; }


        [MappedProperty]
        public int User_Id { get; set; }
        private User user;
        [AccessOnQuery("User_Id", false, false)]
        public User User
        {
            get
            {
                if (user == null)
                {
                    user = Get<User>(this.User_Id);
                }
                return user;
            }
        }

        [MappedProperty]
        public bool EmptyOrder { get; set; }

        [MappedProperty]
        public bool EditedOrder { get; set; }

        private string reference = "";
        [MappedProperty]
        [DisplayName("Referentie")]
        public string Reference
        {
            get
            {
                if (reference == null)
                {
                    reference = "";
                }
                return reference;
            }
            set
            {
                reference = value;
            }
        }

        [MappedProperty]
        public Models.OrderStateEnum OrderState { get; set; }

        [MappedProperty]
        public decimal WaitHours { get; set; }

        /// <summary>
        /// Cache for the actions. An order whose Id is 0 or less gets a new empty list instead of a
        /// query, and that list stays cached after the order is saved until the setter replaces it.
        /// </summary>
        private PersistenceList<Models.OrderAction> orderActions;

        [AccessOnQuery("Order_Id", false, true)]
        public PersistenceList<Models.OrderAction> OrderActions
        {
            get
            {
                if (orderActions == null)
                {
                    if (this.Id > 0)
                    {
                        // Actions are sorted by ActionIndex, with Id breaking ties.
                        orderActions = Find<Models.OrderAction>("Order_Id = " + this.Id.ToString() + " ORDER BY ActionIndex, Id");
                    }
                    else
                    {
                        orderActions = new PersistenceList<Models.OrderAction>();
                    }
                }
                return orderActions;
            }
            set
            {
                orderActions = value;
            }
        }

        private PersistenceList<Models.OrderAction> unplannedOrderActions;
        [AccessOnQuery("Order_Id", false, true)]
        public PersistenceList<Models.OrderAction> UnplannedOrderActions
        {
            get
            {
                if (unplannedOrderActions == null)
                {
                    // Unplanned actions are those with Ride_Id 0, ordered by OrderIndex; unlike
                    // OrderActions, this query runs whatever the Id is.
                    unplannedOrderActions = Find<Models.OrderAction>("Ride_Id = 0 AND Order_Id = " + this.Id.ToString() + " ORDER BY OrderIndex");
                }
                return unplannedOrderActions;
            }
            set
            {
                unplannedOrderActions = value;
            }
        }

        public decimal TotalWeight
        {
            get
            {
                // Sums OrderLine.TotalWeight over every line of every action; e.g. one action with
                // a 100 kg line and another with a 50 kg line gives 150.
                return OrderActions.Sum(x => x.OrderLines.Sum(y => y.TotalWeight));
            }
        }

        public decimal TotalPrice
        {
            get
            {
                if (FixedPrice == 0)
                {
                    return OrderActions.Sum(x => x.OrderLines.Sum(y => y.Price)) + this.FuelPrice + this.TollSurcharge;
                }
                else
                {
                    return FixedPrice + this.FuelPrice;
                }
            }
        }

        /// <summary>
        /// Empty override, so no fields are normalized before an order is saved.
        /// </summary>
        public override void BeforeSaving()
        {

        }

    }
}
