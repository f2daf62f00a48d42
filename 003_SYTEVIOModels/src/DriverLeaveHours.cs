/*
 * Leave balance for one driver and one year, stored as mapped columns. The remaining days are
 * computed from the stored figures, the driver record loads on first access, and the driver's
 * leave entries are fetched by query.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Factory;
using System;
using System.Collections.Generic;

namespace SYTEVIO.Models
{
    public class DriverLeaveHours : ModelBase
    {
        private Driver driver;

        [MappedProperty]
        public int Driver_Id { get; set; }

        [MappedProperty]
        public int Year { get; set; }

        [MappedProperty]
        public decimal MaxLeaveDays { get; set; }

        [MappedProperty]
        public decimal UsedDays { get; set; }

        [MappedProperty]
        public string Memo { get; set; }

        /// <summary>
        /// Computed, not stored: a maximum of 25 with 7.5 used gives 17.5; it goes negative when
        /// used days exceed the maximum.
        /// </summary>
        public decimal AvailableDays => MaxLeaveDays - UsedDays;

        [AccessOnQuery("Driver_Id")]
        public Driver Driver
        {
            get
            {
                // Loads once and caches the result; with Driver_Id at zero or below it returns
                // null, and a later Driver_Id change does not reload it.
                if (driver == null)
                {
                    if (Driver_Id > 0)
                    {
                        driver = Driver_Id.Get<Driver>();
                    }
                }

                return driver;
            }
            set
            {
                driver = value;
            }
        }

        /// <summary>
        /// Uses its own year argument rather than Year, and matches non-deleted leaves by StartTime
        /// alone within that calendar year.
        /// </summary>
        public List<DriverLeave> Leaves(int year)
        {
            DateTime start = new DateTime(year, 1, 1);
            DateTime end = new DateTime(year, 12, 31, 23, 59, 59);

            return "StartTime between @start AND @end AND Driver_Id = @driverid AND Deleted = 0 ORDER BY Driver_Id, StartTime, EndTime"
                .Join<DriverLeave>(new { start = start, end = end, driverid = Driver_Id });
        }
    }
}
