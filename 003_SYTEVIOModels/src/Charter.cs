/*
 * Describes a charter as a mapped record with required contact and address fields, listed by name,
 * whose Country is fetched on first read through Get<Country> using Country_Id and then kept in a
 * private field.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence;

namespace SYTEVIO.Models
{
    [OrderBy(Columns = "Name")]
    public class Charter : ModelBase
    {
        [MappedProperty]
        [Required]
        public string Name { get; set; }

        [MappedProperty]
        [Required]
        public string Address { get; set; }

        [MappedProperty]
        [Required]
        public string ZipCode { get; set; }

        [MappedProperty]
        [Required]
        public string City { get; set; }

        [MappedProperty]
        [Required]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "Country", Model = typeof(Country))]
        public int Country_Id { get; set; }

        [MappedProperty]
        [Required]
        public string Telephone { get; set; }

        [MappedProperty]
        public string Fax { get; set; }

        [MappedProperty]
        [Required]
        public string Email { get; set; }

        [MappedProperty]
        [Required]
        public string Website { get; set; }

        /// <summary>
        /// Cache for Country; a null result from the fetch is not cached, so the next read queries
        /// again.
        /// </summary>
        private Country country;
        [AccessOnQuery("Country_Id", true, false)]
        public Country Country
        {
            get
            {
                if (country == null)
                {
                    country = Get<Country>(Country_Id);
                }

                return country;
            }
            // Assigning a Country fills the cache only; Country_Id is left as it was, and
            // Country_Id is the mapped value.
            set { country = value; }
        }
    }
}
