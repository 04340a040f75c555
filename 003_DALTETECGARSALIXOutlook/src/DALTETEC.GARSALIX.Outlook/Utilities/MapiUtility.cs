/*
 * Holds the process-wide Outlook application and its MAPI session, and offers helpers that drive
 * Outlook UI through them. A lazily created shared instance is reached through Current.
 * SetApplication must run before any helper, since each helper reads CurrentApplication or
 * CurrentSession. The helpers create temporary mail items to reach dialogs or contact cards, or
 * build and display a new mail, and they release the COM objects they obtain in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DALTETEC.GARSALIX.Infrastructure.Core;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using Exception = System.Exception;
using Category = DALTETEC.GARSALIX.Infrastructure.Logging.Category;

namespace DALTETEC.GARSALIX.Outlook.Utilities
{
    public class MapiUtility : Disposable
    {
        /// <summary>
        /// Backing field for Current. Only the internal setter replaces it, and it disposes the old
        /// instance first.
        /// </summary>
        private static MapiUtility current = null;
        
        public MapiUtility()
        {
        }

        /// <summary>
        /// Creates an instance on first read. A read before SetApplication therefore yields an
        /// instance whose application and session are still null.
        /// </summary>
        public static MapiUtility Current
        {
            get
            {
                if (current == null)
                {
                    current = new MapiUtility();
                }

                return current;
            }

            // Disposes any previous instance before storing the new one. Setting null leaves the
            // next read of Current to create a fresh instance.
            internal set
            {
                if (current != null)
                {
                    current.Dispose();
                    current = null;
                }

                current = value;
            }
        }

        public Microsoft.Office.Interop.Outlook.Application CurrentApplication { get; private set; }

        public Microsoft.Office.Interop.Outlook.NameSpace CurrentSession { get; private set; }

        /// <summary>
        /// Releases the session COM object; the application is only dereferenced here, not
        /// released.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            base.DisposeManagedResouces();

            if (CurrentSession != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(CurrentSession)) System.Runtime.InteropServices.Marshal.ReleaseComObject(CurrentSession);
                CurrentSession = null;
            }
             
            CurrentApplication = null;
        }

        /// <summary>
        /// Must run before the helpers; reading Session throws NullReferenceException when
        /// currentApplication is null.
        /// </summary>
        public void SetApplication(Microsoft.Office.Interop.Outlook.Application currentApplication)
        {
            CurrentApplication = currentApplication;
            CurrentSession = currentApplication.Session;
        }

        /// <summary>
        /// Opens Outlook's category picker through a throwaway mail item, returns the chosen
        /// categories and then deletes the item. Returns an empty string when no categories are
        /// chosen, or when any step throws; the exception is logged.
        /// </summary>
        public string PickMailCategories(string selectedCategories)
        {
            string result = string.Empty;

            Microsoft.Office.Interop.Outlook.MailItem categoriesMailItem = null;
            try
            {
                categoriesMailItem = CurrentApplication.CreateItem(OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
                categoriesMailItem.ShowCategoriesDialog();
                string categories = categoriesMailItem.Categories;
                if (categories != null)
                {
                    result = categories;
                }
                else
                {
                    result = string.Empty;
                }

                // The temporary item is deleted only when every step above succeeded; after an
                // exception it is only released.
                categoriesMailItem.Delete();
            }
            catch (Exception exc)
            {
                Logger.Current.Log(exc);
            }
            finally
            {
                if (categoriesMailItem != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(categoriesMailItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(categoriesMailItem);
                    categoriesMailItem = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Shows the folder picker and returns the chosen folder's path. Returns an empty string
        /// when no folder comes back, e.g. when the dialog is cancelled.
        /// </summary>
        public string PickFolder()
        {
            string result = string.Empty;

            MAPIFolder outlookFolder = CurrentSession.PickFolder();
            if (outlookFolder != null)
            {
                result = outlookFolder.FolderPath;
                if (System.Runtime.InteropServices.Marshal.IsComObject(outlookFolder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookFolder);
                outlookFolder = null;
            }

            return result;
        }

        /// <summary>
        /// Passes a null subject, which leaves the new mail's subject untouched.
        /// </summary>
        public void CreateAndDisplayMail(string plainTextBody, string htmlBody, List<string> attachments, string to)
        {
            CreateAndDisplayMail(plainTextBody, htmlBody, attachments, to, null);
        }

        /// <summary>
        /// Builds a new mail and sets To and Subject when they are non-blank. It merges the given
        /// bodies into the new item's existing body, adds attachment files by path, and shows the
        /// inspector non-modally. Exceptions are logged at high priority and not rethrown, so the
        /// caller gets no signal of failure. The inspector, the item and the attachments collection
        /// are released in finally.
        /// </summary>
        public void CreateAndDisplayMail(string plainTextBody, string htmlBody, List<string> attachments, string to, string subject)
        {
            Microsoft.Office.Interop.Outlook.Inspector mailInspector = null;
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
            Microsoft.Office.Interop.Outlook.Attachments mailAttachments = null;

            // Records whether the HTML path already displayed the inspector, so it is not
            // displayed a second time.
            bool isInspectorDisplayed = false;
            try
            {
                Logger.Current.Log("CreateAndDisplayMail() -> Started.", Category.Debug, Priority.Medium);
                Logger.Current.Log("CreateAndDisplayMail() -> plainTextBody is: " + plainTextBody, Category.Debug, Priority.Medium);
                Logger.Current.Log("CreateAndDisplayMail() -> htmlBody is: " + htmlBody, Category.Debug, Priority.Medium);

                mailItem = CurrentApplication.CreateItem(OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
                Logger.Current.Log("CreateAndDisplayMail() -> Mail item created.", Category.Debug, Priority.Medium);

                mailInspector = mailItem.GetInspector;
                Logger.Current.Log("CreateAndDisplayMail() -> Mail inspector resolved.", Category.Debug, Priority.Medium);

                if (!string.IsNullOrWhiteSpace(to))
                {
                    mailItem.To = to;
                }

                if (!string.IsNullOrWhiteSpace(subject))
                {
                    mailItem.Subject = subject;
                }

                // When an HTML body is given, the editor type decides what happens. Text and RTF
                // editors get plainTextBody prepended instead. HTML and Word editors get htmlBody
                // inserted into the existing HTML.
                if(!string.IsNullOrWhiteSpace(htmlBody))
                {
                    switch (mailInspector.EditorType)
                    {
                        case OlEditorType.olEditorText:
                        case OlEditorType.olEditorRTF:
                            Logger.Current.Log("CreateAndDisplayMail() -> RTF/Text editor is resolved.", Category.Debug, Priority.Medium);
                            string text = mailItem.Body;
                            // Prepends plainTextBody and a newline ahead of the existing text,
                            // e.g. "Hi" before "sig" gives "Hi", a newline, then "sig".
                            string newBody = text.Insert(0,plainTextBody + Environment.NewLine);
                            mailItem.Body = newBody;
                            Logger.Current.Log("CreateAndDisplayMail() -> plainTextBody is set.", Category.Debug, Priority.Medium);
                            break;
                        case OlEditorType.olEditorHTML:
                        case OlEditorType.olEditorWord:
                            Logger.Current.Log("CreateAndDisplayMail() -> HTML/Word editor is resolved.", Category.Debug, Priority.Medium);
                            string html = mailItem.HTMLBody;

                            // When the default HTML contains a non-breaking space, htmlBody goes
                            // directly before its first occurrence.
                            if (html.Contains("&nbsp;"))
                            {
                                string bodyWithHtmlPayload = html.Insert(html.IndexOf("&nbsp;"), htmlBody);
                                mailItem.HTMLBody = bodyWithHtmlPayload;
                            }
                            else
                            {
                                Logger.Current.Log("CreateAndDisplayMail() -> Displaying non-modal inspector.", Category.Debug, Priority.Medium);
                                // Otherwise, the inspector is displayed before the HTML is
                                // changed, and the flag below prevents the later Display call.
                                mailInspector.Display(false);
                                Logger.Current.Log("CreateAndDisplayMail() -> Inspector is displayed.", Category.Debug, Priority.Medium);
                                isInspectorDisplayed = true;

                                // Inserts right after the closing '>' of the opening body tag: for
                                // "<html><body lang=x><p>", the insert lands just before "<p>". If
                                // "<body" is absent, IndexOf returns -1, the next IndexOf throws,
                                // and the catch logs it.
                                int bodyTagStart = html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
                                string bodyWithHtmlPayload = html.Insert(html.IndexOf('>', bodyTagStart) + 1, htmlBody);
                                mailItem.HTMLBody = bodyWithHtmlPayload;
                            }

                            // Logs the HTML as it was read, before the insertion.
                            Logger.Current.Log("CreateAndDisplayMail() -> Mail HTML body is: " + html, Category.Debug, Priority.Medium);
                            break;
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(plainTextBody))
                    {
                        string text = mailItem.Body;
                        string newBody = text.Insert(0, plainTextBody + Environment.NewLine);
                        mailItem.Body = newBody;
                    }
                }

                // Each path goes to Attachments.Add as given. A failing path throws into the catch
                // after the body is changed, and the inspector is then not shown unless the HTML
                // path already showed it.
                if (attachments != null)
                {
                    if (attachments.Count > 0)
                    {
                        mailAttachments = mailItem.Attachments;
                        foreach (string attachmentPath in attachments)
                        {
                            mailAttachments.Add(attachmentPath);
                        }
                    }
                }

                if (!isInspectorDisplayed)
                {
                    Logger.Current.Log("CreateAndDisplayMail() -> Displaying non-modal inspector.", Category.Debug, Priority.Medium);

                    mailInspector.Display(false);
                    Logger.Current.Log("CreateAndDisplayMail() -> Inspector is displayed.", Category.Debug, Priority.Medium);
                }
            }
            catch (Exception exc)
            {
                Logger.Current.Log(exc.ToString(), Category.Exception, Priority.High);
            }
            finally
            {
                if (mailInspector != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mailInspector)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mailInspector);
                    mailInspector = null;
                }

                if (mailItem != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mailItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mailItem);
                    mailItem = null;
                }

                if (mailAttachments != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mailAttachments)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mailAttachments);
                    mailAttachments = null;
                }
            }
        }

        /// <summary>
        /// Resolves contactAddress through a temporary mail item's recipients and, if it resolves,
        /// shows Outlook's contact card for its address entry at the given screen rectangle. The
        /// card uses the full style when showExpaded is true and the hover style otherwise. An
        /// address that does not resolve shows nothing. Errors are shown to the user in a message
        /// box rather than logged or rethrown. The temporary item, the recipient and the recipients
        /// collection are released in finally.
        /// </summary>
        public void ShowContactCard(
            string contactAddress, 
            int rectangleLeft, 
            int rectangleRight, 
            int rectangleTop, 
            int rectangleBottom, 
            int horizontalPosition,
            bool showExpaded,
            bool showWithDelay)
        {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
            Recipients recipients = null;
            Recipient recipient = null;
            try
            {
                mailItem = CurrentApplication.CreateItem(OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
                recipients = mailItem.Recipients;
                recipient = recipients.Add(contactAddress);
                recipient.Resolve();
                if (recipient.Resolved)
                {
                    Microsoft.Office.Interop.Outlook.ContactItem contactItem = recipient.AddressEntry.GetContact();
                    AddressEntry addressEntry = recipient.AddressEntry;
                    addressEntry.GetFreeBusy(DateTime.Now, 1, true);
                    ContactCard contactCard = CurrentSession.CreateContactCard(addressEntry);
                    MsoContactCardStyle cardStyle = MsoContactCardStyle.msoContactCardHover;
                    if (showExpaded)
                    {
                        cardStyle = MsoContactCardStyle.msoContactCardFull;
                    }
                    contactCard.Show(cardStyle, rectangleLeft, rectangleRight, rectangleTop, rectangleBottom, horizontalPosition, true);
                } 
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "An exception is occured in the code of add-in.");
            }
            finally
            {
                if (mailItem != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mailItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mailItem);
                }

                if (recipient != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(recipient)) System.Runtime.InteropServices.Marshal.ReleaseComObject(recipient);
                }

                if (recipients != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(recipients)) System.Runtime.InteropServices.Marshal.ReleaseComObject(recipients);
                }
            }
        }
    }
}
