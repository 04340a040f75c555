using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.SharePoint.Client.Controls;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser;
using DALTETEC.GARSALIX.SharePoint.Web.Utilities;

namespace DALTETEC.GARSALIX.Browser
{
    /// <summary>
    /// The browser sign-in program started by <c>BrowserAuthenticationProvider.LoginUsingBrowser</c>: reads the
    /// <see cref="BrowserAuthenticationRequest"/> from the named memory-mapped file given as its argument, shows the login
    /// page in the browser control, takes the site's sign-in cookies once the browser reaches the return URL (validated
    /// when asked) and writes the <see cref="BrowserAuthenticationResponse"/> back into the same file. A window closed by
    /// the user writes a response without cookies.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            using (MemoryMappedFile mappedMemory = MemoryMappedFile.OpenExisting(args[0]))
            using (MemoryMappedViewStream mappedView = mappedMemory.CreateViewStream())
            {
                BrowserAuthenticationRequest request = (BrowserAuthenticationRequest)formatter.Deserialize(mappedView);
                BrowserAuthenticationResponse response = new BrowserAuthenticationResponse() { ServiceUrl = request.ServiceUrl };
                Uri serviceUri = new Uri(request.ServiceUrl);
                Uri returnUri = new Uri(serviceUri, request.ReturnUrl);

                using (Form window = new Form() { Text = serviceUri.Host, Width = 800, Height = 600, StartPosition = FormStartPosition.CenterScreen })
                using (BrowserBase browser = new BrowserBase() { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true })
                {
                    browser.Navigated += (sender, e) =>
                    {
                        if (Uri.Compare(e.Url, returnUri, UriComponents.SchemeAndServer | UriComponents.Path, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            response.CookieContainer = CookieHelper.GetAuthenticationCookieContainer(request.ServiceUrl);
                            if (response.CookieContainer != null)
                            {
                                window.Close();
                            }
                        }
                    };
                    window.Controls.Add(browser);
                    window.Load += (sender, e) => browser.Navigate(new Uri(serviceUri, request.LoginUrl));
                    Application.Run(window);
                }

                if (request.ValidateResponse && response.CookieContainer != null)
                {
                    Guid webId;
                    string loginName;
                    Compose();
                    BrowserAuthenticationValidator.ValidateAuthenticationCookies(request.ServiceUrl, response.CookieContainer, out webId, out loginName);
                    response.WebId = webId;
                    response.UserLoginName = loginName;
                }

                mappedView.Seek(0, SeekOrigin.Begin);
                formatter.Serialize(mappedView, response);
            }
        }

        /// <summary>
        /// Composes the Infrastructure and SharePoint parts as the add-in does, for the validation's connection manager.
        /// </summary>
        private static void Compose()
        {
            CompositionContainer container = new CompositionContainer();
            container.SetCompositionProviders(new[]
            {
                new ComposableAssemblyProvider(typeof(IConfigurationService).Assembly.Location).GetCompositionProvider(),
                new ComposableAssemblyProvider(typeof(BrowserAuthenticationValidator).Assembly.Location).GetCompositionProvider(),
            });
            ServiceLocator.SetLocatorProvider(() => container);
            container.RegisterInstance(typeof(IServiceLocator), container);
            container.GetInstance<IConfigurationService>().Run();
        }
    }
}
