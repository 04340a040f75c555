/*
 * Presents a recent document as a selectable list row. It copies each of the document's named
 * properties into the display values, takes the row title from "Filename" and adds a "Modified"
 * entry formatted as a short date.
 */
using System.Windows;
using DALTETEC.GARSALIX.SharePoint.Client;
using System;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class RecentDocumentsItemViewModel : ItemViewModel
    {
        public RecentDocumentsItemViewModel(ISPRecentDocument spRecentDocument, RecentDocumentsViewViewModel view)
            : base(view)
        {
            this.SPRecentDocument = spRecentDocument;
            this.IsSelectable = true;

            EnsureDisplayValues();
        }

        public ISPRecentDocument SPRecentDocument { get; set; }
        public ISPResource DocIconResource { get; set; }

        /// <summary>
        /// This can run again on the same instance: the existing dictionary is cleared and
        /// refilled. When there is no document, nothing changes.
        /// </summary>
        private void EnsureDisplayValues() {
            if(this.SPRecentDocument != null) {
                if (this.displayValues != null) {
                    displayValues.Clear();
                }
                else {
                    this.displayValues = new Dictionary<String, Object>();
                }

                // add all properties
                Object v;
                foreach (var propertyName in this.SPRecentDocument.PropertyNames) {
                    // A property that throws when read is skipped, so the row simply lacks that
                    // value. A name seen twice keeps its last value.
                    try {
                        v = this.SPRecentDocument[propertyName];
                        if (this.displayValues.ContainsKey(propertyName)) {
                            this.displayValues[propertyName] = v;
                            continue;
                        }
                        this.displayValues.Add(propertyName, v);
                    }
                    catch { }
                }

                DocIconResource = this.SPRecentDocument.DocIconResource;
                this.Title = this["Filename"] as String;

                var lastModified = this["LastModifiedTime"];
                var key = "Modified";

                String v2;
                // Only a DateTime is formatted, using the "d" pattern of the current UI culture.
                // Any other value, including null, leaves whatever the property copy put under
                // "Modified".
                if (lastModified is DateTime) {
                    v2 = String.Format(System.Threading.Thread.CurrentThread.CurrentUICulture, "{0:d}", (DateTime)lastModified);
                    if (this.displayValues.ContainsKey(key)) {
                        this.displayValues[key] = v2;
                    }
                    else {
                        this.displayValues.Add(key, v2);
                    }
                }
            }
        }
    }
}
