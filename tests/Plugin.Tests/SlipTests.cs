using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// One test a mended slip (issue 6), through the job it unblocked.
    /// </summary>
    [Collection("plugin")]
    public class SlipTests
    {
        private static readonly Guid Table2 = new Guid("40000000-0000-0000-0000-000000000002");
        private readonly PluginFixture fx;

        public SlipTests(PluginFixture fx)
        {
            this.fx = fx;
        }

        private JObject CreateOrder(object fields)
        {
            // The per-test fields go in first, and the shared ones then overwrite any field of the
            // same name.
            var payload = JObject.FromObject(fields);
            payload["orderName"] = "WEB";
            payload["clientName"] = "Ann";
            payload["paymentAmount"] = 120;
            payload["items"] = JArray.FromObject(new[] { new { id = ObserverTests.Borscht.ToString(), quantity = 1 } });
            JObject reply = fx.Ask("createOrder", payload);
            // The whole reply is the failure message, so a refusal shows its error fields.
            Assert.True(reply["result"] != null, reply.ToString());
            return reply;
        }

        [Fact]
        public void PayBillPreBillsAndPaysAnOpenOrderWithThePluginUsersPin()
        {
            // The order is opened by the waiter with PIN 2222. The test expects it to end Closed
            // with a bill time, so it was billed before being paid.
            IOrder order = ObserverTests.OpenOrder(fx, Table2, "2222");
            ObserverTests.PayBill(fx, order);
            IOrder paid = fx.Host.GetOrderById(order.Id);
            Assert.Equal(OrderStatus.Closed, paid.Status);
            Assert.NotNull(paid.BillTime);
            // An order paid on its own is recorded as its own root, through the external data key
            // rootId.
            Assert.Equal(order.Id.ToString(), paid.TryGetOrderExternalDataByKey("rootId"));
        }

        [Fact]
        public void GetBillWithOnlyTableIdAnswersTheTablesOrders()
        {
            IOrder order = ObserverTests.OpenOrder(fx, Table2, "2222");
            // Only tableId is sent, and the reply must list this order among the table's orders.
            JObject reply = fx.Ask("getBill", new { tableId = Table2.ToString() });
            Assert.True((string)reply["state"] == "SUCCESS", reply.ToString());
            Assert.Contains(reply["orders"], o => (string)o["billId"] == order.Id.ToString());
        }

        [Fact]
        public void CreateOrderMakesATableOrderForCommonAndACourierDeliveryWithItsAddress()
        {
            // Common gives a table order, not a delivery. It comes back Closed, since the 120 paid
            // covers the one Borscht.
            JObject table = CreateOrder(new { orderType = "Common", tableId = Table2.ToString() });
            IOrder tableOrder = fx.Host.GetOrderById((Guid)table["result"]["Id"]);
            Assert.IsNotAssignableFrom<IDeliveryOrder>(tableOrder);
            Assert.Equal(OrderStatus.Closed, tableOrder.Status);
            Assert.Equal(Table2, Assert.Single(tableOrder.Tables).Id);

            // A unique street name lets an Equals search find exactly one street, and a phone
            // built from the clock's ticks varies from run to run.
            string street = "Street " + Guid.NewGuid();
            JObject delivery = CreateOrder(new
            {
                orderType = "DeliveryByCourier", clientPhone = "+380" + DateTime.Now.Ticks % 1000000000,
                address = new { streetName = street, house = "5", flat = "7" }
            });
            var deliveryOrder = Assert.IsType<DeliveryOrder>(fx.Host.GetOrderById((Guid)delivery["result"]["Id"]));
            Assert.Equal(fx.Host.SearchStreets(street, SearchType.Equals, StreetFields.Name, null).Single().Id, deliveryOrder.Address.StreetId);
            Assert.Equal("5", deliveryOrder.Address.House);
            // A delivery order has no table; getBill finds it by its number all the same.
            JObject bill = fx.Ask("getBill", new { orderNumber = deliveryOrder.Number });
            // Both values are compared as one string, so a failure shows the state and the billId
            // together.
            Assert.Equal("SUCCESS|" + deliveryOrder.Id, (string)bill["state"] + "|" + (string)bill["orders"][0]["billId"]);
        }

        [Fact]
        public void WithOpenDbOnlyTwoPayBillsInARowBothReachTheDatabase()
        {
            // The fixture starts the plugin with OPEN_DB_ONLY=1. Under that setting the first
            // payment has no substate and the second answers ALREADY_PAID.
            IOrder order = ObserverTests.OpenOrder(fx, Table2, "2222");
            Assert.Null((string)ObserverTests.PayBill(fx, order)["substate"]);
            Assert.Equal("ALREADY_PAID", (string)ObserverTests.PayBill(fx, order)["substate"]);
            // The orders table records the order as its own root in the rootGuid column.
            Assert.Equal(order.Id.ToString(), ObserverTests.DbValue(fx, "rootGuid", order.Id));
        }

        [Fact]
        public void UploadedCurrentLogEndsWithTheOrdersDump()
        {
            // An order is opened first so the orders dump has a row. The command is sent without
            // waiting for a reply, since the test waits for the upload instead.
            ObserverTests.OpenOrder(fx, Table2, "2222");
            fx.Send("system::getLogs");
            // Uploads whose zippedLogs is empty are passed over, and the first one with content is
            // taken.
            var upload = JObject.Parse(fx.Next(r => r.Path == "/callback/upload/logs" && !r.Json.Contains("\"zippedLogs\":\"\"")).Json);
            var log = new MemoryStream();
            // zippedLogs is base64 text of a gzip stream. It is decoded and unpacked into memory
            // before the marker is checked.
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)upload["zippedLogs"])), CompressionMode.Decompress))
            {
                gzip.CopyTo(log);
            }
            Assert.EndsWith("<<<<<===== db orders end.", System.Text.Encoding.UTF8.GetString(log.ToArray()));
        }
    }
}
