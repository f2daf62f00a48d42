/*
 * One freight line of a saved favorite order action, tied to its parent by FavoriteOrderAction_Id.
 * Its quantities, weights, transport unit and freight kind are mapped columns, with display names
 * and Dutch required-field messages for form validation.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SYTEVIO.Models
{
    public class FavoriteOrderLine : ModelBase
    {
        [MappedProperty]
        public int FavoriteOrderAction_Id { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het aantal moet worden ingevuld.")]
        [DisplayName("Aantal")]
        public decimal Amount { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het aantal Colli moet ingevuld zijn.")]
        [DisplayName("Colli")]
        public decimal Colli { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Er moet een omschrijving van de vracht worden gegeven.")]
        [DisplayName("Omschrijving")]
        public string Description { get; set; }

        /// <summary>
        /// Total weight in kilograms; KgTotalNetto below is a separate entered value, and neither
        /// weight is derived from the other.
        /// </summary>
        [MappedProperty]
        [Required(ErrorMessage = "Het totaalgewicht moet ingevuld worden.")]
        [DisplayName("KG totaal")]
        public decimal KgTotal { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Het netto totaalgewicht moet worden ingevuld.")]
        [DisplayName("KG totaal netto")]
        public decimal KgTotalNetto { get; set; }

        [MappedProperty]
        [Required]
        [DisplayName("Transport eenheid")]
        public int TransportationUnit_Id { get; set; }

        [MappedProperty]
        [Required]
        [DisplayName("Soort vracht")]
        public FreightTypes FreightType { get; set; }

        /// <summary>
        /// Overrides the base hook with no work, so the line is not changed before saving.
        /// </summary>
        public override void BeforeSaving()
        {
            
        }
    }
}
