using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo
{
    /// <summary>
    /// Dto, объединябщий информацию о терминале и меню ресторана.
    /// </summary>
    public class RestaurantMenuInfoDto
    {
        /// <summary>
        /// Starts as null, not as an empty map; callers must assign it before reading.
        /// </summary>
        public Dictionary<string, GroupInfo> GroupMap { get; set; } = default;

        /// <summary>
        /// Продукты, привязанные к данному терминалу.
        /// </summary>
        public List<IProduct> RestaurantProducts { get; set; } = default;
    }
}
