/*
 * A result with integer Success and Error values and an error text.
 */
namespace lorraTix.Models
{
    public class Message
    {
        public int Success { get; set; }
        public int Error { get; set; }
        public string ErrorMessage { get; set; }
    }
}
