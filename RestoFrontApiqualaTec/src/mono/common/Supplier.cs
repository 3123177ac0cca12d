/*
 * Generic source that returns a value of type T on each get call.
 */
namespace Resto.Front.Api.qualaTec.mono.common
{
    public interface Supplier<T>
    {
        T get();
    }
}
