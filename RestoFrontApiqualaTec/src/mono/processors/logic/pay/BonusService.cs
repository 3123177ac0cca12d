/*
 * Sums the payments of an order whose payment type ids appear in
 * PropertyHolder.GetBonusPaymentTypes.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.pay
{
    public class BonusService
    {
        private readonly PropertyHolder propertyHolder;

        public BonusService(PropertyHolder propertyHolder)
        {
            this.propertyHolder = propertyHolder;
        }

        public decimal GetBonusSum(IOrder order) {

            ISet<string> bonusTypes = propertyHolder.GetBonusPaymentTypes();

            // Type ids are compared in their ToString form. Example: payments of 50 with type id A
            // and 30 with type id B, with bonus set {A}, give 50; if nothing matches, the sum is
            // 0.
            return order.Payments
                    .Where(e => bonusTypes.Contains(e.Type.Id.ToString()))
                    .Select(e => e.Sum)
                    .Sum();
        }
    }
}
