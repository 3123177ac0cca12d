/*
 * Static helpers copy Front API scale and size objects into the serializable JsProductScale and
 * JsProductSize, turning ids into strings. A scale's default size goes through the size converter.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;

using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.qualaTec {
	/// <summary>Utility-класс для преоразования объектов в классы для сериализации.</summary>
	public class ProductConverter {
		
		/// <summary>Создает новый экземпляр класса.</summary>
		private ProductConverter() {
			
		}
		
		public static JsProductScale ConvertScale(IProductScale scale) {
			// A null input yields null, so a scale without a default size gets a null DefaultSize.
			if (scale == null) return null;
			    
			return new JsProductScale() {
				Id = scale.Id.ToString(),
				Name = scale.Name,
				DefaultSize = ConvertProductSize(scale.DefaultSize)
			};
		}
		
		public static JsProductSize ConvertProductSize(IProductSize ps) {
			if (ps == null) return null;
			    
			return new JsProductSize() {
				Id = ps.Id.ToString(),
				KitchenName = ps.KitchenName,
				Name = ps.Name,
				MenuIndex = ps.MenuIndex
			};
		}
	}
}
