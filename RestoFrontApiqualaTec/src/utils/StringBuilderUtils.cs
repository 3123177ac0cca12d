using System;
using System.Text;

namespace Resto.Front.Api.qualaTec.utils
{
    public static class StringBuilderUtils
    {
        /// <summary>
        /// Drops a trailing delimiter, e.g. "12,13," becomes "12,13"; otherwise the builder stays
        /// as it is.
        /// </summary>
        public static StringBuilder RemoveLast(this StringBuilder sb, string suffix)
        {
            if (sb.ToString().EndsWith(suffix, StringComparison.Ordinal))
                sb.Remove(sb.Length - suffix.Length, suffix.Length);
            return sb;
        }
    }
}
