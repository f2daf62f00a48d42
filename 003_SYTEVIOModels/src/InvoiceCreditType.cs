/*
 * Marks an invoice as debit or credit, with fixed stored values 0 and 1.
 */
namespace SYTEVIO.Models
{
    public enum InvoiceCreditType { 
        Debit = 0,
        Credit = 1 
    }
}
