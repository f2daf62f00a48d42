/*
 * Maps one stored file name to the order action it belongs to, through OrderAction_Id.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence;

namespace SYTEVIO.Models
{
    public class ActionFile : ModelBase
    {
        [MappedProperty]
        public int OrderAction_Id { get; set; }

        [MappedProperty]
        public string Filename { get; set; }
    }
}
