using System;

namespace Resto.Front.Api.qualaTec.exceptions
{
    /// <summary>
    /// Thrown when a menu load is asked for while another one is still running.
    /// </summary>
    public class MenuLoadException : Exception
    {
        public MenuLoadException(string message) : base(message)
        {
        }
    }
}
