/*
 * Error codes for missing or changed orders, bad arguments and amounts, and duplicates.
 */
namespace Resto.Front.Api.qualaTec.mono.exceptions
{
    public enum ErrorCode
    {
        ORDER_NOT_FOUND,
        ORDER_HAS_BEEN_CHANGED,
        ORDER_IS_NOT_NEW,
        ORDER_IS_NOT_SPLITTABLE,
        DISCOUNT_NOT_FOUND,
        WRONG_PRODUCT_AMOUNT,
        POSITION_NOT_FOUND,
        ILLEGAL_ARGUMENT,
        DUPLICATION
    }
}
