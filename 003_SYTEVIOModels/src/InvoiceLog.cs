/*
 * Timestamped note attached to an invoice through Invoice_Id, with a flag that marks the note as a
 * warning rather than plain information.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;

namespace SYTEVIO.Models
{
    public class InvoiceLog: ModelBase
    {

        [MappedProperty]
        public string Memo { get; set; }

        [MappedProperty]
        public bool Warning { get; set; }

        [MappedProperty]
        public int Invoice_Id { get; set; }

        [MappedProperty]
        public DateTime TimeStamp { get; set; }
        
    }
}
