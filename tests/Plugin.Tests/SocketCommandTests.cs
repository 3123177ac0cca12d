using Newtonsoft.Json.Linq;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// One test a socket command, each through the running plugin as AppManager wires it.
    /// </summary>
    [Collection("plugin")]
    public class SocketCommandTests
    {
        private readonly PluginFixture fx;

        public SocketCommandTests(PluginFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void PaymentTypesListsTheHostsPaymentTypes()
        {
            JObject reply = fx.Ask("paymentTypes");
            Assert.Contains(reply["result"], t => (string)t["name"] == "Zalratec");
            Assert.Equal(3, ((JArray)reply["result"]).Count);
        }
    }
}
