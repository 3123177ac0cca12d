/*
 * Small static string helpers. MonoConnector relies on toUTF8Array to turn both its JSON body and
 * its secret key into UTF-8 bytes.
 */
using System;
using System.IO;
using System.Text;

namespace Resto.Front.Api.qualaTec
{
    public class StringUtils
    {
        /// <summary>
        /// Only null and "" count as blank. A string of spaces such as "  " is returned unchanged,
        /// not replaced by the default.
        /// </summary>
        public static string getDefaultIsBlank(string value, string defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            return value;
        }

        public static string toString(Object obj)
        {
            return obj == null ? null : obj.ToString();
        }

        /// <summary>
        /// Writes through StreamWriter's default UTF-8 encoding and rewinds to position 0 so
        /// reading starts at the beginning. The writer is not disposed, because disposing it would
        /// also close the returned stream.
        /// </summary>
        public static Stream generateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns null for null input and does not throw.
        /// </summary>
        public static byte[] toUTF8Array(String str)
        {
            return str == null ? null : Encoding.UTF8.GetBytes(str);
        }
    }
}
