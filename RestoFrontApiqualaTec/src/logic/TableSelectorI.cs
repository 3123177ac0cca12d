/*
 * Predicate delegate that returns true for each table value to be selected.
 */
using Resto.Front.Api.qualaTec.mono.common;

namespace Resto.Front.Api.qualaTec.logic
{
    public delegate bool TableSelectorI<TTable>(TTable table);
}
