/*
 * Persisted stop within an order, either loading or unloading at a load address on a date and time
 * window, and optionally assigned to a ride. It links upward to its Order and Ride and downward to
 * its OrderLines and ActionFiles, each loaded lazily from the matching id and cached. The helpers
 * walk OrderLines to build HTML fragments describing the cargo and to total weights and amounts.
 * BeforeSaving fills null text fields with defaults before persistence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;

using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;

namespace SYTEVIO.Models
{
    /// <summary>
    /// Default sort: ActionIndex, then the table-qualified Id, matching the order used by
    /// Order.OrderActions.
    /// </summary>
    [OrderBy(Columns = "ActionIndex, orderactions.Id")]
    public class OrderAction : ModelBase
    {
        [MappedProperty]
        [DisplayName("Soort")]
        public Models.OrderActionTypeEnum OrderActionType { get; set; }
        [MappedProperty]
        public string LastFleetState { get; set; }

        [MappedProperty]
        [Required, DisplayName("Laadadres")]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "LoadAddress", Model = typeof(Models.LoadAddress))]
        public int LoadAddress_Id { get; set; }

        /// <summary>
        /// Public backing field, so callers can set it directly; the property falls back to a
        /// lookup by LoadAddress_Id while it is null.
        /// </summary>
        public LoadAddress loadAddress;
        public LoadAddress LoadAddress
        {
            get
            {
                if (loadAddress == null)
                {
                    loadAddress = Get<Models.LoadAddress>(LoadAddress_Id);
                }
                return loadAddress;
            }
            set
            {
                loadAddress = value;
            }
        }

        /// <summary>
        /// Date, TimeStart and TimeEnd are separate DateTime values; their display formats show
        /// only the day, or only hours and minutes.
        /// </summary>
        [MappedProperty]
        [Required(ErrorMessage = "De laad-/losdatum bij een order actie is verplicht.")]
        [DisplayName("Laaddatum")]
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime Date { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "De starttijd bij een order actie is verplicht.")]
        [DisplayName("Laad start tijd")]
        [DataType(DataType.Time)]
        [DisplayFormat(DataFormatString = "{0:HH:mm}", ApplyFormatInEditMode = true)]
        public DateTime TimeStart { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "De eindtijd bij een order actie is verplicht.")]
        [DisplayName("Laad stop tijd")]
        [DataType(DataType.Time)]
        [DisplayFormat(DataFormatString = "{0:HH:mm}", ApplyFormatInEditMode = true)]
        public DateTime TimeEnd { get; set; }

        [MappedProperty]
        public string Lifetime_Id { get; set; }

        /// <summary>
        /// The Join attribute lets queries place the parent order straight into Order; otherwise
        /// the getter looks it up once from Order_Id.
        /// </summary>
        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "Order", Model = typeof(Order))]
        public int Order_Id { get; set; }
        private Order order;
        public Order Order
        {
            get
            {
                if (order == null)
                    order = Get<Order>(this.Order_Id);
                return order;
            }
            set
            {
                this.order = value;
            }
        }

        /// <summary>
        /// Ride_Id 0 marks an action without a ride; Order.UnplannedOrderActions filters on that
        /// value.
        /// </summary>
        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "Ride", Model = typeof(Ride))]
        public int Ride_Id { get; set; }
        private Ride ride;
        public Ride Ride
        {
            get
            {
                if (ride == null)
                    ride = Get<Ride>(this.Ride_Id);
                return ride;
            }
            set
            {
                this.ride = value;
            }
        }

        [MappedProperty]
        public string CMR { get; set; }

        [MappedProperty]
        public string Comment { get; set; }

        [MappedProperty]
        public string Memo { get; set; }

        [MappedProperty]
        public string PlannerComment { get; set; }

        [MappedProperty]
        public int Packing_Loaded { get; set; }

        [MappedProperty]
        public int Packing_Unloaded { get; set; }

        /// <summary>
        /// OrderIndex orders unplanned actions in Order.UnplannedOrderActions, while ActionIndex
        /// orders the actions within an order.
        /// </summary>
        [MappedProperty]
        public int OrderIndex { get; set; }

        [MappedProperty]
        public int ActionIndex { get; set; }

        [MappedProperty]
        public bool IsDone { get; set; }

        [MappedProperty]
        public bool InDepot { get; set; }

        [MappedProperty]
        public string OutSourcingAddress { get; set; }

        [MappedProperty]
        public bool OutSourced { get; set; }

        [MappedProperty]
        public bool IsVisible { get; set; }

        [MappedProperty]
        public bool PlanningSend { get; set; }

        /// <summary>
        /// Lines are children keyed by OrderAction_Id and cached; every helper method below
        /// iterates this list.
        /// </summary>
        private PersistenceList<Models.OrderLine> orderLines;
        [AccessOnQuery("OrderAction_Id", false, true)]
        public PersistenceList<Models.OrderLine> OrderLines
        {
            get
            {
                if (orderLines == null)
                {
                    orderLines = GetChilds<Models.OrderLine>("OrderAction_Id", this.Id);
                }
                return orderLines;
            }
            set
            {
                orderLines = value;
            }
        }

        /// <summary>
        /// Attached files load the same way, but with no setter the cached list can't be replaced
        /// from outside.
        /// </summary>
        private List<ActionFile> files;
        public List<ActionFile> Files
        {
            get
            {
                if (files == null)
                {
                    files = GetChilds<ActionFile>("OrderAction_Id", this.Id);
                }
                return files;
            }
        }

        /// <summary>
        /// Builds one div per line with amount and unit short code, colli, description, total
        /// weight, load reference and a right-floated freight type letter. Entered text is
        /// HTML-encoded and numbers are formatted, e.g. Amount 3 with KgEach 12.5 shows "37.5KG".
        /// Each line reads its TransportationUnit, which may trigger a lookup.
        /// </summary>
        public string GetOrderLineString()
        {
            String s = "";
            foreach (Models.OrderLine ol in OrderLines)
            {
                s += "<div style=\"margin-top: 5px\"><span>" + ol.Amount.ToString("0.##") + WebUtility.HtmlEncode(ol.TransportationUnit.ShortCode) + "</span><span> colli:" + ol.Colli.ToString("#0.0#") + "</span><span> " + WebUtility.HtmlEncode(ol.Description) + " " + ol.TotalWeight.ToString("0.##") + "KG</span> Referentie: " + WebUtility.HtmlEncode(ol.LoadReference) + "<span style=\"float: right; font-size: 16px; font-weight: bold;\">" + SYTEVIO.Models.OrderLine.GetFreightTypeShortCode(ol.FreightType) + "</span></div>";
            }
            return s;
        }

        /// <summary>
        /// Plainer variant: each line's text ends in a br tag, and its load reference sits on its
        /// own line, with no freight type letter.
        /// </summary>
        public string GetOrderLineViewString()
        {
            String s = "";
            foreach (Models.OrderLine ol in OrderLines)
            {
                s += ol.Amount.ToString("0.##") + " " + WebUtility.HtmlEncode(ol.TransportationUnit.ShortCode) + " " + ol.Colli.ToString("#0.0#") + " " + WebUtility.HtmlEncode(ol.Description) + " " + ol.TotalWeight.ToString("0.##") + "KG" + "<br/>"+
                    " Referentie: " + WebUtility.HtmlEncode(ol.LoadReference) + "<br/>" ;
            }
            return s;
        }

        /// <summary>
        /// Sums the stored KgTotal of each line rather than TotalWeight, so the result depends on
        /// the totals that OrderLine.BeforeSaving keeps in step with KgEach times Amount; the netto
        /// variant below does the same with KgTotalNetto.
        /// </summary>
        public decimal GetTotalBrutoWeight()
        {
            decimal totalWeight = 0;
            this.OrderLines.ForEach(x => { totalWeight += x.KgTotal; });
            return totalWeight;
        }

        public decimal GetTotalNettoWeight()
        {
            decimal totalWeight = 0;
            this.OrderLines.ForEach(x => { totalWeight += x.KgTotalNetto; });
            return totalWeight;
        }

        public decimal GetTotalAmount()
        {
            decimal total = 0;
            this.OrderLines.ForEach(x => { total += x.Amount; });
            return total;
        }

        /// <summary>
        /// Returns the sum of line amounts only for a Load action and 0 for any other type;
        /// GetTotalUnLoadAmount mirrors this for Unload.
        /// </summary>
        public decimal GetTotalLoadAmount()
        {
            decimal totalLoaded = 0;
            if (this.OrderActionType == Models.OrderActionTypeEnum.Load)
            {
                this.OrderLines.ForEach(x => { totalLoaded += x.Amount; });
            }
            return totalLoaded;
        }

        public decimal GetTotalUnLoadAmount()
        {
            decimal totalUnLoaded = 0;
            if (this.OrderActionType == Models.OrderActionTypeEnum.Unload)
            {
                this.OrderLines.ForEach(x => { totalUnLoaded += x.Amount; });
            }
            return totalUnLoaded;
        }

        /// <summary>
        /// Replaces null text fields with empty strings before saving, except LastFleetState, which
        /// defaults to the text "None".
        /// </summary>
        public override void BeforeSaving()
        {
            if (CMR == null)
            {
                this.CMR = "";
            }
            if (LastFleetState == null)
            {
                LastFleetState = "None";
            }
            if (Comment == null)
            {
                Comment = "";
            }
            if (Lifetime_Id == null)
            {
                Lifetime_Id = "";
            }
            if (Memo == null)
            {
                Memo = "";
            }
            if(OutSourcingAddress == null)
            {
                OutSourcingAddress = "";
            }
        }
    }
}
