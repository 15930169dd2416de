/*
 * Handles SharePoint item add, update and delete events by passing each item to the SLAM extension
 * methods SlamUpdate and SlamDelete, and writes exceptions from that work to the Windows
 * Application event log instead of rethrowing them. Each handler takes its own static lock and
 * raises a per-thread count of running receivers. Only the outermost receiver on a thread resets
 * SlamItemContext before the count is lowered again. A list item property named
 * SLAMSynchronousUpdate, set by the ID field control's SaveItem, tells the after-events that SLAM
 * work already ran, so they only remove the flag.
 */
using System;
using System.Data.Linq;
using System.Xml.XPath;
using System.Web;

using Microsoft.SharePoint;

using Slam;
using Slam.Data;
using Slam.SharePoint;
using Slam.Configuration;
using System.Collections;
using System.Diagnostics;

namespace Slam
{
    /// <summary>
    /// The item event receiver class that handles the configured event types
    /// </summary>
    public class ContentTypeEventManager : SPItemEventReceiver
    {
        /// <summary>
        /// The count of how many events are currently running on this thread
        /// </summary>
        [ThreadStatic]
        internal static int _runningReceivers = 0;
        /// <summary>
        /// The object that is used to lock the create event
        /// </summary>
        internal static readonly object _createLock = new object();
        /// <summary>
        /// The object that is used to lock the delete event
        /// </summary>
        internal static readonly object _deleteLock = new object();
        /// <summary>
        /// The object that is used to lock the update event
        /// </summary>
        internal static readonly object _updateLock = new object();
        /// <summary>
        /// The object that is used to lock the synchronous create event
        /// </summary>
        internal static readonly object _synchCreateLock = new object();
        /// <summary>
        /// The object that is used to lock the synchronous update event
        /// </summary>
        internal static readonly object _synchUpdateLock = new object();

        /// <summary>
        /// Handles the ItemAdding synchronous event
        /// </summary>
        /// <param name="properties">The properties of the event</param>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // Monitor locks are reentrant on the same thread, so a receiver fired on this thread
            // while this one runs can take the lock again, while other threads wait for it.
            lock (_synchCreateLock)
            {
                // The count is raised before any work, so receivers nested on this thread see a
                // value above 1 and leave the shared context alone.
                _runningReceivers++;
                try
                {
                    #region Update the currently "adding" item
                    base.ItemAdding(properties);
                    // Only the site and web IDs of this web are used, to reopen them under the
                    // elevated account.
                    using (var site = properties.OpenWeb())
                    {
                        SPSecurity.RunWithElevatedPrivileges(() =>
                        {
                            // The SPSite has to be built inside the elevated delegate to run as
                            // the elevated account; the outer site object would keep the caller's
                            // identity.
                            using (SPSite elevatedSite = new SPSite(site.Site.ID))
                            {
                                using (SPWeb elevatedWeb = elevatedSite.AllWebs[site.ID])
                                {
                                    SPList list = elevatedWeb.Lists[properties.ListId];
                                    // ItemAdding has no ListItem yet, so a new item in memory
                                    // stands in for the one being added, filled from
                                    // AfterProperties, the values submitted for it.
                                    SPListItem curitem = list.Items.Add();
                                    foreach (System.Collections.DictionaryEntry entry in properties.AfterProperties)
                                    {
                                        curitem[entry.Key.ToString()] = entry.Value;
                                    }
                                    curitem.SlamUpdate(false, false, false, properties.UserLoginName, true);
                                }
                            }
                        });
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // The error is logged, not rethrown, so a failure here does not cancel the
                    // add; the event source is created on first use under the elevated account.
                    SPSecurity.RunWithElevatedPrivileges(() =>
                    {
                        if (!EventLog.SourceExists("SLAM"))
                        {
                            EventLog.CreateEventSource("SLAM", "Application");
                        }
                        EventLog.WriteEntry("SLAM", ex.ToString(), EventLogEntryType.Error);
                    });
                }

                // Only the outermost receiver on this thread, with a count of exactly 1, resets
                // SlamItemContext; a nested call sees 2 or more and leaves the context to its
                // caller.
                if (_runningReceivers == 1)
                {
                    SlamItemContext.ResetContext();
                }
                _runningReceivers--;
            }
        }

