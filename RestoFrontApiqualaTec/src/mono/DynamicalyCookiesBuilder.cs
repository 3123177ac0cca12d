/*
 * build returns a new dictionary on each call. It adds the host name and user name first, then
 * every property from the SystemPropertiesProvider, and passes each value through BuildValue.
 */
using Resto.Front.Api.qualaTec.mono.common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;

namespace Resto.Front.Api.qualaTec.mono
{
    /// <summary>
    /// Builds cookie name/value pairs from host, current user and all system properties.
    /// </summary>
    public class DynamicalyCookiesBuilder
    {
        private SystemPropertiesProvider propertiesProvider;

        public DynamicalyCookiesBuilder(SystemPropertiesProvider propertiesProvider)
        {
            this.propertiesProvider = propertiesProvider;
        }

        internal Dictionary<string, string> build()
        {
            Dictionary<string, string> cookiesMap = new Dictionary<string, string>();

            // Dictionary.Add throws ArgumentException when a later property key equals "Hostname",
            // "userName" or any key already added.
            cookiesMap.Add("Hostname", BuildValue(Dns.GetHostName()));
            cookiesMap.Add("userName", BuildValue(Environment.UserName));

            foreach (var property in propertiesProvider.GetProperties())
            {
                cookiesMap.Add(property.Key, BuildValue(property.Value));
            }

            return cookiesMap;
        }

        private string BuildValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            // Example: "a b,c;d" becomes "a_b.c|d"; a null value stays null.
            return value.ToString().Replace(" ", "_").Replace(",", ".").Replace(";", "|");
        }
    }
}
