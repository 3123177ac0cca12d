/*
 * Holds the orders on one table together with that table's number.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec
{
    public class BaseOrderInfo
    {
        public List<OrderInfo> Orders { get; set; }
        public int TableNumber { get; set; }
    }
}
