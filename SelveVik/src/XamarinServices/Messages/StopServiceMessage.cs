/*
 * Empty message type with no data; only its type carries meaning.
 */
namespace SelveVik.XamarinServices.Messages
{
    public class StopServiceMessage
    {
    }
}
