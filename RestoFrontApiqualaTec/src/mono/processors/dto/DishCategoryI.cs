/*
 * Setter contract for a dish's category and tax category, each with separate id and value strings.
 */
namespace Resto.Front.Api.qualaTec.mono.processors.dto
{
    public interface DishCategoryI
    {
        void SetCategoryId(string categoryId);
        void SetCategory(string category);

        void SetTaxCategoryId(string taxCategoryId);
        void SetTaxCategory(string taxCategory);
    }
}
