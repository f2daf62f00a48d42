/*
 * Payment status of an invoice, numbered explicitly so that stored values stay fixed.
 */
namespace SYTEVIO.Models
{
    public enum InvoiceType
    {
        New = 0,
        UnPaid = 1,
        Paid = 2
    }
}
