/*
 * Describes an HTTP method by its name and whether requests made with it carry a body.
 */
namespace Resto.Front.Api.qualaTec
{
    public class HttpMethodInfo
    {
        public string Name { get; set; }
        public bool HasBody { get; set; }
    }
}
