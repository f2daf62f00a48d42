/*
 * Record of an outgoing mail with its addressee, subject, body, a free reference text and whether
 * it was sent; lists sort with the highest Id first.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;

namespace SYTEVIO.Models
{
    [OrderBy(Columns = "Id DESC")]
    public class MailLog : ModelBase
    {
        [MappedProperty]
        public string To { get; set; }

        [MappedProperty]
        public string Subject { get; set; }

        [MappedProperty]
        public string Body { get; set; }

        [MappedProperty]
        public string ReferenceId { get; set; }

        [MappedProperty]
        public bool IsSend { get; set; }
    }
}
