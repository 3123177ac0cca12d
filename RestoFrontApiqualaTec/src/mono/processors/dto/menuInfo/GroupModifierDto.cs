/*
 * JSON shape of a modifier group with id and name; equality and hashing use only Id, so two DTOs
 * with the same Id but different Name count as one in sets and dictionaries.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo
{
    /// <summary>
    /// Dto, описывающий группу модификаторов.
    /// </summary>
    public class GroupModifierDto
    {
        /// <summary>
        /// Id продуктовой группы.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Имя продуктовой группы.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        protected bool Equals(GroupModifierDto other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check, so a subclass instance never equals a base instance even with
            // the same Id.
            if (obj.GetType() != GetType()) return false;
            return Equals((GroupModifierDto) obj);
        }

        public override int GetHashCode()
        {
            return Id?.GetHashCode() ?? 0;
        }
    }
}
