/*
 * Prepares an embedded browser for each BrowserBase under one process-wide lock. It reads a
 * configuration switch once and copies the current user's Internet Explorer registry key into a
 * private RegistryMap branch. It then adjusts that copy and process options: navigation sounds,
 * accept language, user agent and feature-control values. Finally it navigates to a blank page
 * while HKEY_CURRENT_USER is overridden to point at the RegistryMap key, so the browser reads the
 * adjusted copy. Progress is held in static state (CurrentConfiguration flags, the mapping flag
 * and the cached switch), so several steps run only once per process. Each stage in
 * ConfigureBrowser swallows its own exceptions, so a failing stage doesn't stop the next.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser
{
  using DALTETEC.GARSALIX.Infrastructure.Composition;
  using DALTETEC.GARSALIX.Infrastructure.Configuration;
  using DALTETEC.GARSALIX.Infrastructure.Localization;
  using DALTETEC.GARSALIX.Infrastructure.Logging;
  using DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
  using DALTETEC.GARSALIX.Infrastructure.Windows.Registry;
  using Microsoft.Win32;
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Threading;

  internal static class BrowserConfigurationManager
  {
    #region Private Types

    /// <summary>
    /// Maps the browser's major version to the DWORD written into the feature-control keys: 9, 10
    /// and 11 give 9000, 10000 and 11000. Any version below 9 falls back to 9000 and any above 11
    /// to 11000, so 7 gives 9000 and 12 gives 11000.
    /// </summary>
    private static class BrowserEmulation
    {
      private const uint InternetExplorer9 = 9000;

      private const uint InternetExplorer10 = 10000;

      private const uint InternetExplorer11 = 11000;

      internal static uint GetBrowserEmulation(BrowserBase browser)
      {
        var majorVersion = browser.Version.Major;
        switch (majorVersion)
        {
          case 9:
            return InternetExplorer9;
          case 10:
            return InternetExplorer10;
          case 11:
            return InternetExplorer11;
          default:
            return majorVersion < 9 ? InternetExplorer9 : InternetExplorer11;
        }
      }
    }

    /// <summary>
    /// Chooses the user-agent string set for the whole URL moniker session.
    /// </summary>
    private static class UserAgent
    {
      private const string InternetExplorer9 = "Mozilla/5.0 (compatible; MSIE 9.0; Trident/5.0)";

      private const string InternetExplorer10 = "Mozilla/5.0 (compatible; MSIE 10.0; Trident/6.0)";

      private const string InternetExplorer11 = "Mozilla/5.0 (compatible; MSIE 11.0; Trident/7.0;)";

      internal static string GetUserAgentString(BrowserBase browser)
      {
        var majorVersion = browser.Version.Major;
        // When the cached switch is on, versions 11 and above are reported as 10, so major 12
        // yields the MSIE 10.0 string instead of MSIE 11.0. A null switch (not yet read) counts as
        // off.
        if (majorVersion >= 11 && IsSplnuEnabled == true)
        {
          majorVersion = 10;
        }

        switch (majorVersion)
        {
          case 9:
            return InternetExplorer9;
          case 10:
            return InternetExplorer10;
          case 11:
            return InternetExplorer11;
          default:
            // Below 9 falls back to the MSIE 9.0 string; above 11 with the switch off falls back
            // to MSIE 11.0.
            return majorVersion < 9 ? InternetExplorer9 : InternetExplorer11;
        }
      }
    }

    /// <summary>
    /// Overrides HKEY_CURRENT_USER for this process with the RegistryMap key for the lifetime of
    /// the instance, through RegOverridePredefKey. Use it in a using block so Dispose restores the
    /// default mapping.
    /// </summary>
    private class RegistryRedirectionScope : IDisposable
    {
      public RegistryRedirectionScope()
      {
        this.SetRegistryKeys();
        // Both keys must be open before redirecting, because the override needs both handles.
        this.BeginRegistryKeyRedirection();
      }

      #region Private Properties

      private RegistryKey CurrentUserRegistryKey { get; set; }

      private RegistryKey RegistryMapRegistryKey { get; set; }
      #endregion

      #region Public Methods

      public void Dispose()
      {
        // Redirection must end before the keys are disposed: DisposeRegistryKeys nulls
        // CurrentUserRegistryKey, after which EndRegistryKeyRedirection would see a zero handle
        // and skip the restore.
        this.EndRegistryKeyRedirection();
        this.DisposeRegistryKeys();
      }
      #endregion

      #region Functionality

      #region Using Opened Keys

      private bool CheckRegistryKeys()
      {
        return this.CurrentUserRegistryKey != null && this.RegistryMapRegistryKey != null;
      }

      private void SetRegistryKeys()
      {
        if (!this.CheckRegistryKeys())
        {
          this.CurrentUserRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
          // Opened read-only; this returns null when the RegistryMap key doesn't exist, and then
          // CheckRegistryKeys stays false and no redirection starts.
          this.RegistryMapRegistryKey = this.CurrentUserRegistryKey.OpenSubKey(BrowserConfigurationManager.RegistryMapRegistryKeyPath);
        }
      }

      private void DisposeRegistryKeys()
      {
        if (this.CurrentUserRegistryKey != null)
        {
          this.CurrentUserRegistryKey.Dispose();
          this.CurrentUserRegistryKey = null;
        }
        if (this.RegistryMapRegistryKey != null)
        {
          this.RegistryMapRegistryKey.Dispose();
          this.RegistryMapRegistryKey = null;
        }
      }

      /// <summary>
      /// Returns IntPtr.Zero for a null key, so callers test a single value.
      /// </summary>
      private IntPtr GetRegistryKeyHandle(RegistryKey registryKey)
      {
        if (registryKey != null && registryKey.Handle != null)
        {
          return registryKey.Handle.DangerousGetHandle();
        }

        return IntPtr.Zero;
      }
      #endregion

      #region Registry Redirection

      private void BeginRegistryKeyRedirection()
      {
        if (this.CheckRegistryKeys())
        {
          var currentUserRegistryKeyHandle = this.GetRegistryKeyHandle(this.CurrentUserRegistryKey);
          var registryMapRegistryKeyHandle = this.GetRegistryKeyHandle(this.RegistryMapRegistryKey);

          // CheckRegistryKeys has already ensured both keys are open, so only the base key's
          // handle is tested here.
          if (currentUserRegistryKeyHandle != IntPtr.Zero )
          {
            Advapi32.Standard.RegOverridePredefKey(currentUserRegistryKeyHandle, registryMapRegistryKeyHandle);
          }
        }
      }

      private void EndRegistryKeyRedirection()
      {
        var currentUserRegistryKeyHandle = this.GetRegistryKeyHandle(this.CurrentUserRegistryKey);
        if (currentUserRegistryKeyHandle != IntPtr.Zero)
        {
          // Passing IntPtr.Zero as the target restores the default HKEY_CURRENT_USER mapping. This
          // runs whenever the base key is open, even if redirection never began.
          Advapi32.Standard.RegOverridePredefKey(currentUserRegistryKeyHandle, IntPtr.Zero);
        }
      }
      #endregion
      #endregion
    }

    /// <summary>
    /// Bits recorded in CurrentConfiguration for finished steps, also used as the request mask in
    /// SetBrowserConfiguration. UserAgent is 0, so HasFlag(UserAgent) is true for any value.
    /// CoreFeatures is 0x3, the union of InternetOptions and InternetFeatures, so
    /// HasFlag(CoreFeatures) is true whenever both are set. For example, the mask 0x7 passed by
    /// ConfigureBrowser matches all five branches.
    /// </summary>
    [Flags]
    private enum BrowserConfigurationType
    {
      UserAgent = 0x0,

      InternetOptions = 0x1,

      InternetFeatures = 0x2,

      CoreFeatures = 0x3,

      Language = 0x4,
    }
    #endregion

    #region Registry Key Declarations

    private const string InternetExplorerKeyPath = @"Software\Microsoft\Internet Explorer";

    /// <summary>
    /// The RegistryMap path followed by the original Internet Explorer path, so while
    /// HKEY_CURRENT_USER is redirected to RegistryMap, reads of the original path land on this
    /// copy.
    /// </summary>
    internal const string InternetExplorerMappedKeyPath = @"Software\Fabrikam Labs\Office 2 SharePoint\RegistryMap\" + BrowserConfigurationManager.InternetExplorerKeyPath;

    private const string Office2SharePointKeyPath = @"Software\Fabrikam Labs\Office 2 SharePoint";

    private const string RegistryMapRegistryKeyPath = @"Software\Fabrikam Labs\Office 2 SharePoint\RegistryMap";

    private const string InternationalKeyName = "International";

    private const string RegistryMapKeyName = "RegistryMap";

    private const string AcceptLanguageValueName = "AcceptLanguage";

    /// <summary>
    /// Session option identifiers passed to UrlMkSetSessionOption.
    /// </summary>
    private const int UrlmonOptionUserAgent = 0x10000001;

    private const int UrlmonOptionUserAgentRefresh = 0x10000002;
    #endregion

    #region Private Properties

    /// <summary>
    /// Set once the Internet Explorer key has been copied successfully; nothing shown sets it back
    /// to false.
    /// </summary>
    private static bool IsRegistryKeyMappingsEnsured { get; set; }

    /// <summary>
    /// Null until EnsureClientConfiguration reads the setting.
    /// </summary>
    private static bool? IsSplnuEnabled { get; set; }

    /// <summary>
    /// Serializes ConfigureBrowser so the shared static state is changed by one caller at a time.
    /// </summary>
    private static object syncLock = new object();

    /// <summary>
    /// Steps already done in this process, shared by every browser instance.
    /// </summary>
    private static BrowserConfigurationType CurrentConfiguration { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Runs the stages in order: read the switch, build the registry copy, adjust settings, then
    /// navigate under redirection. The order matters: SetLanguage writes under the mapped path that
    /// EnsureRegistyKeyMappings may delete and recreate, and the navigation must come last to pick
    /// up the adjusted copy.
    /// </summary>
    internal static void ConfigureBrowser(BrowserBase browser)
    {
      if (browser == null)
      {
        throw new ArgumentNullException("browser");
      }

      lock (syncLock)
      {
        try
        {
          BrowserConfigurationManager.EnsureClientConfiguration();
        }
        catch { }

        try
        {
          BrowserConfigurationManager.EnsureRegistyKeyMappings();
        }
        catch { }

        try
        {
          BrowserConfigurationManager.SetBrowserConfiguration(
            browser,
            (BrowserConfigurationType.InternetOptions)
            | (BrowserConfigurationType.InternetFeatures)
            | (BrowserConfigurationType.Language)
            );
        }
        catch { }

        try
        {
          BrowserConfigurationManager.ApplyBrowserConfiguration(browser);
        }
        catch { }
      }
    }
    #endregion

    #region Functionality

    /// <summary>
    /// Clears the session user agent with the refresh option, then sets the chosen string with its
    /// character length. Only a non-blank string is applied.
    /// </summary>
    private static void SetUserAgent(BrowserBase browser)
    {
      var userAgentString = BrowserConfigurationManager.UserAgent.GetUserAgentString(browser);
      if (!string.IsNullOrWhiteSpace(userAgentString))
      {
        Urlmon.Standard.UrlMkSetSessionOption(BrowserConfigurationManager.UrlmonOptionUserAgentRefresh, null, 0, 0);
        Urlmon.Standard.UrlMkSetSessionOption(BrowserConfigurationManager.UrlmonOptionUserAgent, userAgentString, userAgentString.Length, 0);
        BrowserConfigurationManager.CurrentConfiguration |= BrowserConfigurationManager.BrowserConfigurationType.UserAgent;
      }
    }

    /// <summary>
    /// Only records the InternetOptions bit; no setting is changed.
    /// </summary>
    private static void SetInternetOptions(BrowserBase browser)
    {
      if (BrowserConfigurationManager.CurrentConfiguration.HasFlag(BrowserConfigurationType.InternetOptions))
      {
        return;
      }

      BrowserConfigurationManager.CurrentConfiguration |= BrowserConfigurationManager.BrowserConfigurationType.InternetOptions;
    }

    private static void SetInternetFeatures(BrowserBase browser)
    {
      if (BrowserConfigurationManager.CurrentConfiguration.HasFlag(BrowserConfigurationType.InternetFeatures))
      {
        return;
      }

      // Turns off navigation sounds for the whole process; runs once because the bit is recorded
      // afterwards.
      Urlmon.InternetSetFeatureEnabled(
        Urlmon.INTERNETFEATURELIST.DISABLE_NAVIGATION_SOUNDS,
        Urlmon.INTERNETSETFEATUREFLAGS.PROCESS,
        true
        );

      BrowserConfigurationManager.CurrentConfiguration |= BrowserConfigurationManager.BrowserConfigurationType.InternetFeatures;
    }

    /// <summary>
    /// Writes the emulation value for this executable into both feature-control keys. A missing
    /// process, main module or file name ends the method without recording the bit, so it is tried
    /// again on the next call.
    /// </summary>
    private static void SetCoreFeatures(BrowserBase browser)
    {
      if (BrowserConfigurationManager.CurrentConfiguration.HasFlag(BrowserConfigurationType.CoreFeatures))
      {
        return;
      }


      var process = Process.GetCurrentProcess();
      if (process == null)
      {
        return;
      }

      var processMainModule = process.MainModule;
      if (processMainModule == null)
      {
        return;
      }

      var fileName = processMainModule.FileName;
      if (string.IsNullOrWhiteSpace(fileName))
      {
        return;
      }

      // Feature-control values are keyed by file name only, e.g. C:\App\Client.exe gives
      // Client.exe.
      var applicationName = Path.GetFileName(fileName);
      if (string.IsNullOrWhiteSpace(applicationName))
      {
        return;
      }

      // When the host executable is devenv.exe (compared case-insensitively), no feature-control
      // values are written.
      if (0 == string.Compare(applicationName, "devenv.exe", true))//we are running in development mode...
      {
        return;
      }

      var value = BrowserEmulation.GetBrowserEmulation(browser);
      if (value > 0)
      {
        BrowserConfigurationManager.SetBrowserFeatureControlKey("FEATURE_BROWSER_EMULATION", applicationName, value, true);
        BrowserConfigurationManager.SetBrowserFeatureControlKey("FEATURE_DOCUMENT_COMPATIBLE_MODE", applicationName, value, true);
      }

      BrowserConfigurationManager.CurrentConfiguration |= BrowserConfigurationManager.BrowserConfigurationType.CoreFeatures;
    }

    /// <summary>
    /// Writes AcceptLanguage under the mapped copy's International key as the two-letter language
    /// name, a comma and the locale name; a language "de" and a locale name "de-DE" give "de,
    /// de-DE". It has no early return, so it rewrites the value on every call. Without a
    /// localization service or locale nothing is written and the Language bit stays clear;
    /// exceptions are logged, not thrown.
    /// </summary>
    private static void SetLanguage(BrowserBase browser)
    {
      try
      {
        var acceptLanguage = string.Empty;

        var localizationService = ServiceLocator.Current.GetInstance<ILocalizationService>();
        if (localizationService != null)
        {
          var cultureProvider = localizationService.CurrentLocale;
          if (cultureProvider != null)
          {
            acceptLanguage = string.Format("{0}, {1}", cultureProvider.CultureInfo.TwoLetterISOLanguageName, cultureProvider.GetLocaleName());
          }
        }

        if (!string.IsNullOrWhiteSpace(acceptLanguage))
        {
          // This goes to the real HKEY_CURRENT_USER at the mapped path, since redirection is only
          // active inside ApplyBrowserConfiguration.
          RegistryHelper.EnsureRegistryKeyAndSetValue(
            Registry.CurrentUser,
            BrowserConfigurationManager.InternetExplorerMappedKeyPath + @"\" + BrowserConfigurationManager.InternationalKeyName,
            BrowserConfigurationManager.AcceptLanguageValueName,
            acceptLanguage,
            RegistryValueKind.String
            );

          BrowserConfigurationManager.CurrentConfiguration |= BrowserConfigurationManager.BrowserConfigurationType.Language;
        }
      }
      catch (Exception exception)
      {
        Logger.Current.Log(exception.ToString());
      }
    }

    /// <summary>
    /// Calls each step whose bit the mask contains, in a fixed order; each step decides for itself
    /// whether it has already run.
    /// </summary>
    private static void SetBrowserConfiguration(BrowserBase browser, BrowserConfigurationType configurationType)
    {
      if (configurationType.HasFlag(BrowserConfigurationType.UserAgent))
      {
        BrowserConfigurationManager.SetUserAgent(browser);
      }

      if (configurationType.HasFlag(BrowserConfigurationType.InternetOptions))
      {
        BrowserConfigurationManager.SetInternetOptions(browser);
      }

      if (configurationType.HasFlag(BrowserConfigurationType.InternetFeatures))
      {
        BrowserConfigurationManager.SetInternetFeatures(browser);
      }

      if (configurationType.HasFlag(BrowserConfigurationType.CoreFeatures))
      {
        BrowserConfigurationManager.SetCoreFeatures(browser);
      }

      if (configurationType.HasFlag(BrowserConfigurationType.Language))
      {
        BrowserConfigurationManager.SetLanguage(browser);
      }
    }

    /// <summary>
    /// Navigates to the blank page inside the redirection scope so the browser loads settings from
    /// the RegistryMap copy. It then waits up to 1200 ms for a document before the scope ends and
    /// HKEY_CURRENT_USER is restored. The wait result is ignored; a timeout just ends the scope.
    /// </summary>
    private static void ApplyBrowserConfiguration(BrowserBase browser)
    {
      try
      {
        using (new RegistryRedirectionScope())
        {
          browser.Navigate(BrowserBase.BlankPageAddress);
          SpinWait.SpinUntil(
            () =>
            {
              return browser.Document != null;

            },
            TimeSpan.FromMilliseconds(1200)
            );
        }
      }
      catch (Exception exception)
      {
        // Errors here are shown in a message box rather than logged.
        System.Windows.MessageBox.Show(exception.ToString());
      }
    }

    private static void EnsureClientConfiguration()
    {
      // The value is read only once. If reading throws, it stays null and the read is retried on
      // the next ConfigureBrowser call.
      if (!BrowserConfigurationManager.IsSplnuEnabled.HasValue)
      {
        var configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
        var configurationProvider = configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.SharePoint.ConfigurationProvider>(); //ensure registration
        BrowserConfigurationManager.IsSplnuEnabled = configurationProvider.WebUtilitiesUseSplnu;
      }
    }

    /// <summary>
    /// Skips work only when a copy was made earlier and the mapped key still exists; otherwise it
    /// rebuilds the copy from the current Internet Explorer key. If either key can't be opened, the
    /// flag stays false and the copy is retried next time.
    /// </summary>
    private static void EnsureRegistyKeyMappings()
    {
      if (BrowserConfigurationManager.IsRegistryKeyMappingsEnsured)
      {
        using (RegistryKey mappedInternetExplorerRegistryKey = Registry.CurrentUser.OpenSubKey(BrowserConfigurationManager.InternetExplorerMappedKeyPath, false))
        {
          if (mappedInternetExplorerRegistryKey != null)
          {
            return;
          }
        }
      }

      // Passing false means no exception when the key is absent. Clearing first stops values
      // removed from the source from surviving in the copy.
      Registry.CurrentUser.DeleteSubKeyTree(BrowserConfigurationManager.InternetExplorerMappedKeyPath, false);
      using (RegistryKey internetExplorerRegistryKey = Registry.CurrentUser.OpenSubKey(BrowserConfigurationManager.InternetExplorerKeyPath, false))
      using (RegistryKey mappedInternetExplorerRegistryKey = Registry.CurrentUser.CreateSubKey(BrowserConfigurationManager.InternetExplorerMappedKeyPath))
      {
        if (internetExplorerRegistryKey != null && mappedInternetExplorerRegistryKey != null)
        {
          BrowserConfigurationManager.CopyRegistryKey(internetExplorerRegistryKey, mappedInternetExplorerRegistryKey);
          BrowserConfigurationManager.IsRegistryKeyMappingsEnsured = true;
        }
      }
    }

    /// <summary>
    /// Depth-first copy: values first, keeping their registry kinds and skipping null values, then
    /// each subkey opened read-only and created in the destination before recursing. A subkey that
    /// fails is skipped and the rest continue; both handles are disposed in finally.
    /// </summary>
    private static void CopyRegistryKey(RegistryKey sourceKey, RegistryKey destinationKey)
    {
      try
      {
        sourceKey.Name.ToLower();

        foreach (var valueName in sourceKey.GetValueNames())
        {
          var value = sourceKey.GetValue(valueName);
          if (value != null)
          {
            var valueKind = sourceKey.GetValueKind(valueName);
            destinationKey.SetValue(valueName, value, valueKind);
          }
        }

        foreach (var sourceSubKeyName in sourceKey.GetSubKeyNames())
        {
          RegistryKey sourceSubKey = null;
          RegistryKey destinationSubKey = null;

          try
          {
            sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName, false);
            destinationSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
            BrowserConfigurationManager.CopyRegistryKey(sourceSubKey, destinationSubKey);
          }
          catch (Exception)
          {
          }
          finally
          {
            if (sourceSubKey != null)
            {
              sourceSubKey.Dispose();
            }
            if (destinationSubKey != null)
            {
              destinationSubKey.Dispose();
            }
          }
        }
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Writes a DWORD named after the executable under Main\FeatureControl\&lt;feature&gt; in the
    /// mapped copy. When setAsDefault is true, it also writes the same value at that path under the
    /// real Internet Explorer key.
    /// </summary>
    private static void SetBrowserFeatureControlKey(string featureName, string applicationName, uint value, bool setAsDefault)
    {
      var emulationKeyPath = BrowserConfigurationManager.InternetExplorerMappedKeyPath + @"\Main\FeatureControl\" + featureName;
      RegistryHelper.EnsureRegistryKeyAndSetValue(Registry.CurrentUser, emulationKeyPath, applicationName, value, RegistryValueKind.DWord);

      if (setAsDefault)
      {
        var defaultKeyPath = BrowserConfigurationManager.InternetExplorerKeyPath + @"\Main\FeatureControl\" + featureName;
        RegistryHelper.EnsureRegistryKeyAndSetValue(Registry.CurrentUser, defaultKeyPath, applicationName, value, RegistryValueKind.DWord);
      }
    }
    #endregion
  }
}
