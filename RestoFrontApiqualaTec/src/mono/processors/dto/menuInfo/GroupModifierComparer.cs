/*
 * Treats two group modifiers as equal when they share a runtime type and their ProductGroup ids
 * match as strings, so collections such as HashSet or Distinct keep one entry per group.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo
{
    /// <summary>
    /// Компаратор для группы модификаторов.
    /// </summary>
    public class GroupModifierComparer : IEqualityComparer<IGroupModifier>
    {
        public bool Equals(IGroupModifier x, IGroupModifier y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;
            return Equals(x.ProductGroup.Id.ToString(), y.ProductGroup.Id.ToString());
        }

        public int GetHashCode(IGroupModifier obj)
        {
            // Hashes the same id string that Equals compares, so equal modifiers share a hash; a
            // missing ProductGroup gives 0.
            return obj.ProductGroup != null ? obj.ProductGroup.Id.ToString().GetHashCode() : 0;
        }
    }
}
