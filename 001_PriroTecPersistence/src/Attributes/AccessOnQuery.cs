using System;

namespace PriroTec.Persistence.Attributes
{
    /// <summary>
    /// Attribute for properties in database table
    /// </summary>
    public class AccessOnQuery : Attribute
    {
        /// <summary>
        /// Construct, without access on select or update
        /// </summary>
        /// <param name="mappedOnQuery">SQl query</param>
        public AccessOnQuery(string mappedOnQuery) : this(mappedOnQuery, false, false)
        {
        }

        /// <summary>
        /// Construct, without access on update
        /// </summary>
        /// <param name="mappedOnQuery">SQl query</param>
        /// <param name="accessOnSelect">Set True to read data from result of the SQl query</param>
        public AccessOnQuery(string mappedOnQuery, bool accessOnSelect) : this(mappedOnQuery, accessOnSelect, false)
        {
        }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="mappedOnQuery">SQl query</param>
        /// <param name="accessOnSelect">Set True to read data from result of the SQl query</param>
        /// <param name="accessOnUpdate">Set True to access on update calls</param>
        public AccessOnQuery(string mappedOnQuery, bool accessOnSelect, bool accessOnUpdate)
        {
            // Records the query text and whether it applies on select and on update.
            MappedOnQuery = mappedOnQuery;
            AccessOnSelect = accessOnSelect;
            AccessOnUpdate = accessOnUpdate;
        }
        /// <summary>
        /// Get/Set AccessOnSelect
        /// </summary>
        public bool AccessOnSelect { get; set; }

        /// <summary>
        /// Get/Set AccessOnUpdate
        /// </summary>
        public bool AccessOnUpdate { get; set; }

        /// <summary>
        /// Get/Set MappedOnQuery
        /// </summary>
        public string MappedOnQuery { get; set; }
    }
}
