using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo
{
    /// <summary>
    /// Dto, описывающий информацию по каждому блюду в меню.
    /// </summary>
    public class DishesInfoDto
    {
        /// <summary>
        /// Информация по блюдам в меню.
        /// </summary>
        public List<DishInfo> Dishes { get; set; } = new List<DishInfo>();

        /// <summary>
        /// Модификаторы для блюд в меню.
        /// </summary>
        public HashSet<string> Modifiers { get; set; } = new HashSet<string>();
    }
}
