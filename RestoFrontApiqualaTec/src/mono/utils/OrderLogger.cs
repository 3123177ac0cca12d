/*
 * Turns an IOrder into a readable C#-style dump for the log. ConvertToString dumps the order with
 * OPTIONS, which leave out many product and display properties, then replaces the dump's last line
 * with a separate dump of order.Tables made with TABLES_OPTIONS. DumpOrder sends the result
 * through DalrarelLogger, so it carries the session trace prefix.
 */
using ObjectDumping;
using Resto.Front.Api.Data.Orders;
using System;

namespace Resto.Front.Api.qualaTec.mono.utils
{
    public class OrderLogger
    {
        /// <summary>
        /// Tables is excluded here because ConvertToString dumps it separately with its own
        /// exclusions.
        /// </summary>
        static DumpOptions OPTIONS = new DumpOptions()
        {
            DumpStyle = DumpStyle.CSharp,
            ExcludeProperties = { "Addresses", "Kitchen", "Tables", "FullName", "ForeignName", "Description", "DescriptionForeign", "KitchenName", "FoodValueFat", "FoodValueProtein", "FoodValueCarbohydrate", "FoodValueCaloricity", "DefaultCourse", "MenuIndex", "BackgroundColor", "FontColor", "HasMenuImage", "BarcodeContainers", "ProductCustomName", "AvailableSimpleModifiers", "AvailableGroupModifiers" }
        };

        static DumpOptions TABLES_OPTIONS = new DumpOptions()
        {
            DumpStyle = DumpStyle.CSharp,
            ExcludeProperties = { "Tables", "TerminalsGroup", "OrderItemCommentsEnabled", "OrderItemsGroupingEnabled", "KitchenCoursesEnabled", "DefaultOrderType", "DefaultPriceCategory" }
        };

        public static String ConvertToString(IOrder order)
        {
            String resultString = ObjectDumper.Dump(order, OPTIONS);
            // A dump with no line break is returned as it is, without any tables.
            var lastNewLineIndex = resultString.LastIndexOf('\n');
            if (lastNewLineIndex == -1) {
                return resultString;
            }
            String tablesString = ObjectDumper.Dump(order.Tables, TABLES_OPTIONS);
            // When the dump starts with a variable declaration, only the text after its first '='
            // is kept, so the tables appear as a bare initializer.
            if (tablesString.StartsWith("var")) {
                int idx = tablesString.IndexOf("=");
                tablesString = tablesString.Substring(idx + 1);
            }
            // Drops the final line and the character just before the last '\n' (for example the
            // '\r' of a CRLF break), then appends the tables after ", Tables=".
            return resultString.Substring(0, lastNewLineIndex - 1)
                +", Tables="
                + tablesString;
        }

        public static void DumpOrder(String message, IOrder order)
        {
            DalrarelLogger.Info(message + " => " + ConvertToString(order));
        }
    }
}
