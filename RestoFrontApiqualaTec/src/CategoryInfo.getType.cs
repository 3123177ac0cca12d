using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec {

	/// <summary>Cериализуемое представление о категории продуктов или групп модификаторов.</summary>
	public partial class CategoryInfo {
		
		public String getType() {
			return type;
		}
	}
}
