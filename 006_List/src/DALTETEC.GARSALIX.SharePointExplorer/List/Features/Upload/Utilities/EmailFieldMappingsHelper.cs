using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Utilities
{
    /// <summary>
    /// Reads the e-mail field mappings (Assets\Configuration\DALTETEC.GARSALIX.SharePointExplorer.EmailFieldMappings.xml):
    /// the SharePoint fields (Field elements, by Name) that hold the properties of an uploaded mail.
    /// </summary>
    public static class EmailFieldMappingsHelper
    {
        private static readonly object syncLock = new object();
        private static XmlDocument fieldMappings;

        /// <summary>
        /// Gets the full path of the field mappings file, next to this assembly.
        /// </summary>
        public static string FieldMappingsFilePath
        {
            get
            {
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(appPath, @"Assets\Configuration", @"DALTETEC.GARSALIX.SharePointExplorer.EmailFieldMappings.xml");
            }
        }

        /// <summary>
        /// Checks whether a mail property is mapped to the field with the given internal name.
        /// </summary>
        /// <param name="internalName">The internal name of the SharePoint field.</param>
        /// <returns>True if the mappings hold a Field element of that name.</returns>
        public static bool HasMappedField(string internalName)
        {
            if (string.IsNullOrEmpty(internalName))
            {
                return false;
            }

            XmlDocument mappings = GetFieldMappings();
            if (mappings == null || mappings.DocumentElement == null)
            {
                return false;
            }

            // "//Field" matches Field elements at any depth, not only children of the root.
            foreach (XmlNode fieldXml in mappings.DocumentElement.SelectNodes("//Field"))
            {
                XmlAttribute nameAttribute = fieldXml.Attributes != null ? fieldXml.Attributes["Name"] : null;
                // Names match regardless of case.
                if (nameAttribute != null && string.Equals(nameAttribute.Value, internalName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the UpdateListItems batch (Method elements, without the Batch element) that writes the mapped
        /// properties of an uploaded mail into its SharePoint item.
        /// </summary>
        /// <returns>The batch content, or null when no mapped field of the list has a value.</returns>
        public static string BuildXmlBatch(IUploadContext uploadContext, UploadMailItem uploadMailItem, CancellationToken cancellationToken)
        {
            return BuildXmlBatch(uploadContext, uploadMailItem, uploadMailItem.OutlookItemInfo, cancellationToken);
        }

        /// <summary>
        /// Builds the UpdateListItems batch (Method elements, without the Batch element) that writes the mapped
        /// properties of an Outlook item into the SharePoint item of an upload item. A mapping (Field element) names
        /// the Outlook item property it takes in its Property attribute ("Subject", "FromName", "ToAddresses",
        /// "ReceivedTime", ...: the OutlookItem getter without "Get"); fields the list lacks are skipped.
        /// </summary>
        /// <returns>The batch content, or null when no mapped field of the list has a value.</returns>
        public static string BuildXmlBatch(IUploadContext uploadContext, UploadItemBase uploadItem, OutlookItemInfo outlookItemInfo, CancellationToken cancellationToken)
        {
            if (uploadContext == null || uploadContext.SPList == null || uploadItem == null || uploadItem.ListItem == null || outlookItemInfo == null)
            {
                return null;
            }

            XmlDocument mappings = GetFieldMappings();
            if (mappings == null || mappings.DocumentElement == null)
            {
                return null;
            }

            const string fieldXmlFormat = "<Field Name='{0}'>{1}</Field>";
            var fieldsXml = new StringBuilder();

            using (OutlookItem outlookItem = OutlookItem.FromEntryId(outlookItemInfo.EntryId))
            {
                foreach (XmlNode fieldXml in mappings.DocumentElement.SelectNodes("//Field"))
                {
                    // Cancellation is checked before each Outlook read, so it may stop the batch
                    // partway through.
                    cancellationToken.ThrowIfCancellationRequested();

                    XmlAttribute nameAttribute = fieldXml.Attributes != null ? fieldXml.Attributes["Name"] : null;
                    XmlAttribute propertyAttribute = fieldXml.Attributes != null ? fieldXml.Attributes["Property"] : null;
                    if (nameAttribute == null || propertyAttribute == null || uploadContext.SPList.Fields[nameAttribute.Value] == null)
                    {
                        continue;
                    }

                    string value = GetPropertyValue(outlookItem, propertyAttribute.Value);
                    // A null value leaves the SharePoint field out of the batch, so its current
                    // content is kept rather than cleared.
                    if (value != null)
                    {
                        // Escape covers &, <, >, " and ', so a subject like "A & B" becomes "A
                        // &amp; B" and cannot break the Field element.
                        fieldsXml.Append(string.Format(fieldXmlFormat, nameAttribute.Value, SecurityElement.Escape(value)));
                    }
                }
            }

            // With no mapped value, the batch would hold only the ID, so none is returned.
            if (fieldsXml.Length == 0)
            {
                return null;
            }

            // The ID field makes Update target the existing item; for item 42 the result starts
            // "<Method ID='1' Cmd='Update'><Field Name='ID'>42</Field>".
            return "<Method ID='1' Cmd='Update'>" + string.Format(fieldXmlFormat, "ID", uploadItem.ListItem.Id) + fieldsXml + "</Method>";
        }

        /// <summary>
        /// Reads one property of an Outlook item through its Get... method, formatted as SharePoint takes it.
        /// </summary>
        private static string GetPropertyValue(OutlookItem outlookItem, string propertyName)
        {
            // Property "Subject" resolves to a public parameterless GetSubject; an unknown name
            // yields no value.
            MethodInfo getter = typeof(OutlookItem).GetMethod("Get" + propertyName, Type.EmptyTypes);
            if (getter == null)
            {
                return null;
            }

            object value;
            try
            {
                // A getter that throws only drops its own field; the rest of the batch is still
                // built.
                value = getter.Invoke(outlookItem, null);
            }
            catch (Exception)
            {
                return null;
            }

            if (value == null)
            {
                return null;
            }

            if (value is DateTime)
            {
                // Times go out as UTC with a trailing Z; 14:30 local at UTC+2 is written as
                // 12:30Z. A DateTime of unspecified kind is taken as local.
                return ((DateTime)value).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }

            if (value is bool)
            {
                // Booleans are written as 1 or 0.
                return (bool)value ? "1" : "0";
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Loads the field mappings once; null when the file is missing or cannot be read.
        /// </summary>
        private static XmlDocument GetFieldMappings()
        {
            // Concurrent uploads share one load of the file.
            lock (syncLock)
            {
                if (fieldMappings == null)
                {
                    try
                    {
                        var document = new XmlDocument();
                        // External resources such as DTDs referenced by the mappings file are not
                        // fetched.
                        document.XmlResolver = null;
                        document.Load(FieldMappingsFilePath);
                        fieldMappings = document;
                    }
                    catch (Exception)
                    {
                        // A failed load caches an empty document whose DocumentElement is null, so
                        // callers see no mappings and the file is not read again for the life of
                        // the process.
                        fieldMappings = new XmlDocument();
                    }
                }

                return fieldMappings;
            }
        }
    }
}
