/*
 * Holds string keys for system properties as constants. The values are the keys, not the constant
 * names, and their case can differ: isRoundingDownOrderSum holds "IsRoundingDownOrderSum". Each
 * value must therefore stay exactly as written.
 */
namespace Resto.Front.Api.qualaTec.mono
{
    public class SystemPropertyNames
    {
        public const string isRoundingDownOrderSum = "IsRoundingDownOrderSum";
        public const string askCashierForMultiCashRegisterPayment = "AskCashierForMultiCashRegisterPayment";
        public const string isMain = "isMain";
        public const string HostTerminalName = "HostTerminalName";
        public const string PluginVersion = "pluginVersion";
        public const string DeliverySettings = "deliverySettigs";
        public const string DefaultTable = "defaultTable";
        public const string SectionsOrderComment = "sectionsOrderComment";
        public const string ServicePrintOnOrderExit = "servicePrintOnOrderExit";
        public const string PERMISSIONS = "permissions";
    }
}
