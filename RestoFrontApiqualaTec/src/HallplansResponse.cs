/*
 * Defines the JSON shapes of a hall plan and of a hallplans reply. The reply holds a request id
 * and a list of plans, and both types render a brace-style text form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec {

    /// <summary>Cериализуемое представление о свойстве карты.
    /// </summary>
    public class HallplanInfo {

        /// <summary>
        /// Json.NET still writes private fields marked JsonProperty. It uses the field name unless
        /// a name is given, as with rID below.
        /// </summary>
        [JsonProperty]
        /// <summary>id</summary>
        private String id;

        [JsonProperty]
        /// <summary>name</summary>
        private String name;

        public HallplanInfo(String id, String name) {
            this.id = id;
            this.name = name;
        }

        public override String ToString() {
            return "{id=" + id + ", name=" + name + "}";
        }
    }

    /// <summary>Cериализуемое представление об ответе на запрос <c>hallplans</c>.
    /// </summary>
    public class HallplansResponse : OperationInfoI {

        [JsonProperty("rID")]
        /// <summary>rID</summary>
        private String rId;

        [JsonProperty]
        /// <summary>hallplans</summary>
        public List<HallplanInfo> hallplans;

        /// <summary>Создает новый экземпляр класса.
        /// </summary>
        public HallplansResponse(String rId, List<HallplanInfo> hallplans) {
            this.rId = rId;
            this.hallplans = hallplans;
        }

        public override String ToString() {
            return "{rId=" + rId + ", hallplans={" + buildHallplansInfo() + "}}";
        }

        /// <summary>
        /// Appends every plan's text followed by a comma, e.g. two plans give "{id=1,
        /// name=A},{id=2, name=B},". hallplans must not be null here.
        /// </summary>
        private String buildHallplansInfo() {
	        var stringBuilder = new System.Text.StringBuilder();
	        foreach (var info in hallplans) {
	            stringBuilder.Append(info.ToString()).Append(",");
	        }
            return stringBuilder.ToString();
        }

    }
}
