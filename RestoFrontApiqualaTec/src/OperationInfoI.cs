namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// Marks a reply that already carries its own request id, so it is sent as it is instead of
    /// being wrapped in a CallbackResult.
    /// </summary>
    public interface OperationInfoI
    {
    }
}
