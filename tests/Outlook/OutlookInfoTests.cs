/*
 * Tests the snapshot types that copy Outlook items and folders into plain info objects, against an
 * in-memory Outlook application. Each test instance builds a fresh application holding one store
 * with an Inbox, whose subfolders are Projects and then Archive. It registers that application
 * with MapiUtility.Current, and the static lookups below resolve their paths and entry ids against
 * it. The tests cover a selection snapshot, walking the folder tree from a path string, a path
 * with a drive-letter prefix, an unknown path, and moving an item by folder path.
 */
using System;
using System.Linq;

using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.Outlook.Utilities;
using OutlookHost;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Outlook
{
    public class OutlookInfoTests
    {
        /// <summary>
        /// Shared by all tests in the instance; the folder fields below keep the Inbox and its
        /// Projects subfolder, so tests can add mail to them and compare entry ids.
        /// </summary>
        private readonly OutlookApplication outlook = new OutlookApplication();
        private readonly OutlookFolder inbox;
        private readonly OutlookFolder projects;

        public OutlookInfoTests()
        {
            var store = outlook.Namespace.AddStore("Mailbox - ann@example.com");
            inbox = store.AddFolder("Inbox");
            projects = inbox.AddFolder("Projects");
            inbox.AddFolder("Archive");
            // The static calls below take no application argument, so the tests rely on this
            // registration for every lookup.
            MapiUtility.Current.SetApplication(outlook);
        }

        /// <summary>
        /// Sent is set because the item tests show that an unsent mail reports no dates. The
        /// received time is what the snapshot's CreationOrReceivedTime is expected to carry.
        /// </summary>
        private OutlookMailItem AddMail(OutlookFolder folder, string subject, DateTime received)
        {
            return folder.AddItem(new OutlookMailItem { Subject = subject, ReceivedTime = received, Sent = true });
        }

        [Fact]
        public void Selection_snapshot_keeps_entry_id_subject_time_and_type_of_each_item()
        {
            var first = AddMail(inbox, "Budget", new DateTime(2024, 1, 2));
            var second = AddMail(inbox, "Plan", new DateTime(2024, 1, 3));
            var explorer = outlook.OpenExplorers.Open(inbox);
            explorer.Selected.List.Add(first);
            explorer.Selected.List.Add(second);

            // The snapshot keeps the selection's order, so the first info belongs to the first
            // mail added to the selection.
            var infos = OutlookItemInfoCollection.FromOutlookSelection(explorer.Selected).ToList();

            Assert.Equal(new[] { first.EntryID, second.EntryID }, infos.Select(i => i.EntryId));
            Assert.Equal(new[] { "Budget", "Plan" }, infos.Select(i => i.Subject));
            // For a sent mail, CreationOrReceivedTime holds the received time, so the second info
            // carries the date given to the second mail.
            Assert.Equal(new DateTime(2024, 1, 3), infos[1].CreationOrReceivedTime);
            Assert.All(infos, i => Assert.Equal(OutlookItemType.MailItem, i.ItemType));
            // Each snapshot gets its own InstanceId, distinct from the other info's, and separate
            // from the Outlook entry id.
            Assert.NotEqual(infos[0].InstanceId, infos[1].InstanceId);
        }

        [Fact]
        public void Folder_snapshot_walks_the_folder_tree_by_path_and_lists_items()
        {
            AddMail(projects, "Kick-off", new DateTime(2024, 2, 1));

            // A folder path starts with two backslashes and the store name, followed by each
            // folder name after a single backslash.
            var inboxInfo = OutlookFolderInfo.FromOutlookFolderPath(@"\\Mailbox - ann@example.com\Inbox");
            var subFolders = inboxInfo.GetSubFolderInfos().ToList();
            var projectsInfo = subFolders.Single(f => f.Name == "Projects");
            var items = projectsInfo.GetItemInfos().ToList();

            Assert.Equal(inbox.EntryID, inboxInfo.EntryId);
            Assert.Equal(@"\\Mailbox - ann@example.com\Inbox", inboxInfo.FullPath);
            // Subfolders come back in the order they were added to the Inbox, so Projects comes
            // before Archive.
            Assert.Equal(new[] { "Projects", "Archive" }, subFolders.Select(f => f.Name));
            // A child's Path is the parent's FullPath with the child's name appended after a
            // backslash.
            Assert.Equal(@"\\Mailbox - ann@example.com\Inbox\Projects", projectsInfo.Path);
            Assert.Equal("Kick-off", items.Single().Subject);
        }

        [Fact]
        public void Folder_path_with_a_drive_letter_prefix_is_resolved_without_it()
        {
            // The same Projects path with a drive letter and colon in front still resolves to the
            // Projects folder.
            var info = OutlookFolderInfo.FromOutlookFolderPath(@"C:\\Mailbox - ann@example.com\Inbox\Projects");

            Assert.Equal(projects.EntryID, info.EntryId);
        }

        [Fact]
        public void Unknown_folder_path_gives_no_snapshot()
        {
            // A path naming no existing folder makes FromOutlookFolderPath return null rather than
            // throw.
            Assert.Null(OutlookFolderInfo.FromOutlookFolderPath(@"\\Mailbox - ann@example.com\Nowhere"));
        }

        [Fact]
        public void Item_moved_by_folder_path_lands_in_that_folder()
        {
            var mail = AddMail(inbox, "Budget", new DateTime(2024, 1, 2));

            // The wrapper is disposed before the check. By then the move has reached the
            // underlying mail, whose Folder is the Projects folder object itself.
            using (var item = OutlookItem.FromEntryId(mail.EntryID))
            {
                item.Move(@"\\Mailbox - ann@example.com\Inbox\Projects");
            }

            Assert.Same(projects, mail.Folder);
        }
    }
}