        /// <summary>
        /// Handles the ItemAdded event
        /// </summary>
        /// <param name="properties">The properties of the event</param>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            lock (_createLock)
            {
                _runningReceivers++;
                base.ItemAdded(properties);

                
                // The flag is present when the ID field control saved the item and ran SlamUpdate
                // itself, so this path runs SLAM only for items saved some other way.
                if (properties.ListItem.Properties["SLAMSynchronousUpdate"] == null)
                {
                    try
                    {
                        properties.ListItem.SlamUpdate(true, false, false, properties.UserLoginName, true);
                    }
                    catch (Exception ex)
                    {
                        SPSecurity.RunWithElevatedPrivileges(() =>
                        {
                            if (!EventLog.SourceExists("SLAM"))
                            {
                                EventLog.CreateEventSource("SLAM", "Application");
                            }
                            EventLog.WriteEntry("SLAM", ex.ToString(), EventLogEntryType.Error);
                        });
                    }
                }
                else
                {
                    // Event firing is off while the flag is removed, so this save does not raise
                    // ItemUpdated and run SLAM again; finally turns it back on even if the save
                    // fails.
                    EventFiringEnabled = false;
                    try
                    {
                        properties.ListItem.Properties.Remove("SLAMSynchronousUpdate");
                        // SystemUpdate(false) stores the property bag change without creating a
                        // new item version.
                        properties.ListItem.SystemUpdate(false);
                    }
                    catch (Exception ex)
                    {
                        SPSecurity.RunWithElevatedPrivileges(() =>
                        {
                            if (!EventLog.SourceExists("SLAM"))
                            {
                                EventLog.CreateEventSource("SLAM", "Application");
                            }
                            EventLog.WriteEntry("SLAM", ex.ToString(), EventLogEntryType.Error);
                        });
                    }
                    finally
                    {
                        EventFiringEnabled = true;
                    }
                }

                
                if (_runningReceivers == 1)
                {
                    SlamItemContext.ResetContext();
                }
                _runningReceivers--;
            }
        }
        /// <summary>
        /// Handles the ItemUpdating synchronous event
        /// </summary>
        /// <param name="properties">The properties of the event</param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            lock (_synchUpdateLock)
            {
                _runningReceivers++;
                base.ItemUpdating(properties);
                try
                {
                    // Unlike ItemAdding, the real item exists here; the pending AfterProperties
                    // values are copied onto it in memory so SlamUpdate sees the new values.
                    SPListItem curitem = properties.ListItem;
                    foreach (System.Collections.DictionaryEntry entry in properties.AfterProperties)
                    {
                        curitem[entry.Key.ToString()] = entry.Value;
                    }
                    curitem.SlamUpdate(true, false, true, properties.UserLoginName, false);
                }
                catch (Exception ex)
                {
                    SPSecurity.RunWithElevatedPrivileges(() =>
                    {
                        if (!EventLog.SourceExists("SLAM"))
                        {
                            EventLog.CreateEventSource("SLAM", "Application");
                        }
                        EventLog.WriteEntry("SLAM", ex.ToString(), EventLogEntryType.Error);
                    });
                }

                if (_runningReceivers == 1)
                {
                    SlamItemContext.ResetContext();
                }
                _runningReceivers--;
            }
        }

        /// <summary>
        /// Handles the ItemUpdated event
        /// </summary>
        /// <param name="properties">The properties of the event</param>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            lock (_updateLock)
            {
                _runningReceivers++;
                base.ItemUpdated(properties);

                // This is the same flag check as in ItemAdded: a save driven by the control
                // already ran SLAM, so only the flag is cleared.
                if (properties.ListItem.Properties["SLAMSynchronousUpdate"] == null)
                {
                    try
                    {
                        // The last argument is false here and true in ItemAdded, the same
                        // add/update split that the ID field control's SaveItem uses.
                        properties.ListItem.SlamUpdate(true, false, false, properties.UserLoginName, false);
                    }
                    catch (Exception ex)
                    {
                        SPSecurity.RunWithElevatedPrivileges(() =>
                        {
                            if (!EventLog.SourceExists("SLAM"))
                            {
                                EventLog.CreateEventSource("SLAM", "Application");
                            }
                            EventLog.WriteEntry("SLAM", ex.ToString(), EventLogEntryType.Error);
                        });
                    }
                }
                else
                {
                    // This is off for the same reason as in ItemAdded: the SystemUpdate below must
                    // not raise this event again.
                    EventFiringEnabled = false;
                    try
                    {
                        properties.ListItem.Properties.Remove("SLAMSynchronousUpdate");
                        properties.ListItem.SystemUpdate(false);
                    }
                    catch (Exception ex)
                    {
                        SPSecurity.RunWithElevatedPrivileges(() =>
                        {
                            if (!EventLog.SourceExists("SLAM"))
                            {
                                EventLog.CreateEventSource("SLAM", "Application");
                            }
                            EventLog.WriteEntry("SLAM", ex.ToString(), EventLogEntryType.Error);
                        });
                    }
                    finally
                    {
                        EventFiringEnabled = true;
                    }
                }

                if (_runningReceivers == 1)
                {
                    SlamItemContext.ResetContext();
                }
                _runningReceivers--;
            }
        }

        /// <summary>
        /// Handles the ItemDeleting sychronous event
        /// </summary>
        /// <param name="properties">The properties of the event</param>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            lock (_deleteLock)
            {
                _runningReceivers++;
                base.ItemDeleting(properties);
                try
                {
                    // If SlamDelete returns false, the delete is cancelled quietly with
                    // CancelNoError, so no error page appears; if it returns true, the delete goes
                    // ahead.
                    properties.Cancel = !properties.ListItem.SlamDelete(true, false, properties.UserLoginName);
                    if (properties.Cancel)
                    {
                        properties.Status = SPEventReceiverStatus.CancelNoError;
                    }
                }
                catch (Exception ex)
                {
                    SPSecurity.RunWithElevatedPrivileges(() =>
                    {
                        if (!EventLog.SourceExists("SLAM"))
                        {
                            EventLog.CreateEventSource("SLAM", "Application");
                        }
                        EventLog.WriteEntry("SLAM", ex.ToString(), EventLogEntryType.Error);
                    });
                    // An exception by itself lets the delete proceed. It is cancelled with the
                    // exception message shown only when the exception's Data holds a CancelDelete
                    // entry that is true. For example, Data["CancelDelete"] = true gives
                    // CancelWithError with ex.Message as the error text.
                    foreach (DictionaryEntry item in ex.Data)
                    {
                        if (item.Key.ToString() == "CancelDelete" && (bool)item.Value)
                        {
                            properties.Cancel = true;
                            properties.ErrorMessage = ex.Message;
                            properties.Status = SPEventReceiverStatus.CancelWithError;
                            break;
                        }
                    }
                }

                // The same outermost-receiver rule applies as in the other handlers.
                if (_runningReceivers == 1)
                {
                    SlamItemContext.ResetContext();
                }
                _runningReceivers--;
            }
        }

    }
}
