/*
 * Describes a vehicle record whose mapped properties are persisted through the persistence
 * attributes, with the license plate always held in upper case. Country and Charter are fetched by
 * their id fields on first read and cached in private fields; Charter is fetched only when
 * IsCharter is set. BeforeSaving swaps null coordinates for empty strings. ApkCheck flags a car
 * whose APK date is within 14 days or already past, as long as Charter_Id is zero.
 */
using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System.ComponentModel.DataAnnotations;
using System;

namespace SYTEVIO.Models
{
    [OrderBy(Columns = "CarLicense")]
    public class Car : ModelBase
    {
        /// <summary>
        /// Caches for the Country and Charter getters. Once filled, they are kept even if
        /// Country_Id or Charter_Id change later.
        /// </summary>
        private Country country = null;
        private Charter charter = null;

        #region Original properties

        [MappedProperty]
        [Required]
        public string CarLicense
        {
            get
            {
                return carLicense;
            }
            set
            {
                // Stored upper case. A null value is stored as null.
                carLicense = value;
                carLicense = carLicense?.ToUpper();
            }
        }

        [MappedProperty]
        [Required]
        public int MaxLoad { get; set; }

        [MappedProperty]
        [Required]
        public string CarType { get; set; }

        [MappedProperty]
        [Required]
        public string Brand { get; set; }

        [MappedProperty]
        [Required]
        public string Number { get; set; }

        [MappedProperty]
        [Required]
        public string Type { get; set; }

        [MappedProperty]
        [Required]
        public int Country_Id { get; set; }

        [MappedProperty]
        public int Charter_Id { get; set; }

        [MappedProperty]
        public bool IsCharter { get; set; }

        [MappedProperty]
        public string Telephone { get; set; }

        [MappedProperty]
        public string CurrentLatitude { get; set; }

        [MappedProperty]
        public string CurrentLongitude { get; set; }

        [MappedProperty]
        [Required]
        [System.ComponentModel.DataAnnotations.DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime DateAPK { get; set; }

        [MappedProperty]
        [Required]
        [System.ComponentModel.DataAnnotations.DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime DateFirstAscription { get; set; }

        [MappedProperty]
        public bool Active { get; set; }

        /// <summary>
        /// Backing field for CarLicense. It starts empty rather than null, so an unset license
        /// reads as an empty string.
        /// </summary>
        private string carLicense = string.Empty;
        #endregion

        #region Expanded properties

        [AccessOnQuery("Country_Id", true)]
        public Country Country
        {
            get
            {
                // If Get returns null, the field stays null and the next read queries again.
                if (country == null)
                {
                    country = ModelBaseFunctions.Get<Country>(Country_Id);
                }
                return country;
            }
        }

        public override void BeforeSaving()
        {
            // Replaces null coordinates with empty strings so neither is stored as null. The other
            // optional strings are left as they are.
            if (CurrentLongitude == null)
            {
                CurrentLongitude = "";
            }
            if (CurrentLatitude == null)
            {
                CurrentLatitude = "";
            }
        }

        public Charter Charter
        {
            get
            {
                // Without IsCharter the getter returns null whatever Charter_Id holds, and it
                // leaves the cache untouched.
                if (IsCharter)
                {
                    if (charter == null)
                    {
                        charter = ModelBaseFunctions.Get<Charter>(Charter_Id);
                    }
                    return charter;
                }
                return null;
            }
        }

        public bool ApkCheck
        {
            get
            {
                try
                {
                    // Counts the days from 14 days before the APK date to today. With an APK date
                    // 10 days ahead this gives 4, so the check is true; with 20 days ahead it
                    // gives -6, so the check is false.
                    TimeSpan result = (DateTime.Now.Date - DateAPK.Date.AddDays(-14));
                    // A car with a non-zero Charter_Id is never flagged, however close its APK
                    // date is.
                    if ((result.Days >= 0 || DateAPK < DateTime.Now) && Charter_Id == 0)
                    {
                        return true;
                    }
                    return false;
                }
                catch
                {
                    // An unset DateAPK is DateTime.MinValue, and AddDays(-14) on it throws
                    // ArgumentOutOfRangeException. That exception lands here and yields false.
                    return false;
                }
            }
        }
        #endregion

    }
}
