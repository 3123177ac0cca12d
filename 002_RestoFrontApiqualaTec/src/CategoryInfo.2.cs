using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec {

	/// <summary>Cериализуемое представление о категории продуктов или групп модификаторов.</summary>
	public class CategoryInfo {
		
		/// <summary>
		/// Private fields are still written to JSON because of JsonProperty; with no name given,
		/// the key is the field name, here "id".
		/// </summary>
		[JsonProperty]
		/// <summary>id</summary>
		private String id;
		
		[JsonProperty]
		/// <summary>name</summary>
		private String name;
		
		[JsonProperty]
		/// <summary>type</summary>
		private String type;
		
		/// <summary>Создает новый экземпляр класса.</summary>
		/// <param name="id">идентификатор.</param>
		public CategoryInfo(String id, String name, String type) {
			// No checks are made, so null arguments are kept and serialized as JSON null.
			this.id = id;
			this.name = name;
			this.type = type;
		}
		
		public String getId() {
			return id;
		}
		
		public String getName() {
			return name;
		}
		
		public String getType() {
			return type;
		}
		
		/// <summary>
		/// Used only for logging and debugging; the JSON form comes from the attributed fields, not
		/// from this text.
		/// </summary>
		public override String ToString() {
			return String.Format("[CategoryInfo: id={0}, name={1}, type={2}]",
			                     id, name, type);
		}
	}
}
