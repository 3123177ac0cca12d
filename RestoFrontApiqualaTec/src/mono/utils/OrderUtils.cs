using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.utils
{
    /// <summary>
    /// Order helpers for delivery detection and the waiter to report.
    /// </summary>
    public class OrderUtils
    {
        private OrderUtils()
        {
        }

        /// <summary>
        /// Logs the result on every call.
        /// </summary>
        public static bool IsDeliveryOrder(IOrder order)
        {
            var result = typeof(IDeliveryOrder).IsInstanceOfType(order);
            DalrarelLogger.Info(string.Format("order {0} is delivery ==> {1}", order.Id, result));
            return result;
        }

        /// <summary>
        /// проверка<br>
        /// 1. является ли заказ доставкой - если да, вернуть курьера<br>
        /// 2. если нет, вернуть waiter из order<br>
        /// 3. если waiter не определен, то f) первый product item или compound item с заполненным waiter<br>
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static Tuple<string, string> getWaiterData(IOrder order)
        {
            IUser user;
            if (IsDeliveryOrder(order))
            {
                user = ((IDeliveryOrder)order).Courier;
            }
            else
            {
                // A delivery order uses its courier; otherwise the order waiter, falling back to
                // the first product or compound item that has a waiter.
                user = (order.Waiter == null) ? tryGetFromProductItems(order.Items) : order.Waiter;
            }
            //waiter can be null
            if (user == null) return new Tuple<string, string>(null, null);

            // Returns the id as text and the name; both are null when no user is found.
            return new Tuple<string, string>(user.Id.ToString(), user.Name);
        }

        /// <summary>
        /// Only product and compound items count; other root item kinds are skipped.
        /// </summary>
        private static IUser tryGetFromProductItems(IReadOnlyList<IOrderRootItem> items)
        {
            foreach (var item in items)
            {
                if (typeof(IOrderProductItem).IsInstanceOfType(item)
                || typeof(IOrderCompoundItem).IsInstanceOfType(item))
                {
                    if (item.Waiter != null)
                    {
                        return item.Waiter;
                    }
                }
            }
            return null;
        }
    }
}
