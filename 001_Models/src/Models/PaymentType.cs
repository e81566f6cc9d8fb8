/*
 * Holds a payment type's integer id, description text and record version number.
 */
namespace lorraTix.Models
{
    public class PaymentType
    {
        public int PaymentTypeID { get; set; }
        public string PaymentTypeDesc { get; set; }
        public int RecordVersion { get; set; }
    }
}
