/*
 * Static helpers over the type parameter T: emptiness checks for any non-generic sequence, joining
 * a list or array into one delimited string, and wrapping one element in a list. Both join methods
 * append every element and its delimiter to a StringBuilder, then hand the builder and delimiter
 * to StringBuilderUtils.RemoveLast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Resto.Front.Api.qualaTec.utils;

namespace Resto.Front.Api.qualaTec
{
    public class CollectionUtils<T>
    {
        internal static bool isEmpty(IEnumerable enumerable)
        {
            // Null counts as empty; otherwise a fresh enumerator is asked for one element, so only
            // the first item is ever read.
            return enumerable == null || !enumerable.GetEnumerator().MoveNext();
        }

        internal static bool isNotEmpty(IEnumerable enumerable)
        {
            return !isEmpty(enumerable);
        }

        internal static String makeStringFromListElements(List<T> list, String delimeter)
        {
            // Null or empty input gives an empty string, not null.
            if (list == null || list.Count == 0) return "";

            StringBuilder builder = new StringBuilder();
            foreach (T item in list)
            {
                // Append(object) writes the item's ToString text, and a null item adds nothing but
                // its delimiter.
                builder.Append(item).Append(delimeter);
            }

            StringBuilderUtils.RemoveLast(builder, delimeter);
            return builder.ToString();
        }

        internal static String makeStringFromArrayElements(T[] elements, String delimeter)
        {
            if (elements == null || elements.Length == 0) return "";

            StringBuilder builder = new StringBuilder();
            foreach (T item in elements)
            {
                builder.Append(item).Append(delimeter);
            }

            StringBuilderUtils.RemoveLast(builder, delimeter);
            return builder.ToString();
        }

        internal static List<T> singleList(T element)
        {
            List<T> list = new List<T>(1);
            list.Add(element);
            return list;
        }
    }
}
