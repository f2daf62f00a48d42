using System;

namespace PriroTec.Persistence
{
    /// <summary>
    /// Attribute for class representing a table
    /// </summary>
    public class TableOptions : Attribute
    {
        /// <summary>
        /// Get/Set the name of the table
        /// </summary>
        public string Name { get; set; }
    }
}
