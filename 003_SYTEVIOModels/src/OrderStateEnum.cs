/*
 * Order states, numbered explicitly from 0 to 7 so that stored values keep their meaning.
 */
namespace SYTEVIO.Models
{
    public enum OrderStateEnum
    {
        Unaccepted = 0,
        New = 1,
        InRide = 2,
        InDepot = 3,
        Delivered = 4,
        Done = 5,
        Invoice = 6,
        Removed = 7
    }
}
