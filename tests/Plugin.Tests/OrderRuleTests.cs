using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// Rules and error paths of the order commands and of the socket framing.
    /// </summary>
    [Collection("plugin")]
    public class OrderRuleTests
    {
        /// <summary>
        /// These are kept as strings because they go straight into JSON payloads. They are the same
        /// ids ObserverTests holds as Guids.
        /// </summary>
        private const string Table2 = "40000000-0000-0000-0000-000000000002";
        private const string Borscht = "80000000-0000-0000-0000-000000000001";
        private const string Varenyky = "80000000-0000-0000-0000-000000000002";
        private const string Lemonade = "80000000-0000-0000-0000-000000000003";
        private readonly PluginFixture fx;

        public OrderRuleTests(PluginFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>An open order made at the host: Borscht x amount on table 2.</summary>
        private IOrder NewOrder(decimal amount = 1)
        {
            // PIN 1111 is both the order's user and the submitting user, which is also the
            // PLUGIN_USER in the fixture's properties.
            ICredentials credentials = fx.Host.AuthenticateByPin("1111");
            IEditSession session = fx.Host.CreateEditSession();
            INewOrderStub stub = session.CreateOrder(new[] { fx.Host.GetTableById(new Guid(Table2)) }, fx.Host.GetUser(credentials));
            session.AddOrderProductItem(amount, fx.Host.GetProductById(new Guid(Borscht)), stub, session.AddOrderGuest("g", stub));
            return fx.Host.SubmitChanges(credentials, session).Get(stub);
        }

        /// <summary>
        /// This fetches the host's order by id again, so assertions see the state after the command
        /// and not what NewOrder returned.
        /// </summary>
        private IOrder Live(IOrder order) => fx.Host.GetOrderById(order.Id);

        /// <summary>
        /// billId is taken as object so tests can pass a Guid or a non-GUID string such as "abc".
        /// With no order numbers, params yields an empty array, so orderNumbers is always sent, as
        /// [] in that case.
        /// </summary>
        private JObject Pay(object billId, decimal? sum, params int[] orderNumbers)
        {
            return fx.Ask("payBill", new { billId = billId.ToString(), sum, orderNumbers });
        }

        private JObject Split(IOrder order, decimal quantity, decimal controlSum)
        {
            // The split always targets the first item. A controlSum that differs from the order's
            // total is how tests provoke ORDER_HAS_BEEN_CHANGED.
            string id = ((IEntity)order.Items.First()).Id.ToString();
            return fx.Ask("splitOrder", new { billId = order.Id.ToString(), positions = new[] { new { id, quantity } }, controlSum });
        }

        /// <summary>
        /// BillOrder under PIN 1111 moves the order to Bill status. Later steps rely on that: split
        /// refuses a billed order, and applyGifts reopens one.
        /// </summary>
        private void Bill(IOrder order) => fx.Host.BillOrder(fx.Host.AuthenticateByPin("1111"), order, 120);

        private static void AssertFail(JObject reply, string substate)
        {
            Assert.Equal("FAIL", (string)reply["state"]);
            Assert.Equal(substate, (string)reply["substate"]);
        }

        private static void AssertError(JObject reply, string code, string message = null)
        {
            Assert.Equal(code, (string)reply["errorCode"]);
            // A null message accepts any errorMessage. Otherwise it must match exactly, and the
            // actual message is shown on failure.
            Assert.True(message == null || message == (string)reply["errorMessage"], (string)reply["errorMessage"]);
        }

        [Fact]
        public void PayBillRefusesBadRequestsThenPaysOnce()
        {
            IOrder order = NewOrder();
            // The checks run in this order: a sum one above the total, a missing sum, an unknown
            // id, and an id that is not a GUID, which gives the generic PAY_ERROR rather than
            // ORDER_NOT_FOUND.
            AssertFail(Pay(order.Id, order.ResultSum + 1), "WRONG_REQUEST_SUM");
            AssertFail(Pay(order.Id, null), "NULL_REQUEST_SUM");
            AssertFail(Pay(Guid.NewGuid(), 1), "ORDER_NOT_FOUND");
            AssertFail(Pay("abc", 1), "PAY_ERROR");
            fx.Host.AllCafeSessionsOpen = false;
            JObject deskClosed = Pay(order.Id, order.ResultSum);
            // The switch is restored before the assertion, so a failing check cannot leave cafe
            // sessions closed for later tests on the shared host.
            fx.Host.AllCafeSessionsOpen = true;
            AssertFail(deskClosed, "PAY_ERROR");
            // None of the refused requests may have paid or closed the order.
            Assert.Equal(OrderStatus.New, Live(order).Status);
            Assert.Empty(Live(order).Payments);
            Assert.Equal("SUCCESS", (string)Pay(order.Id, order.ResultSum)["state"]);
            // Paying again for the same sum still answers SUCCESS, but with substate ALREADY_PAID
            // and no second payment. A wrong sum is still refused after payment.
            JObject again = Pay(order.Id, order.ResultSum);
            Assert.Equal("SUCCESS", (string)again["state"]);
            Assert.Equal("ALREADY_PAID", (string)again["substate"]);
            AssertFail(Pay(order.Id, order.ResultSum + 1), "WRONG_REQUEST_SUM");
            Assert.Single(Live(order).Payments);
            // Once the order is paid, getBill no longer finds it by its number.
            AssertFail(fx.Ask("getBill", new { orderNumber = order.Number }), "ORDER_NOT_FOUND");
        }

        [Theory]
        [InlineData("Оплата заказа невозможна без пречека.", null)]
        [InlineData("Card declined", "PAY_ERROR")]
        public void PayBillBillsAndRetriesOnlyWhenThePaymentAsksForAPrecheck(string payError, string substate)
        {
            IOrder order = NewOrder();
            // The host fails the next pay call with this exception. With the first message the
            // test expects the plugin to bill the order and pay again, ending Closed with no
            // substate. With any other message it expects PAY_ERROR, with the order left in Bill
            // status.
            fx.Host.NextPayOrderError = new PaymentActionFailedException(payError);
            JObject reply = Pay(order.Id, order.ResultSum);
            Assert.Equal(substate == null ? "SUCCESS" : "FAIL", (string)reply["state"]);
            Assert.Equal(substate, (string)reply["substate"]);
            Assert.Equal(substate == null ? OrderStatus.Closed : OrderStatus.Bill, Live(order).Status);
        }

        [Fact]
        public void PayBillByOrderNumbersFinishesABillOfThatRootForItsTotal()
        {
            IOrder root = NewOrder();
            // The foreign order holds two Borscht, so its total is 240 against the root's 120.
            IOrder foreign = NewOrder(2);
            // This plain payBill uses up the prepared error, so the later successful payment is
            // not failed by it.
            fx.Host.NextPayOrderError = new PaymentActionFailedException("Card declined");
            AssertFail(Pay(root.Id, root.ResultSum), "PAY_ERROR");
            // With orderNumbers the sum must still equal the total: 119 against 120 is refused.
            // Adding the other order's number with the combined 360 is refused with PAY_ERROR, and
            // an unknown number with ORDER_NOT_FOUND.
            AssertFail(Pay(root.Id, root.ResultSum - 1, root.Number), "WRONG_REQUEST_SUM");
            AssertFail(Pay(root.Id, root.ResultSum + foreign.ResultSum, root.Number, foreign.Number), "PAY_ERROR");
            AssertFail(Pay(root.Id, root.ResultSum, root.Number, 999999), "ORDER_NOT_FOUND");
            Assert.Equal("SUCCESS", (string)Pay(root.Id, root.ResultSum, root.Number)["state"]);
            Assert.Equal(OrderStatus.Closed, Live(root).Status);
            Assert.Single(Live(root).Payments);
            // Only the root is paid; the other order on the same table stays New.
            Assert.Equal(OrderStatus.New, Live(foreign).Status);
        }

        [Fact]
        public void GetBillNeedsAKeyAndAMatch()
        {
            // A request with no billId, orderNumber or tableId is reported as TABLE_NOT_FOUND, not
            // ORDER_NOT_FOUND.
            AssertFail(fx.Ask("getBill"), "TABLE_NOT_FOUND");
            AssertFail(fx.Ask("getBill", new { billId = Guid.NewGuid().ToString() }), "ORDER_NOT_FOUND");
            AssertFail(fx.Ask("getBill", new { orderNumber = 999999 }), "ORDER_NOT_FOUND");
        }

        /// <summary>
        /// OrderRootItemsByGroups maps a group id to the id of the order item filling it. The test
        /// fills it with random group ids.
        /// </summary>
        private class Combo : IOrderCombo
        {
            public Guid Id { get; } = Guid.NewGuid();
            public string Name => "Lunch";
            public int Amount => 1;
            public IReadOnlyDictionary<Guid, Guid> OrderRootItemsByGroups { get; set; }
        }

        /// <summary>A half-and-half dish with no halves chosen yet.</summary>
        private class HalfAndHalf : IOrderCompoundItem
        {
            /// <summary>
            /// Template is a named entity, so the dish appears in the reply under the name Pizza.
            /// The null components leave both halves unchosen.
            /// </summary>
            public Guid Id { get; } = Guid.NewGuid();
            public decimal Amount => 1;
            public IOrderGuest Guest { get; set; }
            public bool Deleted => false;
            public DateTime? PrintTime => null;
            public IUser Waiter => null;
            public ICompoundItemTemplate Template => new NamedEntity { Name = "Pizza" };
            public IProductSize Size => null;
            public IOrderCompoundItemComponent PrimaryComponent => null;
            public IOrderCompoundItemComponent SecondaryComponent => null;
            public IEnumerable<IFixedGroupModifier> AvailableCommonGroupModifiers => null;
            public IReadOnlyList<IOrderModifierItem> CommonModifiers => new List<IOrderModifierItem>();
        }

        /// <summary>
        /// A combo of Ann's Borscht, Bob's Varenyky and Ann's half-and-half: the combo row goes to Ann
        /// and each member to its own guest, the half-and-half as a dish of its own.
        /// </summary>
        [Fact]
        public void GetBillListsAComboWhoseMembersBelongToTwoGuests()
        {
            ICredentials credentials = fx.Host.AuthenticateByPin("1111");
            IEditSession session = fx.Host.CreateEditSession();
            INewOrderStub stub = session.CreateOrder(new[] { fx.Host.GetTableById(new Guid(Table2)) }, fx.Host.GetUser(credentials));
            var ann = session.AddOrderGuest("Ann", stub);
            session.AddOrderProductItem(1, fx.Host.GetProductById(new Guid(Borscht)), stub, ann);
            session.AddOrderProductItem(1, fx.Host.GetProductById(new Guid(Varenyky)), stub, session.AddOrderGuest("Bob", stub));
            var order = (Order)fx.Host.SubmitChanges(credentials, session).Get(stub);
            // The half-and-half takes the guest of the first item, so it is listed with that
            // guest.
            var pizza = new HalfAndHalf { Guest = order.Items[0].Guest };
            order.Items = order.Items.Append(pizza).ToList();
            // The dictionary values are the members' item ids. Here the half-and-half is read
            // through IOrderCookingItem like the product items.
            var combo = new Combo { OrderRootItemsByGroups = new[] { order.Items[0], order.Items[1], pizza }.ToDictionary(i => Guid.NewGuid(), i => ((IOrderCookingItem)i).Id) };
            order.Combos = new[] { combo };

            JToken guests = fx.Ask("getBill", new { billId = order.Id.ToString() })["orders"][0]["guests"];
            // The combo row Lunch comes first under the guest of the combo's first member. Each
            // member is then listed under its own guest, in item order.
            Assert.Equal("Ann:Lunch,Borscht,Pizza|Bob:Varenyky", string.Join("|", guests.Select(g => g["name"] + ":" + string.Join(",", g["dishes"].Select(d => d["name"])))));
            // The second guest's only dish is Varenyky, and it must point back to the combo by
            // linkedTo.
            Assert.Equal(combo.Id.ToString(), (string)guests[1]["dishes"][0]["linkedTo"]);
        }

        [Fact]
        public void SplitOrderRefusesAndChangesNothing()
        {
            IOrder order = NewOrder(2);
            // controlSum -1 never equals a total, so the reply is ORDER_HAS_BEEN_CHANGED.
            // Splitting off 3 of 2 portions gives UNKNOWN_ERROR, and the amount stays 2.
            AssertError(Split(order, 1, -1), "ORDER_HAS_BEEN_CHANGED");
            AssertError(Split(order, 3, order.ResultSum), "UNKNOWN_ERROR");
            Assert.Equal(2, ((IOrderProductItem)Live(order).Items.Single()).Amount);
            Bill(order);
            // A billed order is not split, and the checks below show its items and total are
            // untouched.
            AssertError(Split(order, 1, order.ResultSum), "ORDER_IS_NOT_NEW");
            Assert.Single(Live(order).Items);
            Assert.Equal(order.ResultSum, Live(order).ResultSum);
        }

        [Fact]
        public void ApplyGiftsChecksPositionsAndAppliesOnce()
        {
            IOrder order = NewOrder(2);
            Guid item = ((IEntity)order.Items.Single()).Id;
            // Each gift is worth 10 on one position. Only the position id and count vary between
            // calls.
            object Gift(Guid positionId, decimal count) => new { billId = order.Id, positions = new[] { new { positionId, discountAmount = 10, count } } };
            // The checks cover an empty positions list, a count of 0, a count of 3 when the item
            // holds 2, and an unknown position id. None of them may add a discount.
            AssertError(fx.Ask("applyGifts", new { billId = order.Id, positions = new object[0] }), "ILLEGAL_ARGUMENT", "There is no positions");
            AssertError(fx.Ask("applyGifts", Gift(item, 0)), "ILLEGAL_ARGUMENT");
            AssertError(fx.Ask("applyGifts", Gift(item, 3)), "ILLEGAL_ARGUMENT");
            AssertError(fx.Ask("applyGifts", Gift(Guid.NewGuid(), 1)), "POSITION_NOT_FOUND");
            Assert.Empty(Live(order).AppliedDiscounts);
            // A billed order is reopened for the gift.
            Bill(order);
            Assert.Equal("SUCCESS", (string)fx.Ask("applyGifts", Gift(item, 1))["state"]);
            Assert.Equal(OrderStatus.New, Live(order).Status);
            // The same gift on the same position a second time is refused as DUPLICATION.
            AssertError(fx.Ask("applyGifts", Gift(item, 1)), "DUPLICATION");
            // An order carrying a gift refuses to be split.
            AssertError(Split(order, 1, Live(order).ResultSum), "ORDER_IS_NOT_SPLITTABLE");
            // The order is paid with the live total, since the gift may have lowered it. After
            // payment, applyGifts is refused as ORDER_IS_NOT_NEW.
            Assert.Equal("SUCCESS", (string)Pay(order.Id, Live(order).ResultSum)["state"]);
            AssertError(fx.Ask("applyGifts", Gift(item, 1)), "ORDER_IS_NOT_NEW");
        }

        [Fact]
        public void CreateOrderOnTableIsIdempotent()
        {
            // A fresh externalId keeps this test from matching orders that other tests create on
            // the same host.
            string externalId = "rule-" + Guid.NewGuid().ToString("N");
            object payload = new { originName = "QR-menu", externalId, tableId = Table2, items = new[] { new { id = Lemonade, quantity = 1 } } };
            JObject first = (JObject)fx.Ask("createOrderOnTable", payload)["result"];
            JObject second = (JObject)fx.Ask("createOrderOnTable", payload)["result"];
            Assert.True((bool)second["success"]);
            Assert.Equal((string)first["rootOrder"]["orderId"], (string)second["rootOrder"]["orderId"]);
            // The host order's Comment carries the externalId, so exactly one order must have it
            // after the two identical requests.
            Assert.Single(fx.Host.GetOrders(), o => o.Comment == externalId);
        }

        [Theory]
        [InlineData("  ", "x", "OriginName is empty")]
        [InlineData("QR-menu", "", "ExternalId is empty")]
        public void CreateOrderOnTableNeedsOriginAndExternalId(string originName, string externalId, string message)
        {
            int before = fx.Host.GetOrders().Count;
            // A whitespace-only originName counts as empty, just like an empty externalId. Either
            // way no order is added.
            AssertError(fx.Ask("createOrderOnTable", new { originName, externalId, tableId = Table2, items = new[] { new { id = Lemonade, quantity = 1 } } }), "UNKNOWN_ERROR", message);
            Assert.Equal(before, fx.Host.GetOrders().Count);
        }

        [Fact]
        public void CheckProductsRestrictionsCountsModifiersTimesItems()
        {
            Guid varenyky = new Guid(Varenyky);
            // The remaining amount at the host can change between runs of the fixture, so the
            // demand is built from it.
            decimal left = fx.Host.GetProductsRemainingAmounts().Single(p => p.Key.Id == varenyky).Value;
            // Varenyky: 2 x 1 as a modifier + (left - 1) as an item = left + 1.
            var items = new object[]
            {
                new { id = Borscht, quantity = 2, modifiers = new[] { new { id = Varenyky, quantity = 1 } } },
                new { id = Varenyky, quantity = left - 1, modifiers = new object[0] }
            };
            JObject result = (JObject)fx.Ask("checkProductsRestrictions", new { items })["result"];
            Assert.False((bool)result["success"]);
            Assert.Equal("CanNotBeSold", (string)result["checkResult"]);
            JToken dish = result["itemResults"].Single(r => (string)r["id"] == Varenyky);
            Assert.False((bool)dish["available"]);
            Assert.Equal(1m, (decimal)dish["exceedQuantity"]);
            Assert.True((bool)result["itemResults"].Single(r => (string)r["id"] == Borscht)["available"]);
        }

        [Theory]
        [InlineData("nope", "{}", "Unknown operation: nope")]
        [InlineData("checkProductsRestrictions", "{'items':[{'id':'abc','quantity':1}]}", null)]
        [InlineData("checkProductsRestrictions", "{'items':[{'id':'8fffffff-0000-0000-0000-000000000000','quantity':1}]}", null)]
        [InlineData("setSettings", "{'printPrecheckQr':'yes'}", null)]
        public void BadCommandsAnswerUnknownError(string operation, string payload, string message)
        {
            // The payloads use single-quoted JSON, which JObject.Parse accepts. The cases are an
            // unknown operation, a product id that is not a GUID, a GUID given to no product used
            // in these tests, and a setting given the string 'yes'.
            AssertError(fx.Ask(operation, JObject.Parse(payload)), "UNKNOWN_ERROR", message);
        }
    }
}
