using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using PaymentService;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// One test a socket command, each through the running plugin as AppManager wires it.
    /// </summary>
    [Collection("plugin")]
    public class SocketCommandTests
    {
        /// <summary>
        /// Ids of products, the sauce modifier group and tables that the tests look up on the host.
        /// The sums asserted below follow from their prices: Borscht 120, Lemonade 45 (285 − 240),
        /// Sour cream 10 and Varenyky 95.5.
        /// </summary>
        private const string Borscht = "80000000-0000-0000-0000-000000000001";
        private const string Varenyky = "80000000-0000-0000-0000-000000000002";
        private const string Lemonade = "80000000-0000-0000-0000-000000000003";
        private const string SourCream = "80000000-0000-0000-0000-000000000004";
        private const string Sauces = "70000000-0000-0000-0000-000000000003";
        private const string Table2 = "40000000-0000-0000-0000-000000000002";
        private const string Table3 = "40000000-0000-0000-0000-000000000003";
        private readonly PluginFixture fx;

        public SocketCommandTests(PluginFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>An open order the waiter makes at the host, one line a product.</summary>
        private IOrder HostOrder(string tableId, params (string Product, int Amount)[] items)
        {
            // PIN "2222" logs in the waiter whose name the getBill test expects in the reply. The
            // same credentials both own the order and submit the session.
            var credentials = fx.Host.AuthenticateByPin("2222");
            var session = fx.Host.CreateEditSession();
            // The order is created on the table and assigned to the user resolved from those
            // credentials. Every product line goes to the single guest added next.
            var order = session.CreateOrder(new[] { fx.Host.GetTableById(new Guid(tableId)) }, fx.Host.GetUser(credentials));
            var guest = session.AddOrderGuest("Guest", order);
            foreach (var item in items)
            {
                session.AddOrderProductItem(item.Amount, fx.Host.GetProductById(new Guid(item.Product)), order, guest);
            }
            // Get(order) reads the order back from the submit result, so callers get its
            // host-assigned Id and Number.
            return fx.Host.SubmitChanges(credentials, session).Get(order);
        }

        private static string FirstItem(IOrder order)
        {
            // The cast holds because HostOrder adds only product lines. Index 0 is therefore the
            // line of the first product passed in.
            return ((IOrderProductItem)order.Items[0]).Id.ToString();
        }

        /// <summary>The values at the JSON paths, joined by "|", to compare in one assert.</summary>
        private static string Values(JToken token, params string[] paths)
        {
            // SelectToken returns null for a missing path, and string.Join renders that as an
            // empty segment. For example, "orders[2]" in the split test adds a trailing empty
            // part, which proves there is no third order.
            return string.Join("|", paths.Select(p => (string)token.SelectToken(p)));
        }

        private static JToken Find(JToken list, string key, object value)
        {
            // Both sides are compared as text, so Guid and int values match their JSON strings. A
            // Guid prints in lowercase hyphenated form, so reply ids must use that same form.
            JToken found = list.FirstOrDefault(t => (string)t[key] == value.ToString());
            Assert.NotNull(found);
            return found;
        }

        private bool UsersInclude(string name)
        {
            // A reply without "users" gives null, which compares unequal to true, so the check
            // reports the name as absent.
            return fx.Ask("usersInfo")["users"]?.Any(u => (string)u["name"] == name) == true;
        }

        private static JToken Cached(Received webhook, string list, IOrder order)
        {
            JObject body = JObject.Parse(webhook.Json);
            // Returns null for any webhook that is not an ORDERS_CACHE one. Within a list, an
            // entry matches by its orderId, or by orderInfo.billId when orderId is missing.
            return (string)body["webhookType"] != "ORDERS_CACHE" ? null
                : body[list].FirstOrDefault(o => (string)(o["orderId"] ?? o["orderInfo"]["billId"]) == order.Id.ToString());
        }

        [Fact]
        public void PaymentTypesListsTheHostsPaymentTypes()
        {
            // The comparison is sequence equality, so the reply must keep the host's order of
            // payment types as well as their ids and names.
            Assert.Equal(fx.Host.GetPaymentTypes().Select(t => t.Id + "|" + t.Name), fx.Ask("paymentTypes")["result"].Select(t => Values(t, "id", "name")));
        }

        [Fact]
        public void CategoriesInfoAnswersOverTheSocket()
        {
            // The reply is picked from the socket-kind traffic by the rID that Send returned, so
            // replies to other requests are ignored.
            string requestId = fx.Send("categoriesInfo", new { metadata = new { callbackType = "socket" } });
            JToken categories = JObject.Parse(fx.Next(r => r.Kind == "socket" && r.Json.Contains("\"rID\":\"" + requestId + "\"")).Json)["categories"];
            Assert.Equal("Food|product", Values(Find(categories, "id", "50000000-0000-0000-0000-000000000001"), "name", "type"));
            Assert.Equal("VAT 7% (7%)|tax|7", Values(Find(categories, "id", "60000000-0000-0000-0000-000000000002"), "name", "type", "percent"));
        }

        [Fact]
        public void UsersInfoListsTheStaffAndSetSettingsAllEmployeesAddsTheCourier()
        {
            // The setting applies asynchronously, so the test polls usersInfo until the courier
            // shows up. At the end it switches the setting back off and waits until the courier is
            // gone again.
            fx.Send("setSettings", new { settings = new { all_employees = "true" } });
            PluginFixture.WaitUntil(() => UsersInclude("Ivan Courier"));
            JToken cashier = Find(fx.Ask("usersInfo")["users"], "id", "a0000000-0000-0000-0000-000000000001");
            Assert.Equal("Plugin cashier|card-1111|Cashier", Values(cashier, "login", "card", "roles[0]"));
            fx.Send("setSettings", new { settings = new { all_employees = "false" } });
            PluginFixture.WaitUntil(() => !UsersInclude("Ivan Courier"));
        }

        [Fact]
        public void HallplansAndTablesInfoListTheSectionsAndTheirTables()
        {
            var sections = fx.Host.GetRestaurantSections();
            Assert.Equal(sections.Select(s => s.Id + "|" + s.Name), fx.Ask("hallplansInfo")["hallplans"].Select(h => Values(h, "id", "name")));
            // Tables are flattened section by section in host order, and each one carries its
            // section's id as hallplanId.
            Assert.Equal(sections.SelectMany(s => s.Tables.Select(t => t.Id + "|" + t.Number + "|" + s.Id)),
                fx.Ask("tablesInfo")["tables"].Select(t => Values(t, "id", "number", "hallplanId")));
        }

        [Fact]
        public void VersionInfoCarriesThePluginAndHostVersions()
        {
            // Keys with dots in their names need the ['...'] path syntax. Without it, SelectToken
            // would read them as nested properties.
            Assert.Equal("42|2026.12.14 12:00:00|8.9.4021.0|Main terminal",
                Values(fx.Ask("versionInfo"), "['plugin.version']", "['plugin.compilation.timestamp']", "['restaurant.version']", "systemInfo.HostTerminalName"));
        }

        [Theory]
        [InlineData(true, "warning")]
        [InlineData(false, "notification")]
        public void ShowMessageShowsItOnTheTerminal(bool warning, string kind)
        {
            string message = "Bill paid " + Guid.NewGuid();
            fx.Send("showMessage", new { message, warning });
            // The host's message list is read under a lock on the list itself. The tuple is kind,
            // text and a third item that must equal "Zalratec".
            PluginFixture.WaitUntil(() => { lock (fx.Host.Messages) return fx.Host.Messages.Contains((kind, message, "Zalratec")); });
        }

        [Theory]
        [InlineData("menuInfo")]
        [InlineData("debugMenu")]
        public void MenuInfoExportsDishesAndModifiers(string operation)
        {
            fx.Send("setSettings", new { settings = new { load_modifiers = "true" } });
            JObject reply = null;
            // The modifier export appears only after load_modifiers takes effect, so the test
            // polls. The last reply is kept in the closure for the asserts that follow.
            PluginFixture.WaitUntil(() => (reply = fx.Ask(operation))["modifiers"]?.Any() == true);
            // Borscht's first group modifier must point at Sour cream, and the top-level modifiers
            // list must carry Sour cream at price 10 in the Sauces group.
            Assert.Equal("120|Food|VAT 20% (20%)|" + SourCream,
                Values(Find(reply["dishes"], "id", Borscht), "price", "category", "taxCategory", "groupModifiers[0].childModifiers[0].id"));
            Assert.Equal("Sour cream|10|" + Sauces, Values(reply, "modifiers[0].name", "modifiers[0].price", "groupModifiers[0].id"));
        }

        [Fact]
        public void StopListAndCheckProductsRestrictionsFollowTheRemainingAmounts()
        {
            var amounts = fx.Host.GetProductsRemainingAmounts();
            Assert.Equal(amounts.Select(kv => kv.Key.Id + "|" + kv.Value), fx.Ask("stopList")["items"].Select(i => Values(i, "productId", "balance")));
            decimal left = amounts.Single(kv => kv.Key.Id == new Guid(Varenyky)).Value;
            var borscht = new { id = Borscht, quantity = 1m, modifiers = new[] { new { id = SourCream, groupId = Sauces, quantity = 2 } } };
            // Asks for one Varenyky more than remains, so the whole check fails with CanNotBeSold.
            // For example, with 5 left the request is for 6, which gives exceedQuantity 1.
            JToken result = fx.Ask("checkProductsRestrictions", new { items = new object[] { new { id = Varenyky, quantity = left + 1 }, borscht } })["result"];
            Assert.Equal("False|CanNotBeSold", Values(result, "success", "checkResult"));
            Assert.Equal("Varenyky|False|1", Values(Find(result["itemResults"], "id", Varenyky), "name", "available", "exceedQuantity"));
            // The Sour cream modifier inside the Borscht item is reported as its own item result.
            Assert.Equal("True", Values(Find(result["itemResults"], "id", SourCream), "available"));
        }

        [Fact]
        public void GetBillFindsTheOrderByTableNumberOrderNumberAndBillId()
        {
            IOrder order = HostOrder(Table2, (Borscht, 2), (Lemonade, 1));
            // All three lookups, by table number 2 (Table2), by order number and by bill id, must
            // return the same order.
            foreach (object query in new object[] { new { tableNumber = 2 }, new { orderNumber = order.Number }, new { billId = order.Id.ToString() } })
            {
                JObject reply = fx.Ask("getBill", query);
                Assert.Equal("SUCCESS|2", Values(reply, "state", "tableNumber"));
                // 285 = 2 × 120 + 45, and the first dish line sums to 2 × 120 = 240.
                Assert.Equal(order.Number + "|285|Olena Waiter|" + Borscht + "|240",
                    Values(Find(reply["orders"], "billId", order.Id), "orderNumber", "totalSum", "waiter", "guests[0].dishes[0].dishId", "guests[0].dishes[0].sum"));
            }
        }

        [Fact]
        public void PayBillWithTheExactSumClosesTheOrder()
        {
            // 210 = 120 + 2 × 45. A sum equal to the order total closes the order with one payment
            // of the "Zalratec" type.
            IOrder order = HostOrder("40000000-0000-0000-0000-000000000001", (Borscht, 1), (Lemonade, 2));
            JObject reply = fx.Ask("payBill", new { billId = order.Id.ToString(), sum = 210m, fiscalData = new[] { new { key = "Payer", value = "****1234" } } });
            Assert.Equal("SUCCESS|" + order.Id + "|" + order.Number + "|Closed", Values(reply, "state", "billId", "orderNumber", "orderState"));
            IOrder paid = fx.Host.GetOrderById(order.Id);
            Assert.Equal((OrderStatus.Closed, "Zalratec", 210m), (paid.Status, paid.Payments.Single().Type.Name, paid.Payments.Single().Sum));
            // The fiscalData pairs end up in the order's external data under the key "fiscalData".
            Assert.Contains("****1234", paid.TryGetOrderExternalDataByKey("fiscalData"));
        }

        [Fact]
        public void CreateOrderOnATableMakesAPaidTableOrder()
        {
            var items = new[] { new { id = Lemonade, quantity = 2 } };
            // paymentAmount 90 equals 2 × 45, so the order on table 3 comes back closed and fully
            // paid.
            JToken result = fx.Ask("createOrder", new { orderType = "Common", orderName = "WEB", tableId = Table3, items, paymentAmount = 90 })["result"];
            IOrder order = fx.Host.GetOrderById((Guid)result["Id"]);
            Assert.Equal((OrderStatus.Closed, 90m, 3, "WEB", "Zalratec", 90m),
                (order.Status, order.ResultSum, order.Tables.Single().Number, order.OriginName, order.Payments.Single().Type.Name, order.Payments.Single().Sum));
        }

        [Fact]
        public void CreateOrderOnTableCreatesPrintsAndPaysTheOrder()
        {
            string externalId = "ext-" + Guid.NewGuid();
            var items = new object[] { new { id = Borscht, quantity = 2, modifiers = new[] { new { id = SourCream, groupId = Sauces, quantity = 1 } } }, new { id = Varenyky, quantity = 1 } };
            JToken result = fx.Ask("createOrderOnTable", new { originName = "QR-menu", externalId, tableId = Table3, waiterId = "a0000000-0000-0000-0000-000000000002", items })["result"];
            // Varenyky sits on a second cash register: payment splits the order in two parts.
            IOrder[] parts = fx.Host.GetOrders().Where(o => o.Comment == externalId).ToArray();
            // Takes the first match as the root order, the one the reply reports as rootOrder.
            IOrder order = parts[0];
            // The root part is 260 = 2 × (120 + 10), since each Borscht carries one Sour cream.
            // The second part holds the Varenyky at 95.5.
            Assert.Equal("True|PAYED|" + order.Id + "|260|3|Olena Waiter|" + order.Id + "|260|" + parts[1].Id + "|95.5",
                Values(result, "success", "stage", "rootOrder.orderId", "rootOrder.resultSum", "rootOrder.tableNumber", "rootOrder.waiter",
                    "ordersSummary[0].orderId", "ordersSummary[0].resultSum", "ordersSummary[1].orderId", "ordersSummary[1].resultSum"));
            Assert.Equal("Borscht|Sour cream|Borscht|Sour cream|Varenyky", string.Join("|", result.SelectTokens("guests[*].dishes[*].name")));
            // Two root-order items must carry a print time, which shows that the order was printed
            // before it was paid.
            Assert.Equal((OrderStatus.Closed, "QR-menu", 2), (order.Status, order.OriginName, order.Items.Count(i => i.PrintTime != null)));
        }

        [Fact]
        public void SplitOrderMovesThePositionToANewOrder()
        {
            IOrder order = HostOrder(Table2, (Borscht, 2), (Lemonade, 1));
            // controlSum 285 is the order total before the split. Moving one of the two Borscht
            // leaves 285 − 120 = 165 on the original order.
            JObject reply = fx.Ask("splitOrder", new { billId = order.Id.ToString(), positions = new[] { new { id = FirstItem(order), quantity = 1m } }, controlSum = 285m });
            Assert.Equal(order.Id + "|165|120|", Values(reply, "orders[0].billId", "orders[0].totalSum", "orders[1].totalSum", "orders[2]"));
            IOrder part = fx.Host.GetOrderById((Guid)reply.SelectToken("orders[1].billId"));
            // The new part stays open (New) on the same table 2, and the host-side sum of the
            // original order drops to 165.
            Assert.Equal((OrderStatus.New, 120m, 2, 165m), (part.Status, part.ResultSum, part.Tables.Single().Number, fx.Host.GetOrderById(order.Id).ResultSum));
        }

        [Fact]
        public void ApplyGiftsDiscountsTheGivenCountOfAPosition()
        {
            IOrder order = HostOrder(Table3, (Borscht, 2));
            // A 120 discount on 1 of the 2 Borscht gives raw sum 240 and total 120.
            JObject reply = fx.Ask("applyGifts", new { billId = order.Id.ToString(), positions = new[] { new { positionId = FirstItem(order), discountAmount = 120m, count = 1m } } });
            Assert.Equal("120|240|DALRAREL Gift|120", Values(Find(reply["orders"], "billId", order.Id), "totalSum", "rawSum", "discounts.list[0].name", "discounts.list[0].sum"));
            // The line count goes from one to two, so the gift splits the two-Borscht line into
            // separate lines.
            Assert.Equal((120m, 2), (fx.Host.GetOrderById(order.Id).ResultSum, fx.Host.GetOrderById(order.Id).Items.Count));
        }

        [Fact]
        public void OrdersCacheUpdateSendsTheOrderInTheNextCacheWebhook()
        {
            fx.Send("setSettings", new { settings = new { orders_cache = "true" } });
            // The order holds 3 Lemonade, so its cached total is 3 × 45 = 135 on table 2.
            IOrder order = HostOrder(Table2, (Lemonade, 3));
            // Cache webhooks in turn, until one holds the order without marking it changed: then nothing else queues it.
            while (Cached(fx.Next(r => r.Path == "/callback/webhook" && Cached(r, "actualOrders", order) != null, 30000), "changedOrders", order) != null)
            {
            }
            // Once the order is settled in the cache, only this command can put it back into
            // changedOrders.
            fx.Send("ordersCacheUpdate", new { orders = new[] { order.Id.ToString() } });
            JToken changed = Cached(fx.Next(r => r.Path == "/callback/webhook" && Cached(r, "changedOrders", order) != null), "changedOrders", order);
            Assert.Equal("135|2", Values(changed, "orderInfo.totalSum", "tables[0]"));
        }

        [Fact]
        public void GetLogsUploadsTheCurrentLogGzippedWithoutRequestId()
        {
            // The marker is the request id as the log writes it, with a space after the colon.
            // Finding it in the upload proves the upload includes the current log, up to and
            // including this very request.
            string marker = "\"rID\": \"" + fx.Send("system::getLogs") + "\"";
            // Each upload is decoded from base64 and gunzipped before the marker is searched for
            // in it.
            Received upload = fx.Next(r => r.Path == "/callback/upload/logs" && new StreamReader(new GZipStream(
                new MemoryStream(Convert.FromBase64String((string)JObject.Parse(r.Json)["zippedLogs"])), CompressionMode.Decompress)).ReadToEnd().Contains(marker));
            Assert.True(upload.SignatureOk);
            // The upload must be signed and must not echo the request id.
            Assert.Null(JObject.Parse(upload.Json)["rID"]);
        }
    }
}
