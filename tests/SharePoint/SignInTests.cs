/*
 * Exercises sign-in through the web service locator and the SharePoint connection manager against
 * a local server started by SharePointStandInHost from a small site XML. Each test composes the
 * SharePoint services with Compose, reads them through ServiceLocator.Current, and asserts on
 * cookies, request credentials, request digests, the log or the exception that ends the pass.
 * LogRecorder is installed as the logger in the constructor and removed in Dispose, and several
 * tests depend on the messages the sign-in providers log. Passes that reach the Windows credential
 * store end in DllNotFoundException, which the tests treat as proof that the pass was reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Net;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePoint.WebServices.Lists;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.SharePoint
{
    /// <summary>
    /// Sign-in as the SharePoint services reach it: the web service locator's authentication manager, composed as the add-in
    /// composes it, against the SharePoint stand-in. The Windows Credential Manager (advapi32/credui) and the IE browser
    /// do not exist here: a pass that reaches them ends there.
    /// </summary>
    public class SignInTests : IDisposable
    {
        /// <summary>
        /// A site requiring forms sign-in with one user and password; the credential tests below
        /// use this pair, plus a wrong password.
        /// </summary>
        private const string FormsSite = "<Site Authentication=\"Forms\" FormsUser=\"alice\" FormsPassword=\"secret\" UserLogin=\"i:0#.f|membership|alice\"><Web Url=\"/\" Title=\"Contoso\" /></Site>";

        /// <summary>
        /// Without an Authentication attribute the site is reached with Windows-style network
        /// credentials.
        /// </summary>
        private const string WindowsSite = "<Site><Web Url=\"/\" Title=\"Contoso\" /></Site>";

        private readonly LogRecorder log = new LogRecorder();

        /// <summary>
        /// xUnit creates a new instance per test, so each test gets an empty recorder as the
        /// current logger.
        /// </summary>
        public SignInTests()
        {
            Logger.SetLoggerProvider(() => this.log);
        }

        public void Dispose()
        {
            Logger.SetLoggerProvider(null);
        }

        /// <summary>
        /// Composes a new container on each call and registers any extra configuration providers as
        /// singletons before the configuration service runs, so they take part in that run.
        /// </summary>
        private static IConfigurationService Compose(params Type[] configurationProviderTypes)
        {
            var container = TestComposition.ComposeSharePoint();
            foreach (var configurationProviderType in configurationProviderTypes)
            {
                container.RegisterType(typeof(IConfigurationProvider), configurationProviderType, CreationPolicy.Singleton);
            }

            var configurationService = container.GetInstance<IConfigurationService>();
            configurationService.Run();
            return configurationService;
        }

        /// <summary>A contract with credentials, as <c>WebServiceProvider.GetServiceContract</c> builds it from the caller's BSTRs.</summary>
        private static WebServiceContract ContractWithCredentials(string url, string userName, string password)
        {
            // Both values are converted to BSTRs because the credential type carries them in that
            // form.
            return new WebServiceContract(url, new WebServiceCredential() { Username = Marshal.StringToBSTR(userName), Password = Marshal.StringToBSTR(password) });
        }

        [Fact]
        public void Contract_credentials_sign_in_through_the_forms_login_and_a_wrong_password_is_refused()
        {
            Compose();
            var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();

            using (var server = SharePointStandInHost.Start(FormsSite))
            {
                // As WebServiceProvider.GetService asks for the Lists service of the licence path.
                var lists = locator.GetService<Lists>(ContractWithCredentials(server.Url, "alice", "secret"), CancellationToken.None, true, false);
                // A FedAuth cookie on the service's cookie container shows the forms login
                // succeeded with the contract's credentials.
                Assert.NotNull(lists.CookieContainer.GetCookies(new Uri(server.Url))["FedAuth"]);

                // The same call with a wrong password must throw UnauthorizedAccessException, and
                // the log must name the reason.
                var refused = Record.Exception(() => { locator.GetService<Lists>(ContractWithCredentials(server.Url, "alice", "wrong"), CancellationToken.None, true, false); });
                Assert.IsType<UnauthorizedAccessException>(refused);
                Assert.Contains(this.log.Entries, entry => entry.Contains("PasswordNotMatch"));
            }
        }

        [Fact]
        public void Typed_credentials_stay_on_the_request_that_asked_for_default_credentials()
        {
            Compose();
            var connectionManager = ServiceLocator.Current.GetInstance<SpConnectionManager>();
            var typed = new NetworkCredential("alice", "secret", "contoso");
            ICredentials sent = null;

            using (var server = SharePointStandInHost.Start(WindowsSite))
            using (var context = connectionManager.CreateClientContext(new SpConnectionRequest(server.Url, null, default(CancellationToken), false, false)))
            {
                // As the basic provider validates a DOMAIN\user credential: the context asked for default credentials, then gets the typed ones.
                context.Credentials = typed;
                // The handler captures the credentials of the actual outgoing request, so the
                // assertion below checks what was sent, not what the context holds.
                context.ExecutingWebRequest += (sender, e) => sent = e.WebRequestExecutor.WebRequest.Credentials;
                context.Load(context.Web, w => w.Id);
                context.ExecuteQuery();
            }

            // Same instance, not just equal values: the typed credential reached the request
            // unchanged instead of being replaced by default credentials.
            Assert.Same(typed, sent);
        }

        [Fact]
        public void Contexts_of_one_site_with_other_credentials_get_their_own_request_digest()
        {
            Compose();
            var connectionManager = ServiceLocator.Current.GetInstance<SpConnectionManager>();
            var digests = new List<string>();

            using (var server = SharePointStandInHost.Start(WindowsSite))
            {
                // Two users for one site URL, each with its own context.
                foreach (var credentials in new[] { new NetworkCredential("alice", "secret", "contoso"), new NetworkCredential("bob", "other", "contoso") })
                {
                    using (var context = connectionManager.CreateClientContext(new SpConnectionRequest(server.Url, null, default(CancellationToken), false, false)))
                    {
                        context.Credentials = credentials;
                        context.Load(context.Web, w => w.Id);
                        context.ExecuteQuery();
                        // The digest is read from the context's private field, since that is where
                        // the client context stores it.
                        digests.Add(SpClientContext.GetPrivateFieldValue<Microsoft.SharePoint.Client.FormDigestInfo>(context, "m_formDigestInfo").DigestValue);
                    }
                }
            }

            // Two distinct digests show the second context did not reuse the digest obtained under
            // the first user's credentials.
            Assert.Equal(2, digests.Distinct().Count());
        }

        [Fact]
        public void Refused_default_credentials_lead_to_the_saved_credentials_pass()
        {
            Compose();
            var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();

            using (var server = SharePointStandInHost.Start(FormsSite))
            {
                // As SPListService asks for a service: pre-authenticated, prompting allowed, no credentials of its own.
                var error = Record.Exception(() => { locator.GetService<Lists>(new WebServiceContract(server.Url), CancellationToken.None); });

                // The (403) status in the log shows the default-credential pass was tried and
                // refused before the next pass began.
                Assert.Contains(this.log.Entries, entry => entry.Contains("(403)"));
                // Pass 3 reads the saved credentials from the Windows Credential Manager (advapi32 CredRead), absent here.
                Assert.IsType<DllNotFoundException>(error);
                Assert.Contains("advapi32", error.Message, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void Saved_browser_setting_decides_whether_the_browser_sign_in_is_offered_to_a_forms_site()
        {
            var explorerSettingsType = typeof(DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider);
            var configurationService = Compose(explorerSettingsType);
            // The settings file is written by Save below; the finally block deletes it so later
            // tests start without it.
            var settingsFile = Path.Combine(configurationService.ConfigurationPath, "DALTETEC.GARSALIX.SharePointExplorer.config");

            try
            {
                using (var server = SharePointStandInHost.Start(FormsSite))
                {
                    // First with the browser setting on, then off, each through a full save and
                    // recompose, as at a restart.
                    foreach (var useBrowser in new[] { true, false })
                    {
                        var explorerSettings = configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider>();
                        explorerSettings.AppUseBrowserAuthenticationWheneverIsPossible = useBrowser;
                        configurationService.Save();

                        // The next start: the settings are read, and AppContext hands the explorer's setting to the SharePoint part.
                        configurationService = Compose(explorerSettingsType);
                        // Copies the explorer's saved setting into the SharePoint configuration by
                        // hand, since the test has no application context to do it.
                        configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.SharePoint.ConfigurationProvider>().WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible =
                            configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider>().AppUseBrowserAuthenticationWheneverIsPossible;
                        var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();
                        // Clearing the log makes browserTried reflect only this pass, not the
                        // previous iteration.
                        this.log.Entries.Clear();

                        var error = Record.Exception(() => { locator.GetService<Lists>(new WebServiceContract(server.Url), CancellationToken.None); });

                        var browserTried = this.log.Entries.Any(entry => entry.Contains("BrowserAuthenticationProvider.LoginUsingBrowser"));
                        Assert.Equal(useBrowser, browserTried);
                        if (useBrowser)
                        {
                            // The browser program ends here (no DALTETEC.GARSALIX.Browser.exe run under Mono); no credential prompt follows it.
                            Assert.Null(error);
                        }
                        else
                        {
                            // With the browser setting off, the pass goes on to the saved
                            // credentials and ends when the credential store library is missing.
                            Assert.IsType<DllNotFoundException>(error);
                        }
                    }
                }
            }
            finally
            {
                File.Delete(settingsFile);
            }
        }

        /// <summary>Keeps what the product logs (the providers log why a sign-in failed).</summary>
        private sealed class LogRecorder : ILogger
        {
            public readonly List<string> Entries = new List<string>();

            public void Log(string message)
            {
                this.Entries.Add(message);
            }

            public void Log(string message, Category category)
            {
                this.Entries.Add(message);
            }

            public void Log(Exception exception)
            {
                this.Entries.Add(exception.ToString());
            }

            public void Log(Exception exception, Priority priority)
            {
                this.Entries.Add(exception.ToString());
            }

            public void Log(string message, Category category, Priority priority)
            {
                this.Entries.Add(message);
            }
        }
    }
}
