namespace Resto.Front.Api.qualaTec.mono.common
{
    /// <summary>
    /// Closed class for equality comparison of null values.
    /// </summary>
    public class Void
    {
        private Void()
        {
        }

        public static readonly Void Instance = default;
    }
}
