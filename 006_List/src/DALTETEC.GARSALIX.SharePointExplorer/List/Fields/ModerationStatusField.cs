/*
 * Field type for moderation status. It reads value-to-text pairs from the field's CHOICES XML
 * once, at construction, and shows each raw value as its matching text in both item and group
 * displays. Lookup failures are logged and fall back to the raw value.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    public class ModerationStatusField : SPField
    {
        /// <summary>
        /// Maps the raw value's string form to its display text; only PopulateChoices fills it.
        /// </summary>
        private Dictionary<string, string> choices;

        #region Constructor

        public ModerationStatusField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.ModerationStatus;
            this.choices = new Dictionary<string, string>();

            this.PopulateChoices(xmlField);
        }        

        #endregion Constructor

        #region Public Methods

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object retValue = rawValue;

            try
            {
                // A null raw value stays null. A value with no matching key throws
                // KeyNotFoundException, which is logged, and the raw value is returned.
                if (rawValue != null)
                {
                    retValue = this.choices[rawValue.ToString()];
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
            }

            return retValue;
        }

        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            return this.GetDisplayValue(spList, spView, spItem, rawValue);
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Each child's inner XML is split on ";#" with empty parts dropped, so "A;#B" adds key "A"
        /// with text "B". No CHOICES element leaves the map empty. An entry with only one part, or
        /// a duplicate key, throws; the exception is logged and the remaining choices are skipped,
        /// because the loop sits inside the try.
        /// </summary>
        private void PopulateChoices(XmlNode xmlField)
        {
            try
            {
                XmlNode xmlChoices = xmlField["CHOICES"];

                if (xmlChoices != null)
                {
                    foreach (XmlNode xmlChoice in xmlChoices.ChildNodes)
                    {
                        string[] choice = xmlChoice.InnerXml.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);

                        this.choices.Add(choice[0], choice[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
            }
        }

        #endregion Private Methods
    }
}
