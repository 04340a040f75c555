// Stand-in for the SharePoint server: CAML Where and OrderBy evaluated on the site's items, and field values as rows hold them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SharePointStandIn
{
    /// <summary>Evaluates CAML queries on items.</summary>
    internal static class Caml
    {
        /// <summary>The value of a field of an item as GetListItems writes it (computed fields and dates included).</summary>
        public static string RowValue(ListModel list, ItemModel item, string name)
        {
            switch (name)
            {
                case "LinkTitle":
                case "LinkTitleNoMenu":
                    return item["Title"];
                case "LinkFilename":
                case "LinkFilenameNoMenu":
                case "Name":
                    return item["FileLeafRef"];
                case "NameOrTitle":
                    return list.BaseType == 1 ? item["FileLeafRef"] : item["Title"];
                case "FileSizeDisplay":
                    return item["File_x0020_Size"];
            }

            string value = item[name];
            XElement field = list.FindField(name);
            DateTime date;
            if (value != null && field != null && (string)field.Attribute("Type") == "DateTime"
                && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
            {
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            return value;
        }

        /// <summary>Whether an item meets a Where condition (And, Or, Eq, Neq, Gt, Geq, Lt, Leq, Contains, BeginsWith, IsNull, IsNotNull, In).</summary>
        public static bool Matches(ListModel list, ItemModel item, XElement condition)
        {
            string op = condition.Name.LocalName;
            if (op == "And")
            {
                return condition.Elements().All(c => Matches(list, item, c));
            }

            if (op == "Or")
            {
                return condition.Elements().Any(c => Matches(list, item, c));
            }

            XElement fieldRef = condition.Element("FieldRef");
            string value = Value(list, item, fieldRef);
            if (op == "IsNull")
            {
                return string.IsNullOrEmpty(value);
            }

            if (op == "IsNotNull")
            {
                return !string.IsNullOrEmpty(value);
            }

            IEnumerable<XElement> values = op == "In" ? condition.Element("Values").Elements("Value") : condition.Elements("Value");
            foreach (XElement expected in values)
            {
                string type = (string)expected.Attribute("Type");
                // A Today element inside Value has no text, so text is empty here and the
                // comparison falls back to strings, whereas SharePoint substitutes the current
                // date.
                string text = expected.Value;
                if (type == "Url" || (string)fieldRef.Attribute("Name") == "FileRef")
                {
                    value = (value ?? string.Empty).TrimStart('/');
                    text = text.TrimStart('/');
                }

                bool match;
                switch (op)
                {
                    case "Contains":
                        match = value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) > -1;
                        break;
                    case "BeginsWith":
                        match = value != null && value.StartsWith(text, StringComparison.OrdinalIgnoreCase);
                        break;
                    default:
                        if (value == null)
                        {
                            return false;
                        }

                        // DateTime values are compared together with their time of day, which
                        // SharePoint does only when the Value element carries
                        // IncludeTimeValue="TRUE".
                        int order = Compare(type, value, text);
                        // Operators outside the listed ones, such as DateRangesOverlap or
                        // Membership, end in the last test and give false, whereas SharePoint
                        // evaluates them.
                        match = op == "Eq" || op == "In" ? order == 0 : op == "Neq" ? order != 0 : op == "Gt" ? order > 0 : op == "Geq" ? order >= 0 : op == "Lt" ? order < 0 : op == "Leq" && order <= 0;
                        break;
                }

                if (match)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>The items in the order of the OrderBy field refs (ID ascending when none).</summary>
        public static List<ItemModel> Sort(ListModel list, IEnumerable<ItemModel> items, XElement orderBy)
        {
            List<XElement> keys = orderBy == null ? new List<XElement>() : orderBy.Elements("FieldRef").ToList();
            keys.Add(new XElement("FieldRef", new XAttribute("Name", "ID")));
            List<ItemModel> sorted = items.ToList();
            sorted.Sort((a, b) =>
            {
                foreach (XElement key in keys)
                {
                    XElement field = list.FindField((string)key.Attribute("Name"));
                    string type = field == null ? "Text" : (string)field.Attribute("Type");
                    string left = Value(list, a, key);
                    string right = Value(list, b, key);
                    int order = left == null ? (right == null ? 0 : -1) : right == null ? 1 : Compare(type, left, right);
                    if (order != 0)
                    {
                        return string.Equals((string)key.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase) ? -order : order;
                    }
                }

                return 0;
            });
            return sorted;
        }

        /// <summary>A field's value for comparing: lookups and users by their text, or by their id with LookupId="TRUE".</summary>
        private static string Value(ListModel list, ItemModel item, XElement fieldRef)
        {
            string value = RowValue(list, item, (string)fieldRef.Attribute("Name"));
            int separator = value == null ? -1 : value.IndexOf(";#", StringComparison.Ordinal);
            if (separator > -1)
            {
                value = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase) ? value.Substring(0, separator) : value.Substring(separator + 2);
            }

            return value;
        }

        private static int Compare(string type, string left, string right)
        {
            switch (type)
            {
                case "Counter":
                case "Integer":
                case "Number":
                case "Currency":
                    double a, b;
                    if (double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out a) && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                    {
                        return a.CompareTo(b);
                    }

                    break;
                case "DateTime":
                    DateTime x, y;
                    if (DateTime.TryParse(left, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out x)
                        && DateTime.TryParse(right, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out y))
                    {
                        return x.CompareTo(y);
                    }

                    break;
                case "Boolean":
                    return (left == "1" || string.Equals(left, "TRUE", StringComparison.OrdinalIgnoreCase)).CompareTo(right == "1" || string.Equals(right, "TRUE", StringComparison.OrdinalIgnoreCase));
            }

            return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }
}
