using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core {
    public class FileManagerStatusFieldValue {

        public FileManagerItemStatus Status { get; set; }

        /// <summary>
        /// Crerate a new object of type FileManagerStatusFieldValue
        /// </summary>
        public FileManagerStatusFieldValue() {
            this.Status = new FileManagerItemStatus();
        }

        /// <summary>
        /// Create a new object of type FileManagerStatusFieldValue
        /// </summary>
        /// <param name="fieldValue">the field value, containing a serialized string and a prefix</param>
        public FileManagerStatusFieldValue(string fieldValue) {

            this.Status = new FileManagerItemStatus();

            // Only text starting with ";#" followed by URL-encoded '{"RowStatusPlugins' is parsed.
            // Anything else, including null or empty, leaves a fresh empty Status.
            if (string.IsNullOrEmpty(fieldValue) || !fieldValue.StartsWith(";#%7b%22RowStatusPlugins"))
                return;

            // remove prefix
            fieldValue = fieldValue.Remove(0, 2);
            // remove last mark ;#
            fieldValue = fieldValue.Remove(fieldValue.Length - 2, 2);

            this.jsDeserializeFromString(fieldValue);

        }


        /// <summary>
        /// Serialize the field object to a string (JSON)
        /// This method is used to serialize the whole field value including all plugin status information.
        /// This object is stored as a list field value and will be deserialized once a plugin tries to get the 
        /// value.
        /// </summary>
        /// <returns></returns>
        private string jsSerializeToString() {

            var js = new JavaScriptSerializer();
            return HttpUtility.UrlEncode(js.Serialize(this.Status));
        }

        private void jsDeserializeFromString(string jsString) {

            string urlDecodedString = HttpUtility.UrlDecode(jsString);


            var js = new JavaScriptSerializer();

            // Two decoded shapes are accepted. A bare plugin array fills only RowStatusPlugins; a
            // whole FileManagerItemStatus object replaces Status.
            if (urlDecodedString.StartsWith("[{\"IdPlugin\"")) {

                this.Status.RowStatusPlugins = js.Deserialize<List<PluginRowStatus>>(urlDecodedString);
                return;
            }

            this.Status = js.Deserialize<FileManagerItemStatus>(urlDecodedString);



        }
    }
}
