using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.dto;

namespace Resto.Front.Api.qualaTec.logic
{
    /// <summary>
    /// Predicate that decides whether a table is chosen.
    /// </summary>
    public delegate bool TableSelectorI<ITable>(ITable obj);
}
