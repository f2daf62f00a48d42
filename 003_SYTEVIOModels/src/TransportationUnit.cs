/*
 * Persisted transport unit type with a name, size, short code and deposit value, listed by name by
 * default. Its ShortCode appears in the order line summaries built by OrderAction.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    [OrderBy(Columns = "Name")]
    public class TransportationUnit : ModelBase
    {
        [MappedProperty]
        [Required, DisplayName("Naam")]
        public String Name { get; set; }

        [MappedProperty]
        [Required, DisplayName("Afmeting")]
        public String Size { get; set; }

        [MappedProperty]
        [Required, DisplayName("Afkorting")]
        public String ShortCode { get; set; }

        [MappedProperty]
        [Required, DisplayName("Statiegeldwaarde")]
        public decimal DepositValue { get; set; }
    }
}
