/*
 * Checks whether the products in a request can be sold right now. Item and modifier quantities are
 * summed per product id, the ids are resolved to products through the operation service, and one
 * selling-restriction check is run with the injected credentials. The answer is mapped into an
 * overall verdict plus one JSON-named result per product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.order
{  
    /// <summary>
    /// One entry per distinct product in the check; ExceedQuantity is filled in for every entry,
    /// including 0 for available ones, even though the type allows null.
    /// </summary>
    public class ProductRestrictionInfo {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }
      
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
      
        [JsonProperty(PropertyName = "available")]
        public bool Available { get; set; }
      
        [JsonProperty(PropertyName = "exceedQuantity")]
        public decimal? ExceedQuantity { get; set; }
    }
    
    /// <summary>
    /// CheckResult carries the name of the ProductsSellingPossibility value, so clients get the
    /// text form rather than a number.
    /// </summary>
    public class CheckingRestrinctionsResult {
        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
      
        [JsonProperty(PropertyName = "checkResult")]
        public string CheckResult { get; set; }
        
        [JsonProperty(PropertyName = "itemResults")]
        public ProductRestrictionInfo[] ItemResults { get; set; }
    }
    
     public class ProductCheckerService
    {
        private readonly IOperationService operations;
        /// <summary>
        /// The same credentials are used for every restriction check; this service does not
        /// authenticate on its own.
        /// </summary>
        private readonly ICredentials credentials;

        public ProductCheckerService(IOperationService operations, ICredentials credentials)
        {
            this.operations = operations;
            this.credentials = credentials;
        }

        /// <summary>
        /// Quantities are summed per product id across items and modifiers. A modifier's quantity
        /// is multiplied by its item's quantity: 2 dishes with modifier quantity 3 count as 6.
        /// </summary>
        public CheckingRestrinctionsResult CheckRestrictions(CheckProductsRestrictionsPayload payload) {

            Dictionary<Guid, decimal> map = new Dictionary<Guid, decimal>();
            foreach (var itemInfo in payload.Items)
            {
                // The item's own quantity uses a multiplier of one, so it counts as given.
                AddToProductMap(itemInfo.Id, itemInfo.Quantity, map, decimal.One);
                // An item with a null modifier list is counted once and nothing more is added for
                // it.
                if (itemInfo.Modifiers == null) continue;
                foreach (var itemInfoModifier in itemInfo.Modifiers) {
                    AddToProductMap(itemInfoModifier.Id, itemInfoModifier.Quantity,
                        map, itemInfo.Quantity);
                }
            }

            // A product that appears both as an item and as a modifier ends up as one summed
            // entry, so the restriction check sees its total demand.
            return CheckRestrictions(Convert(map));
        }

        private Dictionary<IProduct, decimal> Convert(Dictionary<Guid, decimal> products) {
            Dictionary<IProduct, decimal> result = new Dictionary<IProduct, decimal>();
            foreach (var kvp in products)
            {
                // The id is logged before the lookup, so if the lookup fails the log shows which
                // id caused it.
                DalrarelLogger.Info($"Converting product {kvp.Key}");
                // Dictionary.Add throws if two ids resolve to the same product instance.
                result.Add(operations.GetProductById(kvp.Key), kvp.Value);
            }

            return result;
        }

        private void AddToProductMap(Guid id, decimal quantity, Dictionary<Guid, decimal> products, decimal multiplier) {
            // Adds to a running total: item X with quantity 2 plus modifier X with quantity 3 on
            // an item of quantity 2 gives 2 + 6 = 8.
            if (products.ContainsKey(id)) {
                products.TryGetValue(id, out var currentQuantity);
                products[id] = currentQuantity + quantity * multiplier;
            }
            else {
                products.Add(id, quantity * multiplier);
            }
        }
        
        private CheckingRestrinctionsResult CheckRestrictions(Dictionary<IProduct, decimal> map) {
            
            var productsSellingRestrictions = operations.CheckProductsSellingRestrictions(credentials, map);
            ProductsSellingPossibility possibility = productsSellingRestrictions.CheckResult;
            Dictionary<IProduct, decimal> productsExceedRemainingAmounts = productsSellingRestrictions.ProductsExceedRemainingAmounts;

            var itemResults = map.Select(e => {
                // A product missing from the exceed map gets 0, which means it is available.
                decimal exceedQuantity = default;
                if (productsExceedRemainingAmounts.ContainsKey(e.Key)) {
                    productsExceedRemainingAmounts.TryGetValue(e.Key, out exceedQuantity);
                }
                // Available is true only when the exceed amount is exactly zero.
                return new ProductRestrictionInfo {Id = e.Key.Id, Name = e.Key.Name, Available = exceedQuantity == decimal.Zero, ExceedQuantity = exceedQuantity};
            }).ToArray();
            
            // Success is false only for CanNotBeSold, and any other possibility counts as success.
            // The item results follow the order of the converted map.
            return new CheckingRestrinctionsResult {
                CheckResult = possibility.ToString(),
                Success = possibility != ProductsSellingPossibility.CanNotBeSold,
                ItemResults = itemResults
                
            };
        }
    }
}
