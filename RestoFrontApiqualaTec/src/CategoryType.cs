/*
 * String values used to tag a CategoryInfo as a product or tax category.
 */
namespace Resto.Front.Api.qualaTec
{
    public class CategoryType
    {
        public const string PRODUCT = "product";
        public const string TAX = "tax";
    }

}
