/*
 * Basis for a quantity discount; the values run 0 to 2 in declared order, with TransportationUnit
 * first.
 */
namespace SYTEVIO.Models
{
    public enum QuantityDiscountType
    {
        TransportationUnit,
        Bruto,
        Netto
    }
}
