/*
 * Represents a multi-line text column of a list, built from its XML field definition, and turns
 * raw note values into display and filter values. The constructor reads NumLines, RichText and
 * RichTextMode when present and marks the field as neither sortable nor filterable. When the
 * internal name is mapped as an e-mail recipients field, it turns filtering back on as a
 * multi-value field. Display values hold the text converted from simple HTML plus its first
 * non-blank line, while filter values split the text on semicolons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Utilities;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    public class NoteField : SPField, ISPFieldMultiLineText
    {
        #region ISPFieldMultiLineText Members

        public NoteField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            Type = DALTETEC.GARSALIX.SharePoint.Client.Models.SPFieldType.Note;

            XmlAttributeCollection xmlAttributes = xmlField.Attributes;

            if (xmlAttributes["NumLines"] != null && xmlAttributes["NumLines"].Value != null)
            {
                // int.Parse and bool.Parse throw on malformed attribute text, so a bad NumLines or
                // RichText value fails the whole construction.
                NumLines = int.Parse(xmlAttributes["NumLines"].Value);
            }

            if (xmlAttributes["RichText"] != null && xmlAttributes["RichText"].Value != null)
            {
                RichText = bool.Parse(xmlAttributes["RichText"].Value);
            }

            if (xmlAttributes["RichTextMode"] != null && xmlAttributes["RichTextMode"].Value != null)
            {
                RichTextMode = xmlAttributes["RichTextMode"].Value;
            }

            Sortable = false;

            Filterable = false;

            // For a recipients field, GetFilterValue yields a list of semicolon-separated entries
            // per item, which is why the field is then treated as multi-value.
            IsRecipientsField = EmailFieldMappingsHelper.HasMappedField(InternalName);

            if (IsRecipientsField)
            {
                Filterable = true;

                IsMultiValueField = true;
            }
        }

        public int NumLines { get; set; }

        public bool RichText { get; set; }

        public string RichTextMode { get; set; }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            NoteFieldDisplayValue displayValue = null;

            if (rawValue != null)
            {
                try
                {
                    displayValue = new NoteFieldDisplayValue();

                    string plainText = SPUtility.ConvertSimpleHtmlToText(rawValue.ToString(), int.MaxValue);

                    displayValue.MultiLineText = plainText;

                    var lines = new List<string>();

                    // Lines are split first on Environment.NewLine and then on a bare newline, so
                    // both CRLF and LF breaks separate lines, and empty pieces are dropped.
                    // Example on Windows: "\r\n  \r\nHello\nWorld" gives "  ", "Hello" and
                    // "World".
                    string[] result1 = plainText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string s1 in result1)
                    {
                        if (s1.Contains("\n"))
                        {
                            string[] result2 = s1.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string s2 in result2)
                            {
                                lines.Add(s2);
                            }
                        }
                        else
                        {
                            lines.Add(s1);
                        }
                    }

                    var line = string.Empty;

                    if (lines.Count > 0)
                    {
                        // The loop keeps the first line that is not blank after trimming, so in
                        // the example above SingleLineText becomes "Hello". If every line is
                        // blank, the last trimmed line, an empty string, is kept.
                        for (int i = 0; i < lines.Count; i++)
                        {
                            line = lines[i];

                            line = line.Trim();

                            if (string.IsNullOrWhiteSpace(line) == false)
                            {
                                break;
                            }
                        }
                    }

                    displayValue.SingleLineText = line;
                }
                catch (Exception)
                {

                }
            }

            // A null raw value returns null. On a conversion failure the partly filled display
            // value is still returned.
            return displayValue;
        }

        #endregion

        public bool IsRecipientsField { get; set; }

        public override object GetFilterValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            try
            {
                if (rawValue != null)
                {
                    // Example: "a@x; b@x;;" yields "a@x" and "b@x", because empty entries are
                    // removed and each word is trimmed.
                    string[] words = rawValue.ToString().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    List<string> listWords = new List<string>();

                    foreach (string word in words)
                    {
                        listWords.Add(word.Trim());
                    }

                    return listWords;
                }
            }
            catch
            {
                return string.Empty;
            }

            // A null raw value falls through to here and is returned as null.
            return rawValue;
        }

        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            // Filter display values are the same word lists as the filter values.
            return GetFilterValue(spList, spView, spItem, rawValue);
        }   
    }
}
