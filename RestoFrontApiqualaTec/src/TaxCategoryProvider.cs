/*
 * A lazily created singleton that reads tax categories from PluginContext.Operations on each call,
 * skips those with blank names, and wraps the rest as TaxCategoryInfo whose name carries the
 * percent. Each lookup by percent rebuilds a percent-to-categories map from that list. It answers
 * only when exactly one category has the requested percent.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Resto.Front.Api;
using Resto.Front.Api.Data.Taxes;

namespace Resto.Front.Api.qualaTec {
	
	/// <summary>Провайдер категорий налогов.</summary>
	public class TaxCategoryProvider {

		// object использовался для обеспечения потоко-безопасности 
		private static object locker = new object();

		private static TaxCategoryProvider instance;

		/// <summary>Создает новый экземпляр класса.</summary>
		private TaxCategoryProvider() {
		}

		/// <summary>Возвращает синглтон, гарантируя его потоко-безопасную инициализацию.</summary>
		public static TaxCategoryProvider GetInstance() {
			// The outer check avoids taking the lock once the instance exists. The inner check
			// stops two threads that both saw null from creating two instances.
			if (instance == null) { // double lock check
				lock (locker) {
					if (instance == null) {
						instance = new TaxCategoryProvider();
					}
				}
			}
			return instance;
		}

		/// <summary>Возвращает категории налогов.</summary>
		internal List<TaxCategoryInfo> getCategoriesInfo() {
			// The capacity is only a hint; blank-named categories are skipped, so the result may
			// be shorter.
			var categories = new List<TaxCategoryInfo>(PluginContext.Operations.GetTaxCategories().Count);
			foreach (ITaxCategory category in PluginContext.Operations.GetTaxCategories()) {
				if (String.IsNullOrWhiteSpace(category.Name)) {
					continue;
				}
				categories.Add(new TaxCategoryInfo(category.Id.ToString(), buildTaxCategoryName(category.Name, category.VatPercent), CategoryType.TAX, category.VatPercent));
			}
			return categories;
		}

		/// <summary>Получить категорию налоговую п по налоговому проценту.</summary>
		internal KeyValuePair<String, String> getTaxCategoryByPercent(Decimal? taxPercent) {
			String categoryId = null;
			String categoryName = null;
			// A null percent, an unknown percent, or a percent shared by two or more categories
			// all return a pair whose key and value are both null.
			if (taxPercent != null) {
				Dictionary<Decimal, List<TaxCategoryInfo>> categoriesByPercent = getTaxCategoriesByPercent();
				if (categoriesByPercent.TryGetValue(taxPercent.Value, out List<TaxCategoryInfo> categoriesWithSamePercent)) {
					if (categoriesWithSamePercent.Count == 1) {
						TaxCategoryInfo categoryInfo = categoriesWithSamePercent.FirstOrDefault();
						if (categoryInfo != null) {
							categoryId = categoryInfo.getId();
							categoryName = categoryInfo.getName();
						}
					}
				}
			}
			return new KeyValuePair<String, String>(categoryId, categoryName);
		}

		/// <summary>Построить имя категории с учетом процента налога.</summary>
		private String buildTaxCategoryName(String name, Decimal? percent) {
			// E.g. name "VAT" with 20 gives "VAT (20%)". The decimal prints as stored, so 20.00
			// gives "VAT (20.00%)", and null gives just the name.
			return name + ((percent == null) ? "" : (" (" + percent + "%)"));
		}

		/// <summary>Получить словарь категорий "процент - категория".</summary>
		private Dictionary<Decimal, List<TaxCategoryInfo>> getTaxCategoriesByPercent() {
			var taxCategoriesByPercent = new Dictionary<Decimal, List<TaxCategoryInfo>>();
			List<TaxCategoryInfo> taxCategories = getCategoriesInfo();
			foreach (TaxCategoryInfo categoryInfo in taxCategories) {
				// Categories without a percent cannot be keyed, so they are left out of the map.
				if (categoryInfo.getPercent() == null) {
					continue;
				}
				Decimal taxPercent = (Decimal)categoryInfo.getPercent();
				if (!taxCategoriesByPercent.ContainsKey(taxPercent)) {
					taxCategoriesByPercent.Add(taxPercent, new List<TaxCategoryInfo>());
				}
				taxCategoriesByPercent.TryGetValue(taxPercent, out List<TaxCategoryInfo> taxCategoriesForPercent);
				taxCategoriesForPercent.Add(categoryInfo);
			}
			return taxCategoriesByPercent;
		}
	}
}
