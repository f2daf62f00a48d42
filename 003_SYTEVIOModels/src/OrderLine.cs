/*
 * Persisted cargo line of an order action: quantity, colli, description, gross and net weights per
 * piece and in total, transport unit, freight type and price. TotalWeight and TotalWeightNetto
 * derive weights on every read. BeforeSaving rewrites the stored totals from the per-piece
 * weights, so the stored totals and the per-piece weights agree when a line is saved.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;

namespace SYTEVIO.Models
{
    public class OrderLine : ModelBase
    {
        [MappedProperty]
        public int OrderAction_Id { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het aantal moet worden ingevuld."),
        DisplayName("Aantal")]
        public decimal Amount { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het aantal Colli moet ingevuld zijn."),
         DisplayName("Colli")]
        public decimal Colli { get; set; }

        [MappedProperty]
        [DisplayName("Laadreferentie")]
        public string LoadReference { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Er moet een omschrijving van de vracht worden gegeven."),
        DisplayName("Omschrijving")]
        public string Description { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het gewicht per stuk moet worden ingevuld."),
        DisplayName("KG per stuk")]
        public decimal KgEach { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het totaalgewicht moet ingevuld worden."),
        DisplayName("KG totaal")]
        public decimal KgTotal { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het nettogewicht per stuk moet worden ingevuld."),
        DisplayName("KG per stuk netto")]
        public decimal KgEachNetto { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het netto totaalgewicht moet worden ingevuld."),
        DisplayName("KG totaal netto")]
        public decimal KgTotalNetto { get; set; }

        [MappedProperty]
        [Required, DisplayName("Transport eenheid")]
        public int TransportationUnit_Id { get; set; }
        /// <summary>
        /// Cached unit loaded from TransportationUnit_Id on first read; the property is read-only,
        /// so a changed id isn't picked up once a unit is cached.
        /// </summary>
        private TransportationUnit transportationUnit;
        [AccessOnQuery("TransportationUnit_Id", true, false)]
        public TransportationUnit TransportationUnit
        {
            get
            {
                if (transportationUnit == null)
                {
                    transportationUnit = Get<TransportationUnit>(this.TransportationUnit_Id);
                }
                return transportationUnit;
            }
        }

        [MappedProperty]
        [Required, DisplayName("Soort vracht")]
        public FreightTypes FreightType { get; set; }

        [MappedProperty]
        [DisplayName("Prijs")]
        public decimal Price { get; set; }

        /// <summary>
        /// Parent action, looked up once from OrderAction_Id unless a caller has set it.
        /// </summary>
        private OrderAction orderAction;
        [AccessOnQuery("OrderAction_Id", true, false)]
        public OrderAction OrderAction
        {
            get
            {
                if (orderAction == null)
                    orderAction = Get<OrderAction>(this.OrderAction_Id);
                return orderAction;
            }
            set
            {
                this.orderAction = value;
            }
        }



        /// <summary>
        /// Fresh maps to V, Frozen to B, and every other freight type to D;
        /// OrderAction.GetOrderLineString shows this letter.
        /// </summary>
        public static String GetFreightTypeShortCode(SYTEVIO.Models.FreightTypes t)
        {
            switch (t)
            {
                case FreightTypes.Fresh:
                    return "V";
                case FreightTypes.Frozen:
                    return "B";
            }
            return "D";
        }

        public decimal TotalWeight
        {
            get
            {
                // The stored total is used only when KgEach is 0 and KgTotal is positive;
                // otherwise the result is KgEach times Amount. E.g. KgEach 12.5 and Amount 4 give
                // 50, KgEach 0 with KgTotal 80 gives 80, and both zero give 0.
                return ((this.KgEach == 0 && this.KgTotal > 0) ? this.KgTotal : this.KgEach * this.Amount);
            }
        }

        public decimal TotalWeightNetto
        {
            get
            {
                // Same rule applied to the net weights.
                return ((this.KgEachNetto == 0 && this.KgTotalNetto > 0) ? this.KgTotalNetto : this.KgEachNetto * this.Amount);
            }
        }

        public override void BeforeSaving()
        {
            // When a per-piece weight is set, the total is recomputed from it and a differing
            // entered total is overwritten; e.g. KgEach 10, Amount 3 and KgTotal 25 save KgTotal
            // 30. A zero per-piece weight leaves the entered total untouched.
            if (this.KgEach != 0 && this.KgTotal != this.KgEach * this.Amount)
                this.KgTotal = this.KgEach * this.Amount;

            if (this.KgEachNetto != 0 && this.KgTotalNetto != this.KgEachNetto * this.Amount)
                this.KgTotalNetto = this.KgEachNetto * this.Amount;
        }
    }
}
