using System;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// Helpers for authenticating operations as the plugin user.
    /// </summary>
    internal static class OperationServiceExtensions
    {
        private const string Pin = "<PLUGIN_USER_PIN>";

        /// <summary>
        /// Authenticates with the fixed plugin pin and throws on a null service.
        /// </summary>
        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            try
            {
                return operationService.AuthenticateByPin(Pin);
            }
            catch (AuthenticationException)
            {
                DalrarelLogger.Warn("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }
    }
}
