/*
 * Tests SLAM's list item receivers against the example site's lists. Each add, update or delete of
 * a configured item must yield exactly one SQL statement. Unconfigured lists and sites write
 * nothing, and items of a content type go to that type's table. A missing required field or a
 * stopped database is logged as an event while the item still saves. GuardProfile and GuardedItems
 * stand in for an integrator's type profile: GuardedItems refuses deletes, and its static events
 * let a test hold a receiver on another thread.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.Example;
using Slam.SharePoint;
using StructureMap;
using Xunit;

namespace Slam.Tests
{
    /// <summary>
    /// Items of lists with SLAM's receivers registered as the host example does.
    /// </summary>
    public class SynchronizationTests
    {
        public SynchronizationTests()
        {
            // Drains statements from earlier tests so each test counts only its own.
            Env.TakeStatements();
        }

        private static SPListItem Add(SPList list, string title)
        {
            SPListItem item = list.Items.Add();
            item["Title"] = title;
            // Update is what fires the receivers that write the statements checked below.
            item.Update();
            return item;
        }

        [Fact]
        public void AddUpdateAndDeleteWriteOneStatementEach()
        {
            SPList list = Env.Web.Lists["Products"];
            SPListItem item = Add(list, "Widget");
            string insert = Assert.Single(Env.TakeStatements());
            Assert.StartsWith("INSERT INTO [SLAM].[Products] ([ListID], [ListItemID], [Title], [SlamId], [CreatedBy], [ModifiedBy])", insert);
            // Parameters follow the column order, so @p0 is ListID, @p1 ListItemID, @p2 Title and
            // @p5 ModifiedBy, the current user; the newline after @p1 stops item 1 from matching
            // 12.
            Assert.Contains("@p0 = '" + list.ID + "'", insert);
            Assert.Contains("@p1 = " + item.ID + Environment.NewLine, insert);
            Assert.Contains("@p2 = N'Widget'", insert);
            Assert.Contains("@p5 = N'" + Environment.UserName + "'", insert);

            item["Title"] = "Gadget";
            item.Update();
            // The update sets only Title, SlamId and ModifiedBy, so its parameters renumber from
            // those in the insert.
            Assert.StartsWith("UPDATE [SLAM].[Products] SET [Title] = @p2, [SlamId] = @p3, [ModifiedBy] = @p4 WHERE", Assert.Single(Env.TakeStatements()));

            list.GetItemById(item.ID).Delete();
            Assert.StartsWith("DELETE FROM [SLAM].[Products] WHERE [ListID] = @p0 AND [ListItemID] = @p1", Assert.Single(Env.TakeStatements()));
            Assert.Throws<ArgumentException>(() => list.GetItemById(item.ID));
        }

        [Fact]
        public void UnconfiguredListsAndSitesWriteNothing()
        {
            // Neither the new Notes list nor Tasks, configured for another site collection, leads
            // to a statement.
            Add(ExampleSite.CreateList(Env.Web, "Notes", false), "Memo");
            Add(Env.Web.Lists["Tasks"], "Configured for another site collection");
            Assert.Empty(Env.TakeStatements());
        }

        [Fact]
        public void ContentTypeItemsWriteToTheirTypeTable()
        {
            SPList list = ExampleSite.CreateList(Env.Web, "Library", false);
            list.ContentTypes.Add(new SPContentType("0x0101", list.ContentTypes, "Document"));
            SPListItem item = list.Items.Add();
            item["ContentTypeId"] = "0x0101";
            item["Title"] = "Report";
            item.Update();
            // The item's content type Document, not the list name, picks the table, and the column
            // list has no SlamId.
            Assert.StartsWith("INSERT INTO [SLAM].[Document] ([ListID], [ListItemID], [Title], [CreatedBy], [ModifiedBy])", Assert.Single(Env.TakeStatements()));
        }

        [Fact]
        public void MissingRequiredFieldIsLoggedAndTheItemSaved()
        {
            SPList list = ExampleSite.CreateList(Env.Web, "Orders", false);
            // Counts the events beforehand so the check below looks only at the ones this add
            // logs.
            int events = Env.SlamEvents().Length;
            Add(list, "Order");
            // The item is saved with no statement written, and the SlamException naming the
            // Customer field is logged as an event.
            Assert.Equal(1, list.Items.Count);
            Assert.Empty(Env.TakeStatements());
            Assert.Contains(Env.SlamEvents().Skip(events), e => e.Contains("Slam.Exceptions.SlamException: Required field Customer"));
        }

        [Fact]
        public void UnreachableDatabaseIsLoggedAndTheItemSaved()
        {
            SPList list = Env.Web.Lists["Products"];
            int events = Env.SlamEvents().Length, count = list.Items.Count;
            Env.Server.Stop();
            try
            {
                Add(list, "Offline");
            }
            finally
            {
                // Restarts the server even if Add throws, so later tests still reach the database.
                Env.Server.Start();
            }
            Assert.Equal(count + 1, list.Items.Count);
            Assert.Contains(Env.SlamEvents().Skip(events), e => e.Contains("SqlException"));
        }

        [Fact]
        public void CancelDeleteFromATypeProfileKeepsTheItem()
        {
            SPList list = ExampleSite.CreateList(Env.Web, "Guarded", false);
            SPListItem item = Add(list, "Keep me");
            // The receiver turns GuardedItems' CancelDelete exception into an SPException with the
            // same message, and the item stays.
            SPException ex = Assert.Throws<SPException>(() => item.Delete());
            Assert.Equal("Guarded items stay", ex.Message);
            Assert.Equal("Keep me", list.GetItemById(item.ID)["Title"]);
        }

        [Fact]
        public void AReceiverRunningOnAnotherThreadLeavesThisThreadsContextToBeReset()
        {
            SPListItem guarded = Add(ExampleSite.CreateList(Env.Web, "Guarded", false), "Held");
            GuardedItems.Entered = new ManualResetEventSlim();
            GuardedItems.Release = new ManualResetEventSlim();
            Thread other = new Thread(() => guarded.Update());
            other.Start();
            try
            {
                // Waits up to ten seconds for the other thread to be held inside SlamUpdate before
                // the concurrent add on this thread.
                Assert.True(GuardedItems.Entered.Wait(10000));
                // Flagged as the field control flags an item it saved itself: ItemAdding's dry run
                // rolls back, and ItemAdded only removes the flag, so only the reset commits again.
                SPListItem item = Env.Web.Lists["Products"].Items.Add();
                item["Title"] = "Concurrent";
                item.Properties["SLAMSynchronousUpdate"] = true;
                item.Update();
                Assert.True(SlamItemContext.CommitActivity);
            }
            finally
            {
                // Resets this thread's context first, then lets the held update finish and waits
                // for it; clearing Release stops later SlamUpdate calls from blocking.
                SlamItemContext.ResetContext();
                GuardedItems.Release.Set();
                other.Join();
                GuardedItems.Release = null;
            }
        }
    }

    /// <summary>
    /// An integrator's type profile: its own list item extensions refuse deletes.
    /// </summary>
    public class GuardProfile : Slam.StructureMap.ITypeProfile
    {
        public void CreateProfile(Registry registry, string profileName)
        {
            // Maps IListItemExtensions to GuardedItems only under the given profile name.
            registry.Profile(profileName, profile => profile.For<IListItemExtensions>().Use<GuardedItems>());
        }
    }

    /// <summary>
    /// List item extensions that never write: SlamUpdate can be held by a test, and SlamDelete
    /// always refuses.
    /// </summary>
    public class GuardedItems : IListItemExtensions
    {
        public ConfiguredType GetSlamConfiguredType(SPListItem item) { return null; }
        public string GetUniqueId(SPListItem item, bool runElevated, bool allowUnsafeUpdates) { return null; }
        /// <summary>
        /// Set by a test, hold an update of a guarded item until released.
        /// </summary>
        public static ManualResetEventSlim Entered, Release;

        public void SlamUpdate(SPListItem item, bool commitActivity, bool ignoreRequiredFields, bool validateOnly, string userName, bool isNew)
        {
            // With Release unset, as in most tests, the update returns at once; otherwise it
            // signals Entered and blocks until the test sets Release.
            if (Release != null)
            {
                Entered.Set();
                Release.Wait();
            }
        }

        public bool SlamDelete(SPListItem item, bool commitActivity, bool ignoreRequiredFields, string userName)
        {
            // The CancelDelete entry in Data marks this exception as cancelling the delete, which
            // the test sees as an SPException with this message.
            Exception ex = new InvalidOperationException("Guarded items stay");
            ex.Data["CancelDelete"] = true;
            throw ex;
        }
    }
}
