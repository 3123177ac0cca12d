/*
 * Extension that authenticates the host operation service as the configured plugin user. It reads
 * the pin from CommonServiceRegistry.PropertyHolder, so it only works after AppManager.Init has
 * registered the holder.
 */
using System;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    internal static class OperationServiceExtensions
    {
        /// <summary>
        /// Authenticates with the plugin user's pin (PLUGIN_USER) and throws on a null service.
        /// </summary>
        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            // An AuthenticationException is logged as a hint to check the pin and rethrown
            // unchanged. Other exceptions pass through without being logged.
            try
            {
                return operationService.AuthenticateByPin(CommonServiceRegistry.PropertyHolder.getPinOfPaymentUser());
            }
            catch (AuthenticationException)
            {
                DalrarelLogger.Warn("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }
    }
}
