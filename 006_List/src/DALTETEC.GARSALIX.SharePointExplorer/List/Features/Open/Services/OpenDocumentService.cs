using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open.Services
{
    /// <summary>
    /// Provides the open document service
    /// </summary>
    public class OpenDocumentService : IOpenDocumentService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenDocumentService"/> class.
        /// </summary>
        /// <param name="configurationService">The configuration service.</param>
        public OpenDocumentService(IConfigurationService configurationService)
        {
            ConfigurationService = configurationService;
            ConfigurationProvider = ConfigurationService.GetConfigurationProvider<ConfigurationProvider>();
        }



        /// <summary>
        /// Gets the configuration service.
        /// </summary>
        /// <value>
        /// The configuration service.
        /// </value>
        public IConfigurationService ConfigurationService { get; private set; }
        /// <summary>
        /// Gets the configuration provider.
        /// </summary>
        /// <value>
        /// The configuration provider.
        /// </value>
        public ConfigurationProvider ConfigurationProvider { get; private set; }



        /// <summary>
        /// Downloads and opens the document.
        /// </summary>
        /// <param name="item">The document item to be opened.</param>
        public void OpenDocument(IOpenDocumentItem item)
        {
            try
            {
                // The leading "/" makes item.Url server-relative. Only the scheme, host and port
                // of ServiceUrl are kept, and any path in it is dropped.
                string itemUrl = new Uri(
                    new Uri(item.WebServiceContract.ServiceUrl), 
                    "/" + item.Url).ToString();
                OpenDocument(itemUrl);
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and never reach the caller.
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Medium);
            }
        }

        /// <summary>
        /// Downloads and opens the document.
        /// </summary>
        /// <param name="fileUrl">The file URL.</param>
        public void OpenDocument(string fileUrl)
        {
            try
            {
                // Retrieve associated program from registry.
                string associatedProgram = DALTETEC.GARSALIX.Infrastructure.IO.FileAssociationHelper.GetAssociatedProgram(Path.GetExtension(fileUrl), "Office");

                // Create a process
                Process process = new Process();
                // The started process is not watched; no Exited event is raised or awaited.
                process.EnableRaisingEvents = false;
                // Check if we have program
                if (!string.IsNullOrWhiteSpace(associatedProgram))
                {
                    // Open application with this file
                    try
                    {
                        // The associated program gets "/h" followed by the quoted URL. If that
                        // start throws, the URL is passed to the shell's default handler instead.
                        process.StartInfo = new ProcessStartInfo(associatedProgram, @"/h """ + fileUrl + @"""");
                        process.Start();
                    }
                    catch
                    {
                        // Try to open using default way
                        process.StartInfo = new ProcessStartInfo(fileUrl);
                        process.Start();
                    }
                }
                else
                {
                    // No associated program, just try to open it somehow
                    process.StartInfo = new ProcessStartInfo(fileUrl);
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Medium);
            }
        }
    }
}
