/*
 * Kind of order action; Load is 0 and the values follow in declared order.
 */
namespace SYTEVIO.Models
{
    public enum OrderActionTypeEnum { Load, Unload, Customs, Check }
}
