/*
 * Copies category data from a menu product onto a DishCategoryI. The tax category is looked up by
 * the product's tax percent, and the dish category comes from product.Category, with
 * DEFAULT_CATEGORY_ID and DEFAULT_CATEGORY used when the product has none.
 */
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.processors.logic
{
    public class DishCategoryHelper
    {
        public const string DEFAULT_CATEGORY_ID = "-1";
        public const string DEFAULT_CATEGORY = "Блюдо без категории";

        private DishCategoryHelper()
        {
        }

        internal static void FillDishTaxCategory(DishCategoryI dish, IProduct product)
        {
            //not null!
            KeyValuePair<string, string> pair = TaxCategoryProvider.GetInstance().getTaxCategoryByPercent(product.TaxPercent);
            // The pair's Key is stored as the tax category id and its Value as the tax category
            // name.
            dish.SetTaxCategoryId(pair.Key);
            dish.SetTaxCategory(pair.Value);
        }

        internal static void FillDishCategory(DishCategoryI dish, IProduct product)
        {
            var category = product.Category;
            // A product without a category gets the "-1" id and the default name, so the dish
            // always receives both an id and a name.
            if (category == null)
            {
                dish.SetCategoryId(DEFAULT_CATEGORY_ID);
                dish.SetCategory(DEFAULT_CATEGORY);
            }
            else
            {
                // The category Id is stored in its ToString form.
                dish.SetCategoryId(category.Id.ToString());
                dish.SetCategory(category.Name);
            }
        }
    }
}
