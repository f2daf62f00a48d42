/*
 * Persisted record of an application error, holding where it happened and the error text as mapped
 * columns.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System.Web;

namespace SYTEVIO.Models
{
    public class ApplicationError : ModelBase
    {
        [MappedProperty]
        public string Location { get; set; }

        [MappedProperty]
        public string Error { get; set; }
    }
}
