using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.utils
{
    /// <summary>
    /// Small static helpers for dictionaries.
    /// </summary>
    public class DictionaryUtils<T, K>
    {
        private DictionaryUtils()
        {
        }

        /// <summary>
        /// Creates a dictionary with capacity 1 holding one entry.
        /// </summary>
        internal static Dictionary<T, K> singleDictionary(T key, K value)
        {
            var result = new Dictionary<T, K>(1);
            result.Add(key, value);
            return result;
        }

        /// <summary>
        /// provides the default value of K if the key does not exist
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        internal static K getValueByName(T propertyName, Dictionary<T, K> dictionary)
        {
            K output;
            if (dictionary.TryGetValue(propertyName, out output))
            {
                return output;
            }
            //else
            return default(K);
        }
    }
}
