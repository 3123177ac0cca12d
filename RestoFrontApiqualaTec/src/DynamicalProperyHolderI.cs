/*
 * Contract for updating named properties from a dictionary and reading one back by name.
 */
using System.Collections.Generic;
using Resto.Front.Api.qualaTec.mono.common;

namespace Resto.Front.Api.qualaTec
{
    public interface DynamicalProperyHolderI
    {
        void update(Dictionary<string, object> properties);

        object get(string name);
    }
}
