namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Collections.Generic;

    /// <summary>
    /// This class contains static utility methods to work with SharePoint data.
    /// </summary>
    public class SPUtility
    {
        #region Internal Fileds

        /// <summary>
        /// An array of formatted strings consisting of numeric character references for special characters
        /// </summary>
        internal static readonly string[] HTMLData =
            new[]
            {
                string.Empty,
                "&quot;",       // SPEncode.HtmlDecodeAndParseUrl_HTMLData_QuoteIndex
                "&amp;",        // SPEncode.HtmlDecodeAndParseUrl_HTMLData_AmpersandIndex
                "&#39;",        // SPEncode.HtmlDecodeAndParseUrl_HTMLData_ApostropheIndex
                "&lt;",         // SPEncode.HtmlDecodeAndParseUrl_HTMLData_LessThanIndex
                "&gt;",         // SPEncode.HtmlDecodeAndParseUrl_HTMLData_GreaterThanIndex
                " ",            // SPEncode.HtmlDecodeAndParseUrl_HTMLData_SpaceIndex
                "<br />",       // SPEncode.HtmlDecodeAndParseUrl_HTMLData_BreakTag
                "&#160;",       // SPEncode.HtmlDecodeAndParseUrl_HTMLData_NonBreakingIndex
                "<b>",          // SPEncode.HtmlDecodeAndParseUrl_HTMLData_BoldOpenIndex
                "<i>",          // SPEncode.HtmlDecodeAndParseUrl_HTMLData_ItalicOpenIndex
                "<u>",          // SPEncode.HtmlDecodeAndParseUrl_HTMLData_UnderlineOpenIndex
                "</b>",         // SPEncode.HtmlDecodeAndParseUrl_HTMLData_BoldCloseIndex
                "</i>",         // SPEncode.HtmlDecodeAndParseUrl_HTMLData_ItalicCloseIndex
                "</u>",         // SPEncode.HtmlDecodeAndParseUrl_HTMLData_UnderlineCloseIndex
                "<wbr />"       // SPEncode.HtmlDecodeAndParseUrl_HTMLData_WordBreakTag
            };
        #endregion

        #region Public methods

        /// <summary>
        /// Gets <c> CultureInfo</c> for a given lcid.
        /// </summary>
        /// <param name="lcid"> The lcid for which to get culture info.</param>
        /// <returns> <c> CultureInfo</c> for a given lcid.</returns>
        public static CultureInfo GetCultureInfoFromLCID(int lcid)
        {
            // An unsupported or invalid LCID throws rather than falling back to a default culture.
            return new System.Globalization.CultureInfo(lcid);
        }

        /// <summary>
        /// Converts byte value to a formatted string.
        /// </summary>
        /// <param name="cbSize"> Byte size to convert</param>
        /// <param name="cultureInfo"> Specified culture</param>
        /// <returns>Formatted string for a given byte value.</returns>
        public static string FormatSize(long cbSize, CultureInfo cultureInfo)
        {
            string result;
            // Sizes are always shown in KB. Rounding to one decimal happens before the ceiling, so
            // 1030 bytes (1.006) shows "1 KB", 1100 (1.07 → 1.1) shows "2 KB", and 1536 (1.5)
            // shows "2 KB". Exactly 1024 falls through to "1 KB"; zero and negative values give "0
            // KB".
            if (cbSize > 1024)
            {
                result = Math.Ceiling(Math.Round(Convert.ToDouble(cbSize)/1024.0, 1)).ToString(cultureInfo) + " KB";
            }
            else
            {
                if (cbSize > 0)
                {
                    result = "1 KB";
                }
                else
                {
                    result = "0 KB";
                }
            }
            return result;
        }

        /// <summary>
        /// Converts <c> WssDateTime</c> to a formatted string.
        /// </summary>
        /// <param name="rawDateTime"> The raw date time</param>
        /// <param name="cultureInfo"> The CultureInfo.</param>
        /// <param name="dateOnly"> if set to <c>true</c> [date only].</param>
        /// <returns> Formatted string from a given <c> WssDateTime</c>.</returns>
        public static string FormatDate(object rawDateTime, CultureInfo cultureInfo, bool dateOnly)
        {
            string formattedDateString = null;

            if (rawDateTime != null)
            {
                DateTime dateTime = DateTime.MinValue;
                // Returns null when the value is null or cannot be parsed in the given culture;
                // "d" is the culture's short date, "g" its short date and short time.
                if (DateTime.TryParse(rawDateTime.ToString(), cultureInfo, DateTimeStyles.None, out dateTime))
                {
                    if (dateOnly)
                    {
                        return string.Format(cultureInfo, "{0:d}", dateTime);
                    }
                    return string.Format(cultureInfo, "{0:g}", dateTime);
                }
            }
            return formattedDateString;
        }

        /// <summary>
        /// Creates a DateTime object from an XMLDateTime string.
        /// </summary>
        /// <param name="ISO8601Time">An XML-serialized date and time value.</param>
        /// <returns> A DateTime object that represents the ISO8601DateTime.</returns>
        public static DateTime CreateDateTimeFromISO8601DateTimeString(string ISO8601Time)
        {
            // Reads fixed positions: year 0-3, month 5-6, day 8-9, hour 11-12, minute 14-15,
            // second 17-18. Separators are not checked, fractions and any zone suffix are ignored,
            // and the result's Kind is Unspecified. A shorter string throws
            // ArgumentOutOfRangeException and non-digits throw FormatException.
            if (string.IsNullOrEmpty(ISO8601Time))
            {
                throw new ArgumentNullException("ISO8601Time");
            }
            return new DateTime(
                Convert.ToInt32(ISO8601Time.Substring(0, 4)),
                Convert.ToInt32(ISO8601Time.Substring(5, 2)),
                Convert.ToInt32(ISO8601Time.Substring(8, 2)),
                Convert.ToInt32(ISO8601Time.Substring(11, 2)),
                Convert.ToInt32(ISO8601Time.Substring(14, 2)),
                Convert.ToInt32(ISO8601Time.Substring(17, 2)),
                new GregorianCalendar());
        }

        /// <summary>
        /// Converts the given DateTime to ISO8601DateTime format.
        /// </summary>
        /// <param name="dtValue"> A DateTime object that represents the ISO8601DateTime.</param>
        /// <returns> An XML-serialized date and time value.</returns>
        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtValue)
        {
            // The value's Kind is not consulted and nothing is converted to UTC; the "Z" is
            // appended as is. Milliseconds are dropped.
            StringBuilder sbDate = new StringBuilder();
            sbDate.Append(dtValue.Year.ToString("0000"));
            sbDate.Append("-");
            sbDate.Append(dtValue.Month.ToString("00"));
            sbDate.Append("-");
            sbDate.Append(dtValue.Day.ToString("00"));
            sbDate.Append("T");
            sbDate.Append(dtValue.Hour.ToString("00"));
            sbDate.Append(":");
            sbDate.Append(dtValue.Minute.ToString("00"));
            sbDate.Append(":");
            sbDate.Append(dtValue.Second.ToString("00"));
            sbDate.Append("Z");

            return sbDate.ToString();
        }

        /// <summary>
        /// Checks for multi or single value.
        /// </summary>
        /// <param name="value"> Value to check.</param>
        /// <param name="isLookup"> true if lookup; otherwise false.</param>
        /// <returns> Formatted a value with a delimiter.</returns>
        public static string StripValueDelimter(string value, bool isLookup)
        {
            try
            {
                // Looks for "Lookup" or "MultiResultReference"
                if (string.IsNullOrEmpty(value) || !value.Contains(";#")) return value;

                // Split the values and put them in an array
                string[] splitValues = value.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);

                // If there is more than 1 value, then create a pretty string
                if (splitValues.Length > 1)
                {
                    StringBuilder finalString = new StringBuilder();

                    // Loop through the items
                    for (int i = 0; i < splitValues.Length; i++)
                    {
                        if (isLookup)
                        {
                            // For lookups each even-index entry is skipped and the next kept; an
                            // odd entry count leaves a trailing entry that the break drops.
                            i++;
                            if (i >= splitValues.Length) break;
                        }
                        finalString.AppendFormat("{0}; ", splitValues[i]);
                    }

                    // Remove the last delimiter
                    finalString.Length -= finalString.Length > 2 ? 2 : 0;

                    // Return the final string
                    return finalString.ToString();
                }

                // Input made only of delimiters, such as ";#", splits to nothing; indexing then
                // throws, and the catch returns the input unchanged.
                return splitValues[0]; // Return what we came with
            }
            catch
            {
                return value;
            }
        }
        /// <summary>
        /// Parses a multi-column value into its constituent fields.
        /// </summary>
        /// <param name="value"> Value to parse</param>
        /// <returns> List of column values</returns>
        public static List<string> ParseMultiColumnValue(string value)
        {
            return SPFieldMultiColumnValue.ParseMultiColumnValue(value, SPDelimiterType.Internal);
        }

        /// <summary>
        /// Parses out constituent fields from a multi-column value.
        /// </summary>
        /// <param name="value"> The string to parse. The string must match pattern [Item; ]*Item where Item is an escaped string</param>
        /// <param name="alternate"> True to parse every other item staring with the first item; false to parse every item.</param>
        /// <returns> List of column values</returns>
        public static List<string> ParseMultiColumnValue(string value, bool alternate)
        {
            List<string> result = null;
            List<string> list = SPFieldMultiColumnValue.ParseMultiColumnValue(value, SPDelimiterType.Internal);
            if (alternate)
            {
                result = new List<string>();
                // Starts at index 1, so the items at odd positions (1, 3, 5, ...) are returned.
                // With alternate false, the parser's list itself is returned.
                for (int i = 1; i < list.Count; i += 2)
                {
                    result.Add(list[i]);
                }
            }
            else
            {
                result = list;
            }
            return result;
        }

        /// <summary>
        /// Converts a simple HTML string to text.
        /// </summary>
        /// <param name="html"> The string to convert.</param>
        /// <param name="maxLength">The maximum length of the output string.</param>
        /// <returns>
        /// Returns a string of length maxLength.
        /// </returns>
        public static string ConvertSimpleHtmlToText(string html, int maxLength)
        {
            return HtmlDecodeCore(html, maxLength, null);
        }

        /// <summary>
        /// Converts all the HTML characters to text.
        /// </summary>
        /// <param name="html"> The HTML string to convert.</param>
        /// <param name="maxLength"> The maximum number of characters to return.</param>
        /// <param name="tagsToRetain"> The set of tags to retain.</param>
        /// <returns> The plain text for the input HTML string.</returns>
        internal static string HtmlDecodeCore(string html, int maxLength, IList<string> tagsToRetain)
        {
            // Null or empty input comes back as is, a maxLength of 0 gives an empty string, and
            // any negative maxLength means no limit.
            if (string.IsNullOrEmpty(html))
                return html;

            if (maxLength == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            int num = 0;
            int length = 0;

            // num scans ahead, while length marks where the plain text not yet copied begins; that
            // text is flushed before each '&' or '<'.
            while (num < html.Length && (maxLength < 0 || sb.Length < maxLength))
            {
                switch (html[num])
                {
                    case '&':
                    case '<':
                        bool completed = false;
                        // count is the pending plain text. If it would reach the limit, only
                        // enough is copied to make the output exactly maxLength, then the method
                        // returns: maxLength 5 on "abcdefg<b>" gives "abcde".
                        int count = num - length;

                        // worry about max characters
                        if (maxLength > -1 && (sb.Length + count) >= maxLength)
                        {
                            completed = true;
                            // This truncates so that we get exactly the right number
                            count = maxLength - sb.Length;
                        }

                        if (count > 0)
                        {
                            sb.Append(html.Substring(length, count));
                        }

                        if (completed)
                        {
                            return sb.ToString();
                        }
                        break;
                }

                // Decoded entities and retained tags are appended whole without checking the
                // limit, so the result can run past maxLength by their length.
                switch (html[num])
                {
                    case '&':
                        sb.Append(ProceedToEndOfHtmlString(html, ref num));
                        length = num;
                        break;

                    case '<':
                        sb.Append(ProceedToEndOfTag(html, tagsToRetain, ref num));
                        length = num;
                        break;

                    default:
                        num++;
                        break;
                }
            }


            // Add rest of data
            if (maxLength < 0 || ((maxLength - sb.Length) >= (html.Length - length)))
            {
                // The tail is copied whole when it fits; otherwise it is cut to the remaining
                // room, and nothing is added once the output has reached the limit.
                sb.Append(html.Substring(length));
            }
            else
            {
                // This truncates so that we get exactly the right number
                int count = maxLength - sb.Length;
                if (count > 0)
                {
                    sb.Append(html.Substring(length, count));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Assumes that the given html context has an '&amp;' at the current position, this proceeds in the html stream until the ';' 
        /// and returns the replacement character for a subset  of html character references or just returns an empty string if its 
        /// not in the list
        /// </summary>
        /// <param name="html"> Html containing the sub string</param>
        /// <param name="currentPosition"> Location of the sub string</param>
        /// <returns> A replacement character for subset of sub strings or empty string if it is not in the list.</returns>
        internal static string ProceedToEndOfHtmlString(string html, ref int currentPosition)
        {
            char ch = html[currentPosition];
            int num = currentPosition;
            // Scans to the first ';' or to the last character, so an '&' with no later ';'
            // consumes the rest of the input.
            while (ch != ';' && num < (html.Length - 1))
            {
                ch = html[++num];
            }

            string result = string.Empty;

            // The whole run, including '&' and ';', must match exactly; any other entity, such as
            // a numeric one not listed, is dropped and yields an empty string.
            switch (html.Substring(currentPosition, (num - currentPosition) + 1))
            {
                case "&gt;":
                    {
                        result = ">";
                        break;
                    }

                case "&lt;":
                    {
                        result = "<";
                        break;
                    }

                case "&quot;":
                    {
                        result = "\"";
                        break;
                    }

                case "&amp;":
                    {
                        result = "&";
                        break;
                    }

                case "&#39;":
                    {
                        result = "'";
                        break;
                    }

                case "&#160;":
                    {
                        result = " ";
                        break;
                    }

                default:
                    {
                        break;
                    }
            }

            // The position moves past the ';', leaving the caller on the first character after the
            // entity.
            currentPosition = num + 1;

            return result;
        }

        /// <summary>
        /// Assumes the given html context is at a tag, this proceeds in the html stream to the end of the tag and removes all html for tags that 
        /// are not in the targetTags; the content of style tags and of tags with a display:none style is removed as well.
        /// </summary>
        /// <param name="html"> Html containing the tag</param>
        /// <param name="tagsToRetain"> Tags to retain</param>
        /// <param name="currentPosition"> Location of the tag</param>
        /// <returns> String applied escapes for an html or tag.</returns>
        internal static string ProceedToEndOfTag(string html, IList<string> tagsToRetain, ref int currentPosition)
        {
            char ch = html[currentPosition];
            int num = currentPosition;
            // As with entities, a '<' with no later '>' consumes the rest of the input.
            while (ch != '>' && num < (html.Length - 1))
            {
                ch = html[++num];
            }

            string temp = html.Substring(currentPosition, (num - currentPosition) + 1);
            bool inLineClose = temp.EndsWith("/>", StringComparison.Ordinal);

            // This is the main guy, we got a tag and we need to look for the tag we need to keep 
            // These are tags we know how to deal with for 99% of typical cases: <TAG>, <TAG />, or <TAG /> all lowercase.  
            // Somthhing like <tAG> or <tAG / > won't work.

            int endOfTag = temp.IndexOf(' ');
            // The tag name ends at the first space or '>': "<b>" gives "b", "<a href=x>" gives
            // "a", and "</b>" gives "/b", so close tags never match a retained name and are
            // dropped.
            if (endOfTag == -1)
            {
                endOfTag = temp.IndexOf('>') == -1 ? temp.Length : temp.IndexOf('>');
            }

            // Get just the tag name, being '<' '>' or '/>' and the data we found
            // It would be faster if we just did substring indexes.
            string tag = temp.Substring(1, endOfTag - 1);
            string closeTag = "</" + tag + ">";
            string data = string.Empty;

            // If we got a <br /> tag, pull out just the \n
            if (temp == HTMLData[7])
            {
                // Only the exact text "<br />" becomes a newline; "<br>" and "<br/>" are stripped.
                // A line break is never treated as a retained tag.
                data = "\n";
            }


            // A retained tag is copied verbatim together with everything up to and including the
            // first matching close tag, which must be lowercase. Nested tags of the same name end
            // at the inner close, and the copied content is not decoded.
            if (data.Length == 0 && tagsToRetain != null && tagsToRetain.Contains(tag))
            {
                // Save the data, copy over the close tag so we can see if the <TAG> needs to be closed

                if (inLineClose)
                {
                    data = temp;
                    currentPosition = num + 1;
                }
                else
                {
                    // Get a substring and avoid a StringBuilder
                    int startTagContent = num + 1;

                    ProceedToEndOfCloseTag(closeTag, html, ref currentPosition);

                    data = temp + html.Substring(startTagContent, currentPosition - startTagContent);
                }
            }
            else
            {
                // Remove all the data of style tags and hidden tags, only done if we are not closed.

                // if the tag was not closed (ie /> at end), lets look for the close tag
                // and remove all content in between

                if (!inLineClose)
                {
                    // Handle <STYLE> tags and tags with display:none style
                    if (temp == "<style>" || temp.Contains("display:none"))
                    {
                        ProceedToEndOfCloseTag(closeTag, html, ref currentPosition);
                    }
                    else
                    {
                        currentPosition = num + 1;
                    }
                }
                else
                {
                    currentPosition = num + 1;
                }
            }
            return data;
        }

        /// <summary>
        /// Proceeds in the html stream to the end of the given close tag.
        /// </summary>
        /// <param name="targetCloseTag">The target close tag.</param>
        /// <param name="html">The html.</param>
        /// <param name="currentPosition">The current position.</param>
        private static void ProceedToEndOfCloseTag(string targetCloseTag, string html, ref int currentPosition)
        {
            int closeTagLength = targetCloseTag.Length;

            // If the close tag never appears, the position stops on the last character, and the
            // caller then processes that character as ordinary input.
            while (currentPosition < (html.Length - 1))
            {
                char test = html[++currentPosition];
                // The length check guards the Substring at the end of the input; the comparison is
                // ordinal and case-sensitive.
                if (test == '<' &&
                    ((currentPosition + closeTagLength) <= html.Length) &&
                    targetCloseTag.Equals(html.Substring(currentPosition, closeTagLength)))
                {
                    currentPosition += targetCloseTag.Length;
                    return;
                }
            }
        }
        #endregion
    }
}
