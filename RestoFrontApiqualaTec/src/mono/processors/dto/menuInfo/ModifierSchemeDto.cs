using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo
{
    /// <summary>
    /// Dto схемы модификаторов в системе.
    /// </summary>
    public class ModifierSchemeDto
    {
        /// <summary>
        /// Схема связей групп модифиаторов.
        /// </summary>
        public List<GroupModifierLink> GroupModifierLinks { get; set; } = new List<GroupModifierLink>();

        /// <summary>
        /// Схема связей модификатоов.
        /// </summary>
        public List<ModifierLink> ModifierLinks { get; set; } = new List<ModifierLink>();

        /// <summary>
        /// Группы модификаторов.
        /// </summary>
        public List<GroupModifierDto> ShortGroupModifiersInfo { get; set; } = new List<GroupModifierDto>();
    }
}
