/*
 * Holds a trailer's identity, dimensions and key dates as mapped fields, sorted by licence number.
 * InspectionCheck and CfkCheck report true from 14 days before the matching date onward. Both
 * report false for a date left at its default.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence;


namespace SYTEVIO.Models
{
    /// <summary>
    /// LicenceNumber is stored in upper case, so sorting and comparing by it ignores the case the
    /// plate was typed in. Assigning null stores null.
    /// </summary>
    [OrderBy(Columns = "LicenceNumber")]
    public class Trailer : ModelBase
    {
        [MappedProperty]
        [Required]
        public string Number { get; set; }

        private string licenceNumber;
        [MappedProperty]
        [Required]
        public string LicenceNumber { get { return licenceNumber; } set { licenceNumber = value?.ToUpper(); } }

        [MappedProperty]
        [Required]
        public string VehicleType { get; set; }

        [MappedProperty]
        [Required]
        public string TradeName { get; set; }

        [MappedProperty]
        [Required]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime DateFirstAdmission { get; set; }

        [MappedProperty]
        [Required]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime Inspection { get; set; }

        [MappedProperty]
        [Required]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime CfkDate { get; set; }

        [MappedProperty]
        [Required]
        public string Brand { get; set; }

        [MappedProperty]
        [Required]
        public int AssemblageBlocks { get; set; }

        [MappedProperty]
        [Required]
        public int AssemblageEuros { get; set; }

        [MappedProperty]
        [Required]
        public decimal InternallyHeight { get; set; }

        [MappedProperty]
        public string Memo { get; set; }

        [MappedProperty]
        public bool Active { get; set; }

        /// <summary>
        /// An inspection 20 days ahead gives now minus (date minus 14 days) = -6 days, so the
        /// result is false. One 10 days ahead gives +4, so true, and a date already past is true as
        /// well.
        /// </summary>
        public bool InspectionCheck
        {
            get
            {
                // A DateTime never set is 01-01-0001, which is year 1, so it counts as no date and
                // gives false.
                if (Inspection.Year > 1)
                {
                    // TotalDays keeps parts of a day, so the window starts exactly 14 days before;
                    // the second test is covered by the first.
                    if (((DateTime.Now - Inspection.AddDays(-14)).TotalDays >= 0) || Inspection < DateTime.Now)
                    {
                        return true;
                    }

                    return false;

                }

                return false;

            }
        }

        /// <summary>
        /// Uses the same 14-day window as InspectionCheck, applied to CfkDate; any exception while
        /// checking returns false instead of reaching the caller.
        /// </summary>
        public bool CfkCheck
        {
            get
            {
                try
                {
                    // Year > 1 also keeps AddDays(-14) away from the first days of year 1, where
                    // subtracting would go below DateTime.MinValue.
                    if (CfkDate.Year > 1)
                    {
                        if (((DateTime.Now - CfkDate.AddDays(-14)).TotalDays >= 0) || CfkDate < DateTime.Now)
                        {
                            return true;
                        }

                        return false;

                    }

                    return false;
                }
                catch
                {
                    return false;
                }

            }
        }
    }
}
