// Stand-in for the ObjectDumper.NET package (namespace ObjectDumping), which is not served here:
// only the members the plugin calls. It writes an object's public properties as readable,
// indented text and hands the work on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ObjectDumping
{
    public enum DumpStyle
    {
        CSharp
    }

    public class DumpOptions
    {
        public DumpStyle DumpStyle { get; set; }

        public ICollection<string> ExcludeProperties { get; } = new HashSet<string>();
    }

    public static class ObjectDumper
    {
        public static string Dump(object element)
        {
            return Dump(element, new DumpOptions());
        }

        public static string Dump(object element, DumpStyle dumpStyle)
        {
            return Dump(element, new DumpOptions { DumpStyle = dumpStyle });
        }

        public static string Dump(object element, DumpOptions dumpOptions)
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ContractResolver = new ExcludingResolver(dumpOptions.ExcludeProperties),
                Error = (sender, args) => args.ErrorContext.Handled = true
            };
            string text = JsonConvert.SerializeObject(element, settings);
            // This stub writes the var prefix and then indented JSON for every DumpStyle, whereas
            // ObjectDumper.NET writes C# object-initializer code for DumpStyle.CSharp.
            return element == null ? text : "var " + element.GetType().Name.ToLowerInvariant() + " = " + text;
        }

        private class ExcludingResolver : DefaultContractResolver
        {
            private readonly ICollection<string> excluded;

            public ExcludingResolver(ICollection<string> excluded)
            {
                this.excluded = excluded;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= excluded.Contains(property.PropertyName);
                return property;
            }
        }
    }
}
