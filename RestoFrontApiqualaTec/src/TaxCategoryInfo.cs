/*
 * A tax category record that adds a nullable percent to CategoryInfo, with a getter and a text
 * form.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec {

	/// <summary>Cериализуемое представление о категории налогов.</summary>
	public class TaxCategoryInfo : CategoryInfo {
		
		[JsonProperty("percent")]
		/// <summary>процент налоговой категории</summary>
		private Decimal? percent;
		
		/// <summary>Создает новый экземпляр класса.</summary>
		/// <param name="id">идентификатор.</param>
		public TaxCategoryInfo(String id, String name, String type, Decimal? percent) : base(id, name, type) {
			this.percent = percent;
		}
		
		public Decimal? getPercent() {
			return percent;
		}
		
		/// <summary>
		/// E.g. percent 20 gives "[TaxCategoryInfo: base=..., percent=20]"; a null percent prints
		/// as empty text.
		/// </summary>
		public override String ToString() {
			return String.Format("[TaxCategoryInfo: base={0}, percent={1}]",
			                     base.ToString(), percent);
		}
	}
}
