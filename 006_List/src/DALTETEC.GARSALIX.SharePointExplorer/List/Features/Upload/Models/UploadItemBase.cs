using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
    public abstract class UploadItemBase : IUploadItem
    {
        private String nameBody;

        public UploadItemBase()
        {
            // A value of 1 shows no counter, since Counter only renders values above 1; with this
            // format, 3 renders as " (3)".
            this.CounterValue = 1;
            this.CounterFormat = " ({0})";
        }

        /// <summary>
        /// Figure out if our name body is actually holding a value that was previously evaluated from Counter.
        /// </summary>
        internal void TryParseCounterFromNameBody()
        {
            /*
             * Get this nameBody value before it's modified by this method.
             */
            var nameBody = this.NameBody;
            // A null name body throws on Contains and ends up in the catch, leaving everything
            // unchanged.
            try
            {
                // Accepted syntax.
                var syntaxL = '(';
                var syntaxR = ')';

                // Both brackets must be in the input string.
                if (!nameBody.Contains(syntaxL) || !nameBody.Contains(syntaxR))
                {
                    return;
                }

                // String must end with a closing bracket.
                if (!nameBody.EndsWith(syntaxR.ToString()))
                {
                    return;
                }

                /*
                 * Find the opening bracket.
                 */
                var posL = nameBody.LastIndexOf(syntaxL);
                var endSize = nameBody.Length;
                var valueSize = endSize - posL - 2;

                // Opening bracket must be found past the first two characters of the string, since the part before it is kept.
                if (posL < 2)
                {
                    return;
                }

                /*
                 * Evalute the content between the brackets.
                 */
                var valueString = nameBody.Substring(posL + 1, valueSize);
                /*
                 * Make sure that the value is an integer greater than 1.
                 */
                int nameOffset = 0;
                if (int.TryParse(valueString, out nameOffset))
                {
                    // "(0)" and "(1)" stay part of the name, because Counter would not render them
                    // back and Name would change.
                    if (nameOffset > 1)
                    {
                        // Set values for future name Name property evaluator.
                        this.CounterValue = nameOffset;
                        this.NameBody = nameBody.Remove(posL);
                        this.NameBody = this.NameBody.Trim(); // Remove the space character that preceded the counter.
                        return;
                    }
                }
            }
            catch
            {
                /*
                 * Should there be any failure in the algorithm to parse the counter, the name body is left as it is.
                 */
                return;
            }
        }

        #region IUploadItem Members

        public String Prefix { get; set; }

        public String NameBody
        {
            get
            {
                return nameBody;
            }
            set
            {
                // Null or whitespace-only values are stored untouched. Anything else is trimmed
                // first and then loses its control characters.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    nameBody = value.Trim();
                    nameBody = StripControlChars(nameBody);
                }
                else
                {
                    nameBody = value;
                }
            }
        }

		private static string StripControlChars(string arg)
		{
			// Remove any hidden control characters prior to encoding
			char[] inputChars = arg.ToCharArray();
			StringBuilder output = new StringBuilder(arg.Length);
			foreach (char c in inputChars)
			{
				if (!char.IsControl(c))
				{
					output.Append(c);
				}
			}
			return output.ToString();
		}

        public String DefaultNameBody { get; set; }

        public String Suffix { get; set; }

        public String Extension { get; set; }

        public String Name
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(this.Extension))
                {
                    // The counter goes before the extension: prefix none, "Report", no suffix,
                    // counter 3 and ".docx" give "Report (3).docx".
                    return String.Format("{0}{1}{2}{3}{4}", Prefix, NameBody, Suffix, Counter, Extension);
                }
                else
                {
                    return String.Format("{0}{1}{2}{3}", Prefix, NameBody, Suffix, Counter);
                }
            }
        }

        public String CounterFormat { get; set; }

        public Int32 CounterValue { get; set; }

        public String Counter
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(this.CounterFormat) && this.CounterValue > 1)
                {
                    return String.Format(this.CounterFormat, this.CounterValue);
                }

                return String.Empty;
            }
        }

        public IUploadItemCollection Children { get; set; }

        public IUploadItem Parent { get; set; }

        /// <summary>
        /// Root items are level 0, and each parent adds one, computed by walking up the chain on
        /// every read.
        /// </summary>
        public Int32 Level
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Parent.Level + 1;
                }

                return 0;
            }
        }

        public String LocalPath { get; set; }

        public Boolean IsFolder { get; set; }

        public Exception Error { get; set; }

        public Object ExtraData { get; set; }

        public String RootFolderUrl { get; set; }

        public String FileRef
        {
            get
            {
                // The path is built recursively from the parent: a root URL of "/Docs", a folder
                // "A" and a file "b.txt" give "/Docs/A/b.txt".
                if (this.Parent == null)
                    return String.Format("{0}/{1}", this.RootFolderUrl, Name);
                else
                    return String.Format("{0}/{1}", this.Parent.FileRef, Name);
            }
        }

        public Boolean ExistsOnSharePoint { get; set; }

        public ISPItem ListItem { get; set; }
        #endregion
    }
}
