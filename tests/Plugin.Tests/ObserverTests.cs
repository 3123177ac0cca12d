using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// StopListChangeNotifier and OrderObserver: host stop-list and order changes in, the plugin's
    /// change event, order-cache webhook, BILL_CLOSED message and orders table out.
    /// </summary>
    [Collection("plugin")]
    public class ObserverTests
    {
        /// <summary>
        /// These are ids the tests look up at the host. OpenOrder's sums assume one Borscht costs
        /// 120, and SlipTests reuses Borscht for its createOrder items.
        /// </summary>
        internal static readonly Guid Borscht = new Guid("80000000-0000-0000-0000-000000000001");
        internal static readonly Guid Table3 = new Guid("40000000-0000-0000-0000-000000000003");
        private static readonly Guid Lemonade = new Guid("80000000-0000-0000-0000-000000000003");
        private readonly PluginFixture fx;

        public ObserverTests(PluginFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>An open order made at the host by the waiter with the given PIN: one borscht (120).</summary>
        internal static IOrder OpenOrder(PluginFixture fx, Guid tableId, string waiterPin)
        {
            var session = fx.Host.CreateEditSession();
            // The order's waiter is the user behind waiterPin. SubmitChanges below runs under PIN
            // 1111, which is the PLUGIN_USER the fixture writes into properties.txt.
            var order = session.CreateOrder(new[] { fx.Host.GetTableById(tableId) }, fx.Host.GetUser(fx.Host.AuthenticateByPin(waiterPin)));
            session.AddOrderProductItem(1, fx.Host.GetProductById(Borscht), order, session.AddOrderGuest("Guest", order));
            // Get maps the new-order stub to the order the host created, so callers hold its real
            // Id and Number.
            return fx.Host.SubmitChanges(fx.Host.AuthenticateByPin("1111"), session).Get(order);
        }

        /// <summary>A column of the order's row in the plugin's orders table.</summary>
        internal static string DbValue(PluginFixture fx, string column, Guid orderId)
        {
            // The database lies under the logs folder that the fixture passes as PATH_TO_LOGS.
            // Each call opens its own connection, which the using block closes.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(fx.WorkDir, "logs", "db", "s2p.sqlite")))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Only the column name is concatenated into the query, so callers pass a bare
                // column name. The id goes in as a parameter, in the Guid's default string form.
                command.CommandText = "SELECT " + column + " FROM orders WHERE guid = $guid";
                command.Parameters.AddWithValue("$guid", orderId.ToString());
                // When no row matches, ExecuteScalar gives null and the ?. passes it on, so a
                // missing order reads as null instead of failing here.
                return command.ExecuteScalar()?.ToString();
            }
        }

        /// <summary>payBill of the whole order; the reply must be SUCCESS.</summary>
        internal static JObject PayBill(PluginFixture fx, IOrder order, object fiscalData = null)
        {
            // This pays the whole ResultSum. A fiscalData left null is still sent, as a JSON null.
            JObject reply = fx.Ask("payBill", new { billId = order.Id.ToString(), sum = order.ResultSum, fiscalData });
            Assert.True((string)reply["state"] == "SUCCESS", reply.ToString());
            return reply;
        }

        [Fact]
        public void StopListChangeIsPostedAsChangeEvent()
        {
            // The start time is taken one millisecond early, so an event stamped at the same
            // moment as the change still passes the loop check below.
            var before = DateTime.Now.AddMilliseconds(-1);
            // The loaded amount: the notification fires, other tests see the stop list unchanged.
            fx.Host.SetRemainingAmount(Lemonade, 20);
            JObject changeEvent;
            // Change events from earlier stop-list changes may still be queued. Each one is
            // claimed and dropped until one is stamped at or after before, which assumes eventTime
            // uses the same local clock as DateTime.Now.
            do
            {
                var received = fx.Next(r => r.Path == "/callback/changeEvent");
                Assert.True(received.SignatureOk);
                changeEvent = JObject.Parse(received.Json);
            }
            while (DateTime.Parse((string)changeEvent["eventTime"], CultureInfo.InvariantCulture) < before);
            Assert.Equal("StopListUpdate", (string)changeEvent["eventType"]);
        }

        [Fact]
        public void OrderChangesReachTheOrdersCacheAndTheOrdersTable()
        {
            // The rows are read at once, with no wait, so the test expects the row to exist by the
            // time SubmitChanges has returned.
            IOrder order = OpenOrder(fx, Table3, "2222");
            Assert.Equal("New", DbValue(fx, "state", order.Id));
            Assert.Equal("Olena Waiter", DbValue(fx, "waiter", order.Id));

            // The command is sent without awaiting its reply, and the webhook below shows that the
            // setting took effect. Nothing here turns orders_cache off again for later tests.
            fx.Send("setSettings", new { settings = new { orders_cache = "true" } });
            // Caching is on once a webhook lists the order among the actual ones.
            fx.Next(r => r.Path == "/callback/webhook" && r.Json.Contains(order.Id.ToString()));
            fx.Host.AddOrderProductItem(1, fx.Host.GetProductById(Borscht), order, order.Guests[0], null, fx.Host.AuthenticateByPin("1111"));
            // A second Borscht takes the total from 120 to 240, so only a webhook that lists this
            // order with totalSum 240 ends the wait.
            fx.Next(r => r.Path == "/callback/webhook" && JObject.Parse(r.Json)["changedOrders"]
                .Any(c => (string)c["orderInfo"]["billId"] == order.Id.ToString() && (decimal)c["orderInfo"]["totalSum"] == 240));

            // After deletion the row reads Deleted. A payBill for 240 is then refused with
            // PAY_ERROR_ORDER_DELETED, and its stackTraceMessage names the order's waiter.
            fx.Host.DeleteOrder(order.Number);
            Assert.Equal("Deleted", DbValue(fx, "state", order.Id));
            JObject reply = fx.Ask("payBill", new { billId = order.Id.ToString(), sum = 240 });
            Assert.Equal("PAY_ERROR_ORDER_DELETED", (string)reply["substate"]);
            Assert.Contains("Olena Waiter", (string)reply["stackTraceMessage"]);
        }

        [Fact]
        public void PayingAnOrderSendsBillClosedAndClosesItInTheOrdersTable()
        {
            IOrder order = OpenOrder(fx, Table3, "2222");
            PayBill(fx, order);

            // BILL_CLOSED comes over the socket, not as a callback, so the match is on Kind and on
            // the order's id in the raw text.
            var closed = JObject.Parse(fx.Next(r => r.Kind == "socket" && r.Json.Contains("BILL_CLOSED") && r.Json.Contains(order.Id.ToString())).Json);
            Assert.Equal(order.Id.ToString(), (string)closed["parentId"]);
            Assert.Equal(order.Number, (int)closed["orderNumber"]);
            // The order holds one Borscht, so resultSum and the single payment are both 120.
            Assert.Equal(120m, (decimal)closed["resultSum"]);
            var payment = Assert.Single(closed["payments"]);
            Assert.Equal("Zalratec", (string)payment["paymentTypeName"]);
            Assert.Equal(120m, (decimal)payment["sum"]);
            Assert.Equal("Closed", DbValue(fx, "state", order.Id));
        }
    }
}
