/*
 * Contract for an object that sends one string message per call.
 */
using System;

namespace Resto.Front.Api.qualaTec
{
    public interface ISocketSender
    {
        void Send(String message);
    }
}
