/*
 * Holds a named resource whose bytes come from an in-memory array. When no array is set, Data
 * reads them from a temporary file instead, and it reads that file again on each access.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System.IO;

    public class SPResource : ISPResource
    {
        private string name;
        private string url;
        private string tempFilePath;
        private byte[] data;

        public SPResource()
        {
        }

        /// <summary>
        /// In-memory data takes precedence over the file. A blank path, or a path to a file that
        /// does not exist, yields null. Nothing read from the file is cached.
        /// </summary>
        private byte[] GetData()
        {
            byte[] rawData = null;
            if (data != null)
            {
                rawData = data;
            }
            else if (!string.IsNullOrWhiteSpace(tempFilePath) && File.Exists(tempFilePath))
            {
                rawData = File.ReadAllBytes(tempFilePath);
            }
            return rawData;
        }

        #region properties

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public string TempFilePath
        {
            get
            {
                return tempFilePath;
            }
            set
            {
                tempFilePath = value;
            }
        }

        public byte[] Data
        {
            get
            {
                return GetData();
            }
            set
            {
                // Setting null makes the next read fall back to TempFilePath.
                data = value;
            }
        }
        #endregion properties
    }
}
