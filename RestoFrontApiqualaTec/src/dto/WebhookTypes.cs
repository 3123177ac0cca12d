/*
 * Names the two webhook kinds: a closed bill and an orders cache.
 */
namespace Resto.Front.Api.qualaTec.dto
{
    public enum WebhookTypes
    {
        BILL_CLOSED,
        ORDERS_CACHE
    }
}
