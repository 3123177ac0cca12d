/*
 * Holds one category's id, name and type as private fields that Newtonsoft.Json writes under "id",
 * "name" and "type". Only id and name have getters.
 */
using Newtonsoft.Json;
using System;

namespace Resto.Front.Api.qualaTec
{
    public partial class CategoryInfo
    {
        [JsonProperty("id")]
        string id;
        [JsonProperty("name")]
        string name;
        [JsonProperty("type")]
        string type;

        public CategoryInfo(string id, string name, string type)
        {
            this.id = id;
            this.name = name;
            this.type = type;
        }

        public string getId()
        {
            return id;
        }

        public string getName()
        {
            return name;
        }

        /// <summary>
        /// The type field is reachable outside the class only through this text and the JSON.
        /// </summary>
        public override String ToString()
        {
            return "{id=" + id + ", name=" + name + ", type=" + type + "}";
        }
    }
}
