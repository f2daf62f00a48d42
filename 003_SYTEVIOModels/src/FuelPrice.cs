/*
 * Fuel surcharge stored with the date it starts to apply; that date displays and edits in
 * day-month-year format.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace SYTEVIO.Models
{
    public class FuelPrice : ModelBase
    {
        [MappedProperty]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime StartDate { get; set; }

        [MappedProperty]
        public decimal Addition { get; set; }
    }
}
