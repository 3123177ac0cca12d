/*
 * Loads key=value lines from a text file into a dictionary when constructed, and lets subclasses
 * read values as strings, nullable ints or booleans. Blank lines and lines starting with # are
 * skipped. Keys and values are kept untrimmed, so "a = b" stores key "a " and value " b". A
 * missing file only logs a warning and leaves the dictionary empty, which isFoundProperties
 * reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resto.Front.Api.qualaTec
{
    public class PropertyReader: IDisposable
    {
        private readonly Dictionary<string, string> props = new Dictionary<string, string>();
        /// <summary>
        /// Lower-case spellings that asBoolean treats as true; they are filled in before the file
        /// is read.
        /// </summary>
        protected readonly List<String> BOOLEAN_TRUE_VALUES = new List<string>(2);
        protected PropertyReader(string fileName)
        {
            BOOLEAN_TRUE_VALUES.Add("true");
            BOOLEAN_TRUE_VALUES.Add("1");
            
            try
            {
                var allLines = File.ReadAllLines(fileName);

                foreach (var line in allLines)
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    if (line.StartsWith("#", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Only the first "=" splits, so a value may contain "=" itself.
                    var lineSplit = line.Split(new[] { '=' }, 2);

                    // A non-blank line without = has no value part. It throws out of the
                    // constructor, and so does a repeated key through Dictionary.Add below.
                    if (lineSplit.Length == 1)
                    {
                        string errorMessage = "Property " + lineSplit[0] + " has no value";
                        Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    if (lineSplit.Length == 2)
                    {
                        props.Add(lineSplit[0], lineSplit[1]);
                        Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Info("Found property key[" + lineSplit[0] + "], value [" + lineSplit[1] + "]");
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Warn("Not found properties" + fileName + "!");
            }
        }

        protected string getPropertyByName(string propertyName)
        {
            // Linear scan with ordinal equality; a missing key yields the default pair, whose
            // Value is null.
            return props.FirstOrDefault(x => x.Key == propertyName).Value;
        }

        protected string getPropertyByName(string propertyName, string defaultValue)
        {
            return StringUtils.getDefaultIsBlank(getPropertyByName(propertyName), defaultValue);
        }

        protected int? getPropertyAsInt(string propertyName)
        {
            var propertyData = getPropertyByName(propertyName);
            if(propertyData == null || propertyData.Trim().Length == 0)
            {
                return null;
            }
            // Int32.Parse accepts surrounding spaces, so " 42 " gives 42. Non-numeric text throws
            // FormatException, and values outside the int range throw OverflowException.
            return  Int32.Parse(propertyData);
        }

        public bool isFoundProperties()
        {
            return props.Count > 0;
        }

        public void Dispose()
        {
            // After this, isFoundProperties returns false and getPropertyByName returns null for
            // every key.
            props.Clear();
        }

        protected string asString(object _obj)
        {
            // A non-null object that is not a string makes the cast throw InvalidCastException.
            return (_obj == null) ? null : (string) _obj; 
        }

        protected bool asBoolean(object propertyValue)
        {
            if (propertyValue == null)
            {
                return false;
            }

            if (propertyValue is bool)
            {
                return (bool) propertyValue;
            }

            String _val = propertyValue.ToString();
            // Example: "True" lowers to "true" and matches, while "yes", or "true " with a
            // trailing space, does not.
            return BOOLEAN_TRUE_VALUES.Contains(_val.ToLower());
        }
    }
}
