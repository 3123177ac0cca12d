/*
 * Delegate type for a function that maps one request value to one response.
 */
using Resto.Front.Api.qualaTec.mono.common;

namespace Resto.Front.Api.qualaTec
{
    public delegate Resp ExecutorI<Req, Resp>(Req obj);
}
