/*
 * Supplies property values and additional plugin info, each as a name-keyed dictionary.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.common
{
    public interface PropertyProviderI
    {
        Dictionary<string, object> GetProperties();

        Dictionary<string, object> GetAdditionalPluginInfo();
    }
}
