using System;

namespace PriroTec.Persistence.Attributes
{
    /// <summary>
    /// Attribute for properties in database table
    /// </summary>
    public class OrderBy : Attribute
    {
        /// <summary>
        /// Get/Set Columns
        /// </summary>
        public string Columns { get; set; }
    }
}
