namespace DALTETEC.GARSALIX.SharePoint.Net
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.SharePoint.Client;

    public class SpClientContext : ClientContext
    {
        public SpClientContext(string webFullUrl, SpWebRequestProperties webRequestProperties)
            : base(webFullUrl)
        {
            WebRequestProperties = webRequestProperties;
            FormDigestHandlingEnabled = true;
        }

        public SpClientContext(Uri webFullUrl, SpWebRequestProperties webRequestProperites)
            : base(webFullUrl)
        {
            WebRequestProperties = webRequestProperites;
            FormDigestHandlingEnabled = true;
        }

        public SpWebRequestProperties WebRequestProperties { get; set; }

        public FormDigestInfo GetFormDigestDirect()
        {
            return null;
        }

        static List<SPClientContextFormDigest> formDigestCache = new List<SPClientContextFormDigest>();

        private static readonly object syncLock = new object();

        /// <summary>
        /// <para class="ko">Raises the ExecutingWebRequest event.</para>
        /// <para class="en">Raises the ExecutingWebRequest event.</para>
        /// </summary>
        /// <param name="args">
        /// <para class="ko">The WebRequestEventArgs that has the event data.</para>
        /// <para class="en">The WebRequestEventArgs that has the event data.</para>
        /// </param>
        protected override void OnExecutingWebRequest(Microsoft.SharePoint.Client.WebRequestEventArgs args)
        {
            if (WebRequestProperties != null)
            {
                WebRequestProperties.ApplyTo(args.WebRequestExecutor.WebRequest);
            }

            base.OnExecutingWebRequest(args);
        }

        /// <summary>
        /// Overrides ExecutQuery and attempts to cache the FormDigest to prevent expensive update calls.
        /// </summary>
        public override void ExecuteQuery()
        {
            var formDigest = GetFormDigestFromCache();
            if (formDigest != null)
            {
                SetPrivateFieldValue(this, "m_formDigestInfo", formDigest.Info);
            }

            base.ExecuteQuery();
            formDigest = GetFormDigestFromCache();
            if (formDigest == null)
            {
                // if not there then get it out of the current context and add it
                // if it is there do nothing because we don't want to cache the FormDigest per request
                var digestInfo = GetPrivateFieldValue<FormDigestInfo>(this, "m_formDigestInfo");
                if (digestInfo != null)
                {
                    AddFormDigestInfoToCache(new SPClientContextFormDigest() { Url = this.Url, Info = digestInfo, Credentials = this.Credentials });
                }
            }
        }

        /// <summary>
        /// searches the static formDigestCache for an existing entry of this url and credentials that haven't expired then returns it to the caller 
        /// (only one entry is returned).
        /// </summary>
        private SPClientContextFormDigest GetFormDigestFromCache()
        {
            SPClientContextFormDigest formDigest = null;
            lock (syncLock)
            {
                RemoveExpiredFormDigestsFromCache();

                foreach (var formDigestCacheEntry in formDigestCache)
                {
                    if (formDigestCacheEntry.Url.Equals(Url, StringComparison.OrdinalIgnoreCase) && Equals(formDigestCacheEntry.Credentials, Credentials))
                    {
                        formDigest = formDigestCacheEntry;
                        break;
                    }
                }
            }
            return formDigest;
        }

        private void AddFormDigestInfoToCache(SPClientContextFormDigest formDigest)
        {
            lock (syncLock)
            {
                formDigestCache.Add(formDigest);
            }
        }

        private void RemoveExpiredFormDigestsFromCache()
        {
            DateTime expireDate = DateTime.UtcNow.AddSeconds(180);
            //refactored to use RemoveAt instead of Remove which is hideously slow
            //Going backwards is also faster as it means fewer entries in the list need to be moved up.
            for (int i = formDigestCache.Count - 1; i > -1; i--)
            {
                DateTime expires = formDigestCache[i].Info.Expiration;
                if (expires < expireDate)
                {

                    formDigestCache.RemoveAt(i);
                }
            }
        }

        internal static void InvalidateFormDigest(string url)
        {
            lock (syncLock)
            {
                //removes the first entry for the url; there is one per url and credentials
                SPClientContextFormDigest formDigestToRemove = null;
                foreach (var formDigestCacheEntry in formDigestCache)
                {
                    if (formDigestCacheEntry.Url.Equals(url, StringComparison.OrdinalIgnoreCase))
                    {
                        formDigestToRemove = formDigestCacheEntry;
                        break;
                    }
                }

                if (formDigestToRemove != null)
                {
                    formDigestCache.Remove(formDigestToRemove);
                }
            }
        }

        public static T GetPrivatePropertyValue<T>(object obj, string propName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            PropertyInfo pi = obj.GetType().GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pi == null)
            {
                throw new ArgumentOutOfRangeException("propName", string.Format("Property {0} was not found in Type {1}", propName, obj.GetType().FullName));
            }
            return (T)pi.GetValue(obj, null);
        }

        public static T GetPrivateFieldValue<T>(object obj, string propName)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            Type objectType = obj.GetType();

            FieldInfo fi = null;
            // this recursively asks for the base class or trys to find the built in field
            while (fi == null && objectType != null)
            {
                fi = objectType.GetField(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                objectType = objectType.BaseType;
            }

            if (fi == null) throw new ArgumentOutOfRangeException("propName", string.Format("Field {0} was not found in Type {1}", propName, obj.GetType().FullName));

            return (T)fi.GetValue(obj);
        }

        public static void SetPrivatePropertyValue<T>(object obj, string propName, T val)
        {
            Type t = obj.GetType();
            if (t.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null)
            {
                throw new ArgumentOutOfRangeException("propName", string.Format("Property {0} was not found in Type {1}", propName, obj.GetType().FullName));
            }
            t.InvokeMember(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty, null, obj, new object[] { val });
        }

        public static void SetPrivateFieldValue<T>(object obj, string propName, T val)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            Type objectType = obj.GetType();

            FieldInfo fi = null;
            // this recursively asks for the base class or trys to find the built in field
            while (fi == null && objectType != null)
            {
                fi = objectType.GetField(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                objectType = objectType.BaseType;
            }

            if (fi == null) throw new ArgumentOutOfRangeException("propName", string.Format("Field {0} was not found in Type {1}", propName, obj.GetType().FullName));

            fi.SetValue(obj, val);
        }
    }
}
