using System;

namespace PriroTec.Persistence.Attributes
{
    /// <summary>
    /// Attribute for properties on model witch is not mapped to database table
    /// </summary>
    public class MappedProperty : Attribute
    {
    }
}
