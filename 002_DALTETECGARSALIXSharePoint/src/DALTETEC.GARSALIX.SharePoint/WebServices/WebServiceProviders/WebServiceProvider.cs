/*
 * Carries out a licensing registration over native interop and the remote Lists web service.
 * RegisterServiceProvider is the entry point. It asks native code for a provider and addresses,
 * then downloads a service token. From that token it gets service credentials and opens the Lists
 * service. It then finds the caller's activation key in the "Licensing" list, asks native code for
 * a user name, and makes sure that user has an entry in the key's folder, creating one if needed.
 * Strings cross the boundary as BSTR pointers. Every pointer allocated on the way is freed in one
 * finally block. Failures are reported to native ReleaseService as a return code before any
 * exception leaves the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using System.Xml;
using DALTETEC.GARSALIX.SharePoint.WebServices.WebServiceProviders.Native;
using DALTETEC.GARSALIX.SharePoint.WebServices.Lists;
using System.Threading;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.WebServiceProviders {
    public class WebServiceProvider : IWebServiceProvider {
        public WebServiceProvider(IWebServiceLocator webServiceLocator) {
            this.WebServiceLocator = webServiceLocator;
        }

        /// <summary>
        /// Set only by the constructor; it is used to obtain both the Lists service and the plain
        /// download client.
        /// </summary>
        public IWebServiceLocator WebServiceLocator { get; private set; }

        /// <summary>
        /// Wraps any failure, including one from building the contract, as a WebException whose
        /// message carries the original exception text. The caller uses this type to choose the
        /// NotValid return code.
        /// </summary>
        internal Lists.Lists GetService(IntPtr ptrServiceUrl, IntPtr ptrUsr, IntPtr ptrPwd) {
            try {
                IWebServiceContract sC = this.GetServiceContract(ptrServiceUrl, ptrUsr, ptrPwd);
                // The CancellationTokenSource is not kept, so the token passed here is never
                // cancelled.
                return this.WebServiceLocator.GetService<DALTETEC.GARSALIX.SharePoint.WebServices.Lists.Lists>(sC, new CancellationTokenSource().Token, true, false);
            }
            catch (Exception ex) {
                this.LogException(ex, "GetService");
                throw new System.Net.WebException("Cannot connect to service \r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Credentials are attached only when both pointers are non-zero. They hold the raw
        /// pointers rather than copied strings, so those BSTRs must stay allocated while the
        /// service is in use. RegisterServiceProvider frees them only after disposing the service.
        /// </summary>
        internal IWebServiceContract GetServiceContract(IntPtr ptrServiceUrl, IntPtr ptrUsr, IntPtr ptrPwd) {
            WebServiceContract objWSContract =
                new WebServiceContract(
                    Marshal.PtrToStringBSTR(ptrServiceUrl));

            if (ptrUsr != IntPtr.Zero && ptrPwd != IntPtr.Zero) {
                objWSContract.Credentials =
                    new WebServiceCredential()
                    {
                        Username = ptrUsr,
                        Password = ptrPwd
                    };
            }

            return objWSContract;
        }

        /// <summary>
        /// Downloads the content at the token URL through a client built for the service URL and
        /// returns it as a new BSTR decoded as UTF-8. The caller owns that BSTR and must free it.
        /// On any failure the out pointer is zero and a WebException is thrown.
        /// </summary>
        internal void GetServiceToken(IntPtr ptrServiceUrl, IntPtr ptrServiceTokenUrl, out IntPtr ptrServiceToken) {
            ptrServiceToken = IntPtr.Zero;
            try {
                WebServiceContract objWSContract =
                    new WebServiceContract(
                        Marshal.PtrToStringBSTR(ptrServiceUrl).Trim());

                using (WebServiceClient objWSClient = this.WebServiceLocator.GetServiceClient(objWSContract, new CancellationTokenSource().Token, false, false)) {
                    byte[] tokenBytes = objWSClient.DownloadData(
                        Marshal.PtrToStringBSTR(ptrServiceTokenUrl).Trim());

                    ptrServiceToken =
                        Marshal.StringToBSTR(
                            Encoding.UTF8.GetString(tokenBytes));
                }
            }
            catch (Exception ex) {
                ptrServiceToken = IntPtr.Zero;
                this.LogException(ex, "GetServiceToken");
                throw new System.Net.WebException("Cannot connect to service \r\n" + ex.ToString());
            }
        }

        internal void GetKeyToken(
            object svc,
            IntPtr ptrKey,
            out IntPtr ptrKeyToken,
            out IntPtr ptrKeyId,
            out IntPtr ptrKeyRef) {
            ptrKeyToken = IntPtr.Zero;
            ptrKeyId = IntPtr.Zero;
            ptrKeyRef = IntPtr.Zero;

            try {
                // Escaped before it goes into the CAML text, so characters such as '<' or '&' in
                // the key cannot break the query XML.
                string daltetecKey = Marshal.PtrToStringBSTR(ptrKey);
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode xmlQuery = xmlDoc.CreateNode(XmlNodeType.Element, "Query", "");
                // Contains matches substrings as well, so the loop below compares each row's
                // ActivationKey exactly with the key.
                xmlQuery.InnerXml =
                    string.Format(
                        "<Where><Contains><FieldRef Name='ActivationKey'/><Value Type='Text'>{0}</Value></Contains></Where>",
                        EnsureXmlString(daltetecKey));
                XmlNode xmlViewFields = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                xmlViewFields.InnerXml = "<FieldRef Name='ID'/><FieldRef Name='ActivationKey'/><FieldRef Name='ActivationKeyToken'/><FieldRef Name='ItemChildCount'/><FieldRef Name='FileRef'/>";

                // Passing int.MaxValue as the row limit asks for every matching row in one call.
                XmlNode xmlNode = ((Lists.Lists)svc).GetListItems(
                        "Licensing",
                        null,
                        xmlQuery,
                        xmlViewFields,
                        int.MaxValue.ToString(),
                        null,
                        null);

                // Reloads the response into the same document so that the namespace manager built
                // from its NameTable can resolve the z: prefix in the row query.
                xmlDoc.LoadXml(xmlNode.OuterXml);

                XmlNamespaceManager xmlNamespaceManager =
                    this.CreateNameSpaceManager(xmlDoc.NameTable);

                XmlNodeList xmlRowNodeList =
                    xmlDoc.SelectNodes(
                        "//z:row",
                        xmlNamespaceManager);

                XmlAttributeCollection xmlRowAttributes;

                foreach (XmlNode xmlRowNode in xmlRowNodeList) {
                    xmlRowAttributes = xmlRowNode.Attributes;
                    if (xmlRowAttributes["ows_ActivationKey"] != null && xmlRowAttributes["ows_ActivationKey"].Value == daltetecKey) {
                        // A second exact match throws "ambiguous key" only if an earlier match
                        // already set ptrKeyToken, meaning that earlier row carried an
                        // ActivationKeyToken attribute.
                        if (ptrKeyToken != IntPtr.Zero) {
                            throw new NotSupportedException("ambiguous key");
                        }
                        if (xmlRowAttributes["ows_ActivationKeyToken"] != null) {
                            ptrKeyToken =
                                Marshal.StringToBSTR(
                                    xmlRowAttributes["ows_ActivationKeyToken"].Value);
                        }

                        string sId =
                            string.Empty;
                        if (xmlRowAttributes["ows_ID"] != null) {
                            sId = xmlRowAttributes["ows_ID"].Value;
                        }
                        // Cuts off the first sId.Length + 2 characters, which removes the item's
                        // ID and the two separator characters. For an ID of 12 and a value 12;#x,
                        // 4 characters go and x is left. A value shorter than that makes Remove
                        // throw, and the catch turns the error into a WebException.
                        if (xmlRowAttributes["ows_ItemChildCount"] != null) {
                            ptrKeyId =
                                Marshal.StringToBSTR(
                                    xmlRowAttributes["ows_ItemChildCount"].Value.Remove(0, sId.Length + 2));
                        }
                        if (xmlRowAttributes["ows_FileRef"] != null) {
                            ptrKeyRef =
                                Marshal.StringToBSTR(
                                    xmlRowAttributes["ows_FileRef"].Value.Remove(0, sId.Length + 2));
                        }
                    }
                }
            }
            catch (NotSupportedException) {
                // Lets the ambiguity error leave unchanged instead of being wrapped as a
                // connection failure, so the caller maps it to Error, not NotValid.
                throw;
            }
            catch (Exception ex) {
                this.LogException(ex, "GetKeyToken");
                throw new System.Net.WebException("Cannot connect to service \r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Looks for an entry whose Title equals the user name inside the folder named by
        /// ptrKeyRef. When found, it returns the title as a new BSTR. If no row matches, ptrCal
        /// stays zero, which tells the caller to create the entry.
        /// </summary>
        internal void GetCalToken(
            object svc,
            IntPtr ptrKeyRef,
            IntPtr ptrCalUsr,
            out IntPtr ptrCal) {
            ptrCal = IntPtr.Zero;
            try {
                XmlDocument xmlDoc = new XmlDocument();

                XmlNode xmlQuery = xmlDoc.CreateNode(XmlNodeType.Element, "Query", "");
                xmlQuery.InnerXml =
                    string.Format("<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>{0}</Value></Eq></Where>",
                        EnsureXmlString(Marshal.PtrToStringBSTR(ptrCalUsr)));
                XmlNode xmlViewFields = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                xmlViewFields.InnerXml = "<FieldRef Name='ID'/><FieldRef Name='Title'/><FieldRef Name='FileRef'/>";
                XmlNode xmlQueryOptions = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
                XmlNode xmlFolder = xmlDoc.CreateElement("Folder");
                // The Folder query option limits the search to the key's own folder; the leading
                // '/' makes the path server-relative.
                xmlFolder.InnerText = "/" + Marshal.PtrToStringBSTR(ptrKeyRef);
                xmlQueryOptions.AppendChild(xmlFolder);

                XmlNode xmlResult = ((Lists.Lists)svc).GetListItems(
                    "Licensing",
                    null,
                    xmlQuery,
                    xmlViewFields,
                    int.MaxValue.ToString(),
                    xmlQueryOptions,
                    null);

                xmlDoc.LoadXml(xmlResult.OuterXml);

                XmlNamespaceManager nsmgr =
                    this.CreateNameSpaceManager(xmlDoc.NameTable);

                XmlNodeList rows =
                    xmlDoc.SelectNodes("//z:row", nsmgr);
                XmlAttributeCollection xmlAttibutes;
                foreach (XmlNode xmlItem in rows) {
                    xmlAttibutes = xmlItem.Attributes;

                    string sID =
                        string.Empty;
                    if (xmlAttibutes["ows_ID"] != null) {
                        sID = xmlAttibutes["ows_ID"].Value;
                    }
                    if (xmlAttibutes["ows_FileRef"] != null) {
                        // The same ID-and-separator prefix is removed as in GetKeyToken.
                        // Everything from the last '/' onward is then dropped to get the
                        // containing folder, so a/b/c becomes a/b. A path with no '/' gives
                        // LastIndexOf -1, and Remove throws.
                        string sFileRef =
                            xmlAttibutes["ows_FileRef"].Value.Remove(0, sID.Length + 2);
                        string sFolder =
                            sFileRef.Remove(
                                sFileRef.LastIndexOf("/"),
                                sFileRef.Length - sFileRef.LastIndexOf("/")
                        );
                        // Compared without regard to case. A row from any other folder is treated
                        // as an integrity error, not as a miss.
                        if (!sFolder.Equals(Marshal.PtrToStringBSTR(ptrKeyRef), StringComparison.InvariantCultureIgnoreCase)) {
                            throw new NotSupportedException("ptrKeyRef");
                        }
                    }

                    if (xmlAttibutes["ows_Title"] != null) {
                        string sTitle = xmlAttibutes["ows_Title"].Value;
                        if (!sTitle.Equals(Marshal.PtrToStringBSTR(ptrCalUsr), StringComparison.InvariantCultureIgnoreCase)) {
                            throw new NotSupportedException("ptrCal");
                        }
                        // If several rows pass the checks, the last one's title is returned. Each
                        // earlier assignment allocates a BSTR that is then replaced.
                        ptrCal =
                            Marshal.StringToBSTR(sTitle);
                    }
                }
            }
            catch (NotSupportedException) {
                throw;
            }
            catch (Exception ex) {
                this.LogException(ex, "GetCalToken");
                // Unlike its siblings, this method wraps other failures in a plain Exception, so
                // the caller reports them with the Error code, not NotValid.
                throw new System.Exception("Cannot connect to service \r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Adds one new item titled with the user name to the "Licensing" list inside the key's
        /// folder, using a single-command UpdateListItems batch.
        /// </summary>
        internal void CreateCAL(
            object svc,
            IntPtr ptrUrl,
            IntPtr ptrKeyRef,
            IntPtr ptrCalUsr) {
            string sxmlBatch = string.Empty;
            try {
                XmlDocument xmlDoc = new XmlDocument();

                XmlNode xmlBatch = xmlDoc.CreateElement("Batch");
                xmlBatch.InnerXml =
                    string.Format("<Method ID='0' Cmd='New'><Field Name='ID'>New</Field><Field Name='Title'>{0}</Field></Method>",
                        EnsureXmlString(Marshal.PtrToStringBSTR(ptrCalUsr)));
                XmlAttribute xmlOnError = xmlDoc.CreateAttribute("OnError");
                xmlOnError.Value = "Continue";
                xmlBatch.Attributes.Append(xmlOnError);
                // The key folder is resolved against the service URL as a root-relative path, so
                // the batch's RootFolder is the absolute address of that folder and the new item
                // is created inside it.
                XmlAttribute xmlRootFolder = xmlDoc.CreateAttribute("RootFolder");
                xmlRootFolder.Value =
                    new Uri(
                        new Uri(
                            Marshal.PtrToStringBSTR(ptrUrl)
                            ),
                        "/" + Marshal.PtrToStringBSTR(ptrKeyRef)
                    ).OriginalString;
                xmlBatch.Attributes.Append(xmlRootFolder);

                xmlBatch = ((Lists.Lists)svc).UpdateListItems(
                        "Licensing",
                        xmlBatch);

                // Success requires the response's inner text to be exactly this string. Anything
                // else keeps the response XML and is treated as a failure.
                if (xmlBatch.InnerText != "0x00000000") {
                    sxmlBatch = xmlBatch.OuterXml;
                    throw new Exception("xmlBatch");
                }
            }
            catch (Exception ex) {
                this.LogException(ex, "CreateCal");
                // The message carries the captured batch response, not the exception text. It is
                // empty when the failure happened before the response was checked.
                throw new System.Net.WebException("Cannot connect to service\r\n" + sxmlBatch);
            }
        }

        /// <summary>
        /// Null becomes an empty string, so a missing value produces an empty CAML value instead of
        /// an exception.
        /// </summary>
        internal string EnsureXmlString(string value) {
            if (value == null) {
                return string.Empty;
            }
            return this.CreateValidXML(value);
        }

        internal string CreateValidXML(string strXML) {
            // '&' must be replaced first. Otherwise the '&' in entities produced by the later
            // steps would be escaped again; '<' would become &amp;lt; instead of &lt;.
            strXML = System.Text.RegularExpressions.Regex.Replace(strXML, "&", "&amp;");
            strXML = System.Text.RegularExpressions.Regex.Replace(strXML, "'", "&apos;");
            strXML = System.Text.RegularExpressions.Regex.Replace(strXML, "<", "&lt;");
            strXML = System.Text.RegularExpressions.Regex.Replace(strXML, ">", "&gt;");
            strXML = System.Text.RegularExpressions.Regex.Replace(strXML, @"""", "&quot;");
            return strXML;
        }

        /// <summary>
        /// Binds the rs, z and rootNS prefixes to the rowset and SOAP namespaces. The row lookups
        /// here use z: to find the row elements in a GetListItems response.
        /// </summary>
        internal XmlNamespaceManager CreateNameSpaceManager(XmlNameTable xmlNameTable) {
            XmlNamespaceManager xmlNamespaceManager =
                new XmlNamespaceManager(xmlNameTable);

            xmlNamespaceManager.AddNamespace("rs", @"urn:schemas-microsoft-com:rowset");
            xmlNamespaceManager.AddNamespace("z", @"#RowsetSchema");
            xmlNamespaceManager.AddNamespace("rootNS", @"http://schemas.microsoft.com/sharepoint/soap");

            return xmlNamespaceManager;
        }

        /// <summary>
        /// Disposes the service only if it implements IDisposable and swallows any error, so the
        /// cleanup in RegisterServiceProvider's finally block always goes on to free the pointers.
        /// </summary>
        internal void DisposeService(object service) {
            try {
                System.IDisposable disposable =
                    service as System.IDisposable;
                if (disposable != null) {
                    disposable.Dispose();
                }
            }
            catch {
                // hide any exceptions possibly thrown at this stage
            }
        }

        /// <summary>
        /// Zero pointers are skipped, so it can be called for every local even when an out
        /// parameter was never filled.
        /// </summary>
        internal void DisposePtr(IntPtr ptr) {
            try {
                if (ptr != IntPtr.Zero) {
                    Marshal.FreeBSTR(ptr);
                }
            }
            catch {
                // hide any exceptions possibly thrown at this stage
            }
        }

        private void LogException(Exception ex, string methodName = null) {
        }

        /// <summary>
        /// Returns the code last set by native ReleaseService. On success that is whatever
        /// ReleaseService leaves in a pointer that starts as zero. On failure the code is set from
        /// ReleaseServiceCodes before the call, and an exception is rethrown only if ReleaseService
        /// leaves the code non-zero. Otherwise the failure is swallowed and the returned code is
        /// zero.
        /// </summary>
        public IntPtr RegisterServiceProvider(
            IntPtr ptrServiceName,
            IntPtr ptrServiceId,
            IntPtr ptrClientId) {

            IntPtr ptrKeyId = IntPtr.Zero;
            IntPtr ptrKeyToken = IntPtr.Zero;
            IntPtr ptrKeyRef = IntPtr.Zero;
            IntPtr ptrCal = IntPtr.Zero;
            IntPtr ptrSvcUsr = IntPtr.Zero;
            object svc = null;

            IntPtr ptrSPProvider = IntPtr.Zero;
            IntPtr ptrSPUrl = IntPtr.Zero;
            IntPtr ptrSPToken = IntPtr.Zero;
            IntPtr ptrSPId = IntPtr.Zero;
            IntPtr ptrSPSvcUrl = IntPtr.Zero;
            IntPtr ptrSPUsr = IntPtr.Zero;
            IntPtr ptrSPPwd = IntPtr.Zero;

            IntPtr ptrReturnCode = IntPtr.Zero;

            try {
                if (ptrClientId == IntPtr.Zero) {
                    throw new NotSupportedException("ptrClientId");
                }

                if (ptrServiceId == IntPtr.Zero) {
                    throw new NotSupportedException("ptrServiceId");
                }

                // Native code fills in the provider, the service URL and the token URL, each as a
                // BSTR that this method frees in the finally block.
                NativeMethods.GetService(
                    ref ptrServiceName,
                    ref ptrServiceId,
                    ref ptrSPProvider,
                    ref ptrSPUrl,
                    ref ptrSPToken);

                // A missing provider, URL or token is raised as OperationCanceledException. The
                // handler below treats this as the OK case rather than an error.
                if (ptrSPProvider == IntPtr.Zero || ptrSPUrl == IntPtr.Zero || ptrSPToken == IntPtr.Zero) {
                    throw new OperationCanceledException("ptrServiceProvider");
                }

                if (ptrSPUrl == IntPtr.Zero) {
                    throw new NotSupportedException("ptrServiceUrl");
                }

                // Downloads the service token from the token URL; the resulting BSTR serves as the
                // service identity for the native registration call.
                this.GetServiceToken(
                    ptrSPUrl,
                    ptrSPToken,
                    out ptrSPId);

                if (ptrSPId == IntPtr.Zero) {
                    throw new NotSupportedException("ptrServiceToken");
                }

                if (ptrSPProvider == IntPtr.Zero) {
                    throw new NotSupportedException("ptrServiceProvider");
                }
                // Native code turns the identity and provider into the Lists service URL and
                // credentials used from here on.
                NativeMethods.RegisterService(
                                    ref ptrSPId,
                                    ref ptrSPProvider,
                                    ref ptrSPSvcUrl,
                                    ref ptrSPUsr,
                                    ref ptrSPPwd);

                if (ptrSPSvcUrl == IntPtr.Zero || ptrSPUsr == IntPtr.Zero || ptrSPPwd == IntPtr.Zero) {
                    throw new NotSupportedException("ptrUsr");
                }

                svc =
                    this.GetService(ptrSPSvcUrl, ptrSPUsr, ptrSPPwd);

                if (svc == null) {
                    throw new NotSupportedException("svc");
                }

                // The client id is looked up as an activation key. Its token, the key id from the
                // ItemChildCount column, and the folder path from FileRef must all be present to
                // continue.
                this.GetKeyToken(svc,
                    ptrClientId,
                    out ptrKeyToken,
                    out ptrKeyId,
                    out ptrKeyRef);

                if (ptrKeyToken == IntPtr.Zero || ptrKeyId == IntPtr.Zero || ptrKeyRef == IntPtr.Zero) {
                    throw new NotSupportedException("ptrKeyToken");
                }

                // Native code works out the user name from the key id, client id, key token and
                // provider.
                NativeMethods.GetUser(
                    ref ptrKeyId,
                    ref ptrClientId,
                    ref ptrKeyToken,
                    ref ptrSPProvider,
                    ref ptrSvcUsr);

                if (ptrSvcUsr == IntPtr.Zero) {
                    throw new NotSupportedException("ptrCalUsr");
                }

                this.GetCalToken(
                    svc,
                    ptrKeyRef,
                    ptrSvcUsr,
                    out ptrCal);

                // No existing entry for this user in the key's folder, so one is created. The key
                // id was already checked as non-zero above, so the inner check only guards against
                // later changes.
                if (ptrCal == IntPtr.Zero) {
                    if (ptrKeyId == IntPtr.Zero) {
                        throw new IndexOutOfRangeException("ptrKeyId");
                    }
                    this.CreateCAL(
                        svc,
                        ptrSPSvcUrl,
                        ptrKeyRef,
                        ptrSvcUsr);
                }

                // Reached only when every step succeeded; ptrReturnCode is still zero when passed
                // to ReleaseService.
                NativeMethods.ReleaseService(ref ptrServiceName, ref ptrReturnCode);
            }
            catch (OperationCanceledException) {
                // OK is reported, but an InvalidOperationException still follows if ReleaseService
                // leaves the code non-zero.
                ptrReturnCode =
                    new IntPtr((int)ReleaseServiceCodes.OK);

                NativeMethods.ReleaseService(ref ptrServiceName, ref ptrReturnCode);

                if (ptrReturnCode != IntPtr.Zero) {
                    ptrReturnCode = new IntPtr((int)ReleaseServiceCodes.Error);
                    throw new InvalidOperationException();
                }
            }
            catch (System.Net.WebException webEx) {
                // Connection failures from GetService, GetServiceToken, GetKeyToken and CreateCAL
                // arrive here as WebException and are reported as NotValid.
                ptrReturnCode =
                    new IntPtr((int)ReleaseServiceCodes.NotValid);

                NativeMethods.ReleaseService(ref ptrServiceName, ref ptrReturnCode);

                if (ptrReturnCode != IntPtr.Zero) {
                    throw webEx;
                }
            }
            catch (Exception) {
                // Catches every other failure, including the NotSupportedException checks in this
                // method and in GetKeyToken and GetCalToken, and reports it as Error.
                ptrReturnCode =
                    new IntPtr((int)ReleaseServiceCodes.Error);

                NativeMethods.ReleaseService(ref ptrServiceName, ref ptrReturnCode);

                if (ptrReturnCode != IntPtr.Zero) {
                    throw;
                }
            }
            finally {
                // The service is disposed before the credential pointers it was given are freed.
                // Each pointer is zeroed after freeing so it cannot be freed twice.
                this.DisposeService(svc); svc = null;

                this.DisposePtr(ptrKeyToken); ptrKeyToken = IntPtr.Zero;
                this.DisposePtr(ptrKeyId); ptrKeyId = IntPtr.Zero;
                this.DisposePtr(ptrKeyRef); ptrKeyRef = IntPtr.Zero;
                this.DisposePtr(ptrCal); ptrCal = IntPtr.Zero;
                this.DisposePtr(ptrSvcUsr); ptrSvcUsr = IntPtr.Zero;

                this.DisposePtr(ptrSPProvider); ptrSPProvider = IntPtr.Zero;
                this.DisposePtr(ptrSPUrl); ptrSPUrl = IntPtr.Zero;
                this.DisposePtr(ptrSPToken); ptrSPToken = IntPtr.Zero;
                this.DisposePtr(ptrSPId); ptrSPId = IntPtr.Zero;
                this.DisposePtr(ptrSPSvcUrl); ptrSPSvcUrl = IntPtr.Zero;
                this.DisposePtr(ptrSPUsr); ptrSPUsr = IntPtr.Zero;
                this.DisposePtr(ptrSPPwd); ptrSPPwd = IntPtr.Zero;
            }
            return ptrReturnCode;
        }
    }
}
