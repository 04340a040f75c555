/*
 * Assembly-level SuppressMessage attributes that silence code-analysis rules for named members and
 * types, each picked out by its Target string and Scope. CA1506 (class coupling) is silenced for
 * several diagnostics methods and for the InitializeComponent methods of two windows. CA1064 and
 * CA1032 are silenced for a nested exception type. These attributes are read by code analysis, not
 * at run time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

[assembly: SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Scope = "member", Target = "DALTETEC.GARSALIX.Outlook.Diagnostics.AddInDiagnosticsService.#GetOutlookLocationInformation()", Justification = "It is acceptable for this method.")]
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Scope = "member", Target = "DALTETEC.GARSALIX.Outlook.Diagnostics.AddInDiagnosticsService.#GetOfficeLocationInformation(System.String,System.String)", Justification = "It is acceptable for this method.")]
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Scope = "member", Target = "DALTETEC.GARSALIX.Outlook.Diagnostics.AddInDiagnosticsService.#GetReasonAsDescription(System.Enum)", Justification = "It is acceptable for this method.")]
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Scope = "member", Target = "DALTETEC.GARSALIX.Outlook.Diagnostics.ErrorTraceService.#BuildErrorReport(System.Text.StringBuilder,System.Exception)", Justification = "It is acceptable for this method.")]
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Scope = "member", Target = "DALTETEC.GARSALIX.Outlook.Diagnostics.Views.ErrorReportWindow.#InitializeComponent()", Justification = "This is auto generated constructor.")]
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Scope = "member", Target = "DALTETEC.GARSALIX.Outlook.Diagnostics.Views.ErrorReportWindow.#InitializeComponent()", Justification = "This is auto generated constructor.")]
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Scope = "member", Target = "DALTETEC.GARSALIX.Outlook.Settings.Views.AppSettings.#InitializeComponent()", Justification = "This is auto generated constructor.")]
[assembly: SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic", Scope = "type", Target = "DALTETEC.GARSALIX.Outlook.Settings.ViewModels.AppSettingsNewCandidateViewModel+InvalidIPValueException")]
[assembly: SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Scope = "type", Target = "DALTETEC.GARSALIX.Outlook.Settings.ViewModels.AppSettingsNewCandidateViewModel+InvalidIPValueException")]

namespace DALTETEC.GARSALIX.Core
{
    /// <summary>
    /// An empty placeholder type. The assembly attributes above apply to the whole assembly whether
    /// or not this class is ever used.
    /// </summary>
    internal class GlobalSuppressions
    {
    }
}
