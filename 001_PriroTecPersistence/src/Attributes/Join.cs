using System;
using PriroTec.Persistence.BaseClasses;

namespace PriroTec.Persistence.Attributes
{
    /// <summary>
    /// Attribute for properties in database table
    /// </summary>
    public class Join : Attribute
    {
        /// <summary>
        /// Get/Set Model
        /// </summary>
        public Type Model { get; set; }

        /// <summary>
        /// Get/Set mappedOnProperty
        /// </summary>
        public string MappedOnProperty { get; set; }

        /// <summary>
        /// Get/Set PutIntoProperty
        /// </summary>
        public string PutIntoProperty { get; set; }

        /// <summary>
        /// Get/Set CustomJoin
        /// </summary>
        public string CustomJoin { get; set; }
    }
}
