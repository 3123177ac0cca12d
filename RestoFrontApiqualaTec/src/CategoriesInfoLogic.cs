/*
 * Builds a CategoriesResponse for request id rId. The list holds every product category with a
 * non-blank name, tagged as product, followed by whatever tax categories TaxCategoryProvider
 * returns.
 */
using Resto.Front.Api.qualaTec.mono.utils;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec
{
    public class CategoriesInfoLogic
    {
        private readonly TaxCategoryProvider taxCategoryProvider;

        public CategoriesInfoLogic(TaxCategoryProvider taxCategoryProvider)
        {
            this.taxCategoryProvider = taxCategoryProvider;
        }

        public OperationInfoI getCategoriesInfo(string rId)
        {
            // The capacity comes from one call to GetProductCategories and the loop makes a second
            // call, so the capacity is only a sizing hint.
            List<CategoryInfo> categories = new List<CategoryInfo>(PluginContext.Operations.GetProductCategories().Count);
            foreach (var category in PluginContext.Operations.GetProductCategories())
            {
                // Categories whose name is null, empty or whitespace are dropped from the
                // response.
                if (string.IsNullOrWhiteSpace(category.Name))
                {
                    continue;
                }

                categories.Add(new CategoryInfo(category.Id.ToString(), category.Name, CategoryType.PRODUCT));
            }

            categories.AddRange(taxCategoryProvider.getCategoriesInfo());
            return new CategoriesResponse(rId, categories);
        }
    }
}
