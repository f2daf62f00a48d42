/*
 * Step within a ride, linked by Ride_Id, with a memo and an OrderIndex value.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;

namespace SYTEVIO.Models
{
    public class RideAction : ModelBase
    {
        [MappedProperty]
        public int Ride_Id { get; set; }
        
        [MappedProperty]
        public string Memo { get; set; }
        
        [MappedProperty]
        public int OrderIndex { get; set; }
    }
}
