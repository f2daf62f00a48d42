/*
 * Records one leave request of a driver, with its period, reason, number of days and acceptance
 * state; the Driver is loaded from Driver_Id on first read.
 */
using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;
using System.ComponentModel.DataAnnotations;

namespace SYTEVIO.Models
{
    public class DriverLeave : ModelBase
    {
        [MappedProperty]
        [Required]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "Driver", Model = typeof(Driver))]
        public int Driver_Id { get; set; }

        [MappedProperty]
        [Required]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime StartTime { get; set; }

        [MappedProperty]
        [Required]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime EndTime { get; set; }

        [MappedProperty]
        public bool AllDay { get; set; }

        [MappedProperty]
        [Required]
        public string Reason { get; set; }

        /// <summary>
        /// Decimal, so partial days such as 0.5 can be stored; nothing here derives it from
        /// StartTime and EndTime.
        /// </summary>
        [MappedProperty]
        [Required]
        public decimal Days { get; set; }

        [MappedProperty]
        [Required]
        public bool Accepted { get; set; }

        [MappedProperty]
        public bool Mailed { get; set; }

        [MappedProperty]
        public string RejectReason { get; set; }

        [MappedProperty]
        public bool Deleted { get; set; }

        /// <summary>
        /// Cache for Driver. It stays null when Driver_Id is 0 or less, so a leave without a driver
        /// yields null and runs no query, and a null fetch result is retried on the next read.
        /// </summary>
        private Driver driver;

        [AccessOnQuery("Driver_Id", false, false)]
        public Driver Driver
        {
            get
            {
                if (driver == null)
                {
                    if (Driver_Id > 0)
                    {
                        driver = Get<Driver>(Driver_Id);
                    }

                }

                return driver;
            }

            // Assigning a Driver does not change Driver_Id.
            set
            {
                driver = value;
            }
        }
    }
}
