/*
 * Generic callback contract that hands one value of type T to Update.
 */
namespace Resto.Front.Api.qualaTec
{
    public interface Observer<T>
    {
        void Update(T obj);
    }
}
