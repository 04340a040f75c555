using System;
using System.Linq;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.SharePoint.Client.Models;
    using DALTETEC.GARSALIX.SharePoint.WebServices;
    using System.Xml.Serialization;

    /// <summary>
    /// Provides SkyDrive(Pro), People & SharePoint/Project Sites searching, parsing, sorting, querying & rendering capabilities.
    /// </summary>
    public partial class SxWeb : IEquatable<SxWeb>
    {
        /// <summary>
        /// Initializes a new SxWeb instance.
        /// </summary>
        public SxWeb() { }

        /// <summary>
        /// Gets or sets Info, a variable which contains SxWebInfo object.
        /// </summary>
        public SxWebInfo Info { get; set; }

        /// <summary>
        /// Gets or sets UserInfo, a variable which contains SxUserInfo object.
        /// </summary>
        public SxUserInfo UserInfo { get; set; }

        /// <summary>
        /// Gets or sets LanguageInfo, a variable which contains SxLanguageInfo object.
        /// </summary>
        public SxLanguageInfo LanguageInfo { get; set; }

        /// <summary>
        /// Gets or sets ListInfos, a variable which contains ...
        /// </summary>
        public SxListInfoCollection ListInfos { get; set; }

        /// <summary>
        /// Gets or sets LinkedListInfos, a variable which contains ...
        /// </summary>
        public SxListInfoCollection LinkedListInfos { get; set; }

        /// <summary>
        /// Gets or sets WebInfos, a variable which contains ...
        /// </summary>
        public SxWebInfoCollection WebInfos { get; set; }

        /// <summary>
        /// Gets or sets LinkedWebInfos, a variable which contains ...
        /// </summary>
        public SxWebInfoCollection LinkedWebInfos { get; set; }

        /// <summary>
        /// Gets or sets NavigationNodes, a variable which contains ...
        /// </summary>
        public SxNavigationNodeCollection Navigation { get; set; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns><c>true</c> if the specified System.Object is equal to the current System.Object; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not an SxWeb, and null itself, reaches the typed Equals overload
            // as null.
            return this.Equals(obj as SxWeb);
        }

        /// <summary>
        /// Ensures the default properties of current SxWeb instance and assign the instances of their object if it is null.
        /// </summary>
        public void EnsureDefaultProperties()
        {
            // Only the four info collections are created here. Navigation, Info, UserInfo and
            // LanguageInfo stay null if they were never set. The lookup methods below read these
            // collections, so calling this first keeps them from hitting a null collection.
            if (ListInfos == null)
                ListInfos = new SxListInfoCollection();

            if (LinkedListInfos == null)
                LinkedListInfos = new SxListInfoCollection();

            if (WebInfos == null)
                WebInfos = new SxWebInfoCollection();

            if (LinkedWebInfos == null)
                LinkedWebInfos = new SxWebInfoCollection();
        }

        /// <summary>
        /// Searchs and returns SxWebInfo object with the specified url.
        /// </summary>
        /// <param name="url">An URL that SxWebInfo object contained.</param>
        /// <returns>An object of SxWebInfo instance.</returns>
        public SxWebInfo GetSubWebOrLinkedWebInfo(string url)
        {
            //Returns null if empty.
            SxWebInfo result = null;

            //Searchs SxWebInfo from collection & returns a result.
            try
            {
                // Own subwebs are searched before linked webs, so when both hold the same url the
                // subweb entry is returned.
                SxWebInfo webInfo = this.WebInfos[url];
                // The linked collection is consulted only when the subweb lookup gives null. If
                // the indexer throws instead, control goes straight to the catch.
                if (webInfo == null)
                    webInfo = this.LinkedWebInfos[url];
                // Any exception, including one from a null collection, is logged at high priority
                // and null is returned. Callers cannot tell a failure apart from a url that was
                // not found.
                result = webInfo;
            }
            #region Exceptions
            catch (Exception ex) { Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High); }
            #endregion

            //Returns the result.
            return result;
        }

        /// <summary>
        /// Searchs and returns SxListInfo object with the specified url.
        /// </summary>
        /// <param name="url">An URL that SxListInfo object contained.</param>
        /// <returns>An object of SxListInfo instance.</returns>
        public SxListInfo GetListOrLinkedListInfo(string url)
        {
            //Returns null if empty.
            SxListInfo result = null;

            //Searchs SxListInfo from collection & returns a result.
            try
            {
                // Own lists are searched before linked lists, so when both hold the same url the
                // list entry wins. The linked collection is used only when this lookup gives null.
                SxListInfo listInfo = this.ListInfos[url];
                if (listInfo == null)
                    listInfo = this.LinkedListInfos[url];
                // Errors here are logged and null is returned, the same as a missing url.
                result = listInfo;
            }
            #region Exceptions
            catch (Exception ex) { Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High); }
            #endregion

            //Returns the result.
            return result;
        }
    }
}
