using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents value of a multiple column field ("Multi-column","User" or "Lookup").
    /// <remarks>
    /// Multiple SPFieldMultiColumnValue objects might be required to represent values of a multiple user field or multiple
    /// lookup field. In such case, use FindAllValues and SetAllValues methods in SPListItem to get and set values.
    /// </remarks>
    /// </summary>
    public class SPFieldMultiColumnValue
    {
        #region static/public methods
        /// <summary>
        /// Parses a multi-column value and returns a list of sub-column values. Delimiter ";#" is used by default.
        /// </summary>
        /// <param name="fieldValue">A multi-column field value</param>
        /// <returns>List of sub-column values</returns>
        public static List<string> ParseMultiColumnValue(string fieldValue)
        {
            return ParseMultiColumnValue(fieldValue, SPDelimiterType.Internal);
        }

        /// <summary>
        /// Parses a multi-column value and returns a list of sub-column values.
        /// </summary>
        /// <param name="fieldValue">A multi-column field value</param>
        /// <param name="delimiterType">Type of SPDelimiterType</param>
        /// <returns>List of sub-column values</returns>
        public static List<string> ParseMultiColumnValue(string fieldValue, SPDelimiterType delimiterType)
        {
            List<string> subColumnValues;
            if (!TryParseMultiColumnValue(fieldValue, delimiterType, out subColumnValues))
            {
                // Thrown with no message whenever TryParseMultiColumnValue rejects the input, for
                // example "a;b".
                throw new ArgumentException();
            }

            return subColumnValues;
        }

        /// <summary>
        /// Methods used to parse field values that can be more than simple one-dimensional types such as the values stored
        /// when creating Lists from Lookup fields (the Multi-Column Lookup type).
        /// <remarks>
        /// <para>
        /// Each value in a multi-column field value string is delimited by ";#" by default. Additionally, each sub-column value 
        /// may be further delimited by a "," if multiple sub-column fields are stored within a SPFieldLookup or SPFieldLookupValue. 
        /// For example, SPList items that are created from a SPWeb.Site.RootWeb.UserInfo source will have their lookup value stored in the following format:
        /// </para>
        /// <para>
        /// ";#ID,#LoginName;#ID,#Email;#.." where "ID" is String representation of the int representing the SPWeb.Site.RootWeb.UserInfo record ID,  
        /// "LoginName" is the UserInfo.tp_Login (e.g.: "domain\username"), and the "Email" is the UserInfo.tp_Email:
        /// </para>
        /// </remarks>
        /// </summary>
        public static bool TryParseMultiColumnValue(string fieldValue, SPDelimiterType delimiterType, out List<string> subColumnValues)
        {
            // The list is always created, so callers get an empty list rather than null even on
            // failure. Null or empty input is a successful parse with no values.
            subColumnValues = new List<string>();
            if (string.IsNullOrEmpty(fieldValue))
            {
                return true;
            }

            // Make sure valid delimiter is provided 
            string delimiter = delimiterType == SPDelimiterType.Internal ? ";#" : ",#";
            // The scan below assumes exactly two delimiter characters.
            if (delimiter.Length != 2)
            {
                return false;
            }

            char firstChar = delimiter[0];
            char secondChar = delimiter[1];
            // A doubled first character escapes a literal one. For example, with ";#", the input
            // "a;;#b" yields the single value "a;#b".
            string multipleDelimiter = new string(firstChar, 2);
            string singleDelimiter = new string(firstChar, 1);

            int valueStartIndex = 0;
            // Only one leading delimiter is skipped, so ";#a;#b" and "a;#b" both give ["a", "b"].
            if (fieldValue.StartsWith(delimiter))
            {
                valueStartIndex = delimiter.Length;
            }

            int currentIndex = valueStartIndex;
            bool foundMultipleDelimiterUnreplaced = false;
            while (currentIndex < fieldValue.Length)
            {
                char currentChar = fieldValue[currentIndex];
                // Everytime metadata separator encountered, break into substring
                if (currentChar == firstChar)
                {
                    currentIndex++;
                    // A lone first character at the very end is kept as text. For example, "a;"
                    // yields ["a;"].
                    if (currentIndex >= fieldValue.Length)
                    {
                        break;
                    }

                    if (fieldValue[currentIndex] == secondChar)
                    {
                        // Back-to-back delimiters produce empty entries. For example, "a;#;#b"
                        // yields ["a", "", "b"].
                        if (currentIndex - 1 > valueStartIndex)
                        {
                            // substr from fieldValue
                            string subValue = fieldValue.Substring(valueStartIndex, currentIndex - valueStartIndex - 1);
                            if (foundMultipleDelimiterUnreplaced)
                            {
                                subValue = subValue.Replace(multipleDelimiter, singleDelimiter);
                            }

                            subColumnValues.Add(subValue);
                            // The flag is reset so that unescaping applies only to segments that
                            // actually contained a doubled character.
                            foundMultipleDelimiterUnreplaced = false;
                        }
                        else
                        {
                            // current sub value is empty string
                            subColumnValues.Add(string.Empty);
                        }

                        currentIndex++;
                        valueStartIndex = currentIndex;
                    }
                    else if (fieldValue[currentIndex] == firstChar)
                    {
                        // The doubled pair is consumed together, so its second character cannot
                        // start a delimiter.
                        currentIndex++;
                        foundMultipleDelimiterUnreplaced = true;
                    }
                    else
                    {
                        // invalid char after firstChar
                        return false;
                    }

                }
                else
                {
                    // If not separator, keep scanning 
                    currentIndex++;
                }
            }

            // This adds the final segment. A trailing delimiter adds nothing more, so "a;#" yields
            // ["a"].
            if (currentIndex > valueStartIndex)
            {
                // substring from valueStartIndex
                string subValue = fieldValue.Substring(valueStartIndex, currentIndex - valueStartIndex);
                if (foundMultipleDelimiterUnreplaced)
                {
                    subValue = subValue.Replace(multipleDelimiter, singleDelimiter);
                }

                subColumnValues.Add(subValue);
            }

            return true;
        }
        #endregion
    }
}
