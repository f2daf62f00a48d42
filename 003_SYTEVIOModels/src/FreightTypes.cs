/*
 * Kinds of freight on an order line; Unknown is value 0, the default.
 */
namespace SYTEVIO.Models
{
    public enum FreightTypes
    {
        Unknown,
        Frozen,
        Fresh,
        Bulk,
        Packing
    }
}
