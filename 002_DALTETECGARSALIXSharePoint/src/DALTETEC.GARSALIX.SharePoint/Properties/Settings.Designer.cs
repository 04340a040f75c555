using System.Diagnostics;
using System.Configuration;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication;

namespace DALTETEC.GARSALIX.SharePoint.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/_vti_bin/Lists.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string DALTETEC_SharxX_GARSALIX_Services_WSS_Lists_Lists {
            get {
                return ((string)(this["DALTETEC_SharxX_GARSALIX_Services_WSS_Lists_Lists"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/_vti_bin/Views.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string DALTETEC_SharxX_GARSALIX_Services_WSS_Views_Views {
            get {
                return ((string)(this["DALTETEC_SharxX_GARSALIX_Services_WSS_Views_Views"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/_vti_bin/Search.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string DALTETEC_GARSALIX_SharePoint_WebServices_Search_QueryService {
            get {
                return ((string)(this["DALTETEC_GARSALIX_SharePoint_WebServices_Search_QueryService"]));
            }
        }
    }
}
