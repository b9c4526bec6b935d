/*
 * Lists five order states, from None through New, Processing and Shipped to Received.
 */
namespace DORVOLIO.Models
{
    public enum OrderStatus
    {
        None,
        New,
        Processing,
        Shipped,
        Received
    }
}
