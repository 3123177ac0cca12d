/*
 * Renders an object's public properties as text through reflection, for logging. Each object
 * becomes "TypeName:{", a line break, and comma-separated name=value pairs closed by "}".
 * Collections are written as bracketed lists whose elements go through the same method
 * recursively, while any other value is written with its ToString. WritePropertiesWithExlusions
 * does the same but carries a dotted property path and skips the paths listed in a set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Resto.Front.Api.qualaTec.mono.utils
{
    public class PropertyWriter
    {
        /// <summary>
        /// Example: for a type P with X = 1 and Y = null, the result is "P:{", a line break, then
        /// "X=1,Y=}"; a null value prints as empty text.
        /// </summary>
        public static string WriteProperties(object obj) {
            PropertyInfo[] properties = obj.GetType().GetProperties();
            StringBuilder sb = new StringBuilder(obj.GetType().Name + ":{");
            sb.AppendLine();

            foreach (var propertyInfo in properties)
            {
                // Indexers, such as a string's characters, have no value of their own.
                if (propertyInfo.GetIndexParameters().Length > 0) continue;
                string name = propertyInfo.Name;
                object pObject = propertyInfo.GetValue(obj, null);

                // Strings are not ICollection, so they print whole, while arrays, lists and
                // dictionaries are expanded. Each element is rendered as an object, so a string
                // element shows only its Length: "String:{", a line break, "Length=3}".
                if (pObject is ICollection coll)
                {
                    sb.Append(name + "=[");
                    int n = 0;
                    foreach (var it in coll)
                    {
                        // n++ > 0 is false only for the first element, so commas go between
                        // elements and never before the first one.
                        if (n++ > 0)
                        {
                            sb.Append(',');
                        }
                        sb.Append(WriteProperties(it));
                    }
                    sb.Append("],");
                }
                else
                {
                    sb.Append($"{name}={pObject},");
                }
            }

            // Removes the comma left by the last pair; an object with no readable properties ends
            // with the line break instead, giving "TypeName:{", a line break, "}".
            if (sb.ToString().EndsWith(","))
                sb.Remove(sb.Length - 1, 1);

            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string when currentPath is in exclusions; a property is skipped when
        /// currentPath + "." + its name is, and nested calls pass that path.
        /// </summary>
        public static string WritePropertiesWithExlusions(object obj, string currentPath, HashSet<string> exclusions)
        {
            // A nested call receives a path that was already checked at the property level, so in
            // practice this check filters only the path the caller starts with.
            if (exclusions.Contains(currentPath))
            {
                return "";
            }

            PropertyInfo[] properties = obj.GetType().GetProperties();
            StringBuilder sb = new StringBuilder(obj.GetType().Name + ":{");
            sb.AppendLine();

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.GetIndexParameters().Length > 0) continue;
                string name = propertyInfo.Name;
                // Example: with currentPath "Order" and exclusions containing "Order.Items", the
                // Items property is left out entirely; an exclusion of "Order.Payments.Sum" hides
                // the Sum of each element of Order.Payments.
                if (exclusions.Contains(currentPath + "." + name)) continue;
                object pObject = propertyInfo.GetValue(obj, null);

                if (pObject is ICollection coll)
                {
                    sb.Append(name + "=[");
                    int n = 0;
                    foreach (var it in coll)
                    {
                        if (n++ > 0)
                        {
                            sb.Append(',');
                        }
                        // Elements share their collection's path and no index is added, so an
                        // exclusion applies to every element alike.
                        sb.Append(WritePropertiesWithExlusions(it, currentPath + "." + name, exclusions));
                    }
                    sb.Append("],");
                }
                else
                {
                    sb.Append($"{name}={pObject},");
                }
            }

            if (sb.ToString().EndsWith(","))
                sb.Remove(sb.Length - 1, 1);

            sb.Append("}");
            return sb.ToString();
        }
    }
}
