/*
 * Keeps one cache group per calendar folder published by the signed-on providers, each bundling a
 * database, file storage, change applicator, schema, stream processor and request strategy. Groups
 * are built when the sign-on connection reports Connected and disposed on any other status, so
 * folder lookups find nothing while disconnected. Public methods find a group by folder ID, then
 * either hand incoming data to its strategy or applicator, or read items back from its database
 * and storage and merge their streams through the stream processor. Each strategy is configured
 * with this cache, and FireCacheChange and FireItemsRemoved raise CalendarUpdated for subscribers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
	/// <summary>
	/// The CalendarItemCache holds a cache of all calendar item information in a collection.
	/// </summary>
	public class CalendarItemCache : ICalendarItemCache, IDisposable
	{
		/// <summary>
		/// This structure groups the cache with its associated cache strategy, storage and processing parts.
		/// </summary>
		private class CacheGroup
		{
			public string ClientUID { get; set; }
			public ICalendarCacheStrategy Strategy { get; set; }
			public ICalendarCacheDB CacheDB { get; set; }
			public ICalendarItemCacheStorage Storage { get; set; }
			public ICalendarChangeApplicator Applicator { get; set; }
			public ICalendarCacheSchema Schema { get; set; }
			public ICalendarStreamProcessor StreamProcessor { get; set; }
		}

		public event CalendarDataChangedEventHandler CalendarUpdated;

		/// <summary>
		/// Groups are enqueued under the lock when metadata is retrieved and drained under it on
		/// disconnect or dispose; lookups enumerate the queue outside the lock, which for
		/// ConcurrentQueue walks a snapshot.
		/// </summary>
		private readonly ConcurrentQueue<CacheGroup> _cacheGroups = new ConcurrentQueue<CacheGroup>();
		private readonly object lockCacheGroupsInitialization = new object();

		private CentralSignon Signon { get; set; }
		/// <summary>
		/// The lock guards only the return of the reference, not later enumeration; because Monitor
		/// locks are reentrant, code already holding the lock can still use this property.
		/// </summary>
		private ConcurrentQueue<CacheGroup> CacheGroups
		{
			get
			{
				lock(lockCacheGroupsInitialization)
				{
					return _cacheGroups;
				}
			}
		}
		private ICalendarCacheFactory Factory { get; set; }
		private string RootDirectory { get; set; }
		private log4net.ILog Logger { get; set; }

		public CalendarItemCache(CentralSignon signon, ICalendarCacheFactory factory)
		{
			Logger = log4net.LogManager.GetLogger(typeof(Agent));
			Signon = signon;
			// Groups exist only after a Connected notification arrives through this subscription.
			Signon.OnConnectionChanged += OnADCConnectionChanged;
			Factory = factory;
		}

		public void Dispose()
		{
			Signon.OnConnectionChanged -= OnADCConnectionChanged;
			DisposeCacheGroups();
		}

		private void DisposeCacheGroups()
		{
			CacheGroup cacheGroup;
			lock (lockCacheGroupsInitialization)
			{
				// Dequeuing empties the queue, so a second disconnect or Dispose finds nothing to
				// release; only the strategy and database are disposed.
				while (CacheGroups.TryDequeue(out cacheGroup))
				{
					cacheGroup.Strategy.Dispose();
					cacheGroup.CacheDB.Dispose();
				}
			}
		}

		private void ClearCacheGroup(CacheGroup group)
		{
			// The schema is reapplied right after clearing so the database again describes the
			// properties the factory schema expects.
			group.CacheDB.Clear();
			group.CacheDB.SetSchema(group.Schema);
			group.Storage.Clear();
			group.Strategy.Clear();
		}

		private void OnADCConnectionChanged(ConnectionStatus status)
		{
			if (status == ConnectionStatus.Connected)
			{
				// Each user profile gets its own cache root under the app data folder; per-folder
				// storage lives in a subfolder named by folder ID.
				RootDirectory = System.IO.Path.Combine(FolderLocations.AppDataFolder, Signon.GetUserProfileName(), "CalendarCache");
				RetrieveCollectionMetadata();
			}
			else
			{
				DisposeCacheGroups();
			}
		}

		private CacheGroup NewCacheGroup(IADCResourceProvider provider, FolderProps folder, bool legacy)
		{
			var result = new CacheGroup()
			{
				Applicator = Factory.CreateApplicator(),
				CacheDB = Factory.CreateDB(),
				ClientUID = folder.ID,
				Schema = Factory.CreateSchema(),
				Storage = Factory.CreateStorage(),
				Strategy = legacy ? new LegacyCalendarRequestStrategy() : Factory.CreateStrategy(),
				StreamProcessor = Factory.CreateStreamProcessor()
			};

			result.CacheDB.Configure(RootDirectory, folder.ID);
			result.Storage.Configure(Path.Combine(RootDirectory, folder.ID));
			result.Applicator.Configure(result.CacheDB, result.Storage);

			// Only the collection UID is used, passed to the strategy; the collection type follows
			// the legacy flag.
			var collection = ADCCollection.Create(folder.CurrentProduct.ID, "", legacy ? ADCCollection.ADCCollectionType.CalDav : ADCCollection.ADCCollectionType.CalendarEvents);
			result.Strategy.Configure(this, result.StreamProcessor, provider, folder.ID, collection.UID, RootDirectory);
			// The cache is wiped when the stored schema is empty or lacks a property the factory
			// schema has: stored {X-UID, DTSTART} against expected {X-UID, DTSTART, loc_id} leaves
			// loc_id after Except, so it clears. Extra stored properties do not trigger a clear.
			if (!result.CacheDB.GetSchema().GetProperties().Any() || result.Schema.GetProperties().Except(result.CacheDB.GetSchema().GetProperties()).Any())
			{
				ClearCacheGroup(result);
			}

			return result;
		}

		// This function asks the providers for their metadata and caches away references to the relevant collections published
		// so we can later fend off requests for this information from said providers.
		private void RetrieveCollectionMetadata()
		{
			CacheGroup[] tempGroups;
			lock (lockCacheGroupsInitialization)
			{
				// Calendar-events folders are preferred; CalDav folders are used only when no
				// provider publishes any. ToArray builds every group before any is enqueued.
				tempGroups = Signon.Providers
					.SelectMany(provider =>
						provider.GetCalendarEventsProviderMetadata().Calendar.Folders
							.Select(folder => NewCacheGroup(provider, folder, false)))
					.ToArray();

				if (tempGroups.Length == 0)
				{
					tempGroups = Signon.Providers
						.SelectMany(provider =>
							provider.GetCalDavProviderMetadata().Calendar.Folders
								.Select(folder => NewCacheGroup(provider, folder, true)))
						.ToArray();
				}

				foreach (CacheGroup group in tempGroups)
				{
					CacheGroups.Enqueue(group);
					// Each group is enqueued before its strategy starts, so folder lookups made
					// during start-up already find it.
					group.Strategy.Start();
				}
			}
		}

		public void Clear(string mapperUID)
		{
			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if (group != null)
			{
				lock (lockCacheGroupsInitialization)
				{
					ClearCacheGroup(group);
				}

				// Subscribers receive a null ID list for a clear.
				FireCacheUpdatedMessage(mapperUID, null, (CalendarDataAction)(-1));
			}
		}

		//Returns a dictionary of events that should be updated and a list of events that should be deleted
		public IDictionary<string, SortedSet<string>> Update(string mapperUID, IEnumerable<KeyValuePair<Stream, Dictionary<string, string>>> calendarData)
		{
			//Empty list to store all event UIDs
			var outputList = new Dictionary<string, SortedSet<string>> { { "update", new SortedSet<string>() }, { "delete", new SortedSet<string>() } };

			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if(group == null)
			{
				Logger.WarnFormat("Couldn't find calendar {0} in Cache.", mapperUID);
				// Unlike the normal result, this dictionary has no "update" or "delete" keys.
				return new Dictionary<string, SortedSet<string>>();
			}

			foreach(var data in calendarData)
			{
				var requiresDelete = false;
				// The delete flag covers every ID returned for this entry; IDs are reduced to
				// their base, so "abc_3" and "abc_7" both add "abc" once. One base ID can land in
				// both sets when different entries affect it.
				var affectedIDs = group.Applicator.Apply(data.Value, data.Key, out requiresDelete);
				foreach(var ID in affectedIDs.Where(key => !string.IsNullOrWhiteSpace(key)))
				{
					if(requiresDelete)
					{
						outputList["delete"].Add(GetBaseID(ID));
					}
					else
					{
						outputList["update"].Add(GetBaseID(ID));
					}
				}
			}

			return outputList;
		}

		public bool UpdateFromString(string mapperUID, string content)
		{
			Logger.InfoFormat("Updating calendar {0} from Stream.", mapperUID);

			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if(group == null)
			{
				Logger.WarnFormat("Couldn't find calendar {0} in Cache.", mapperUID);
				return false;
			}

			// True means only that the folder was found; the strategy does the work.
			group.Strategy.CalendarItemUpdate(content);
			return true;
		}
		public bool UpdateFromStream(string mapperUID, Stream stream)
		{
			Logger.InfoFormat("Updating calendar {0} from Stream.", mapperUID);

			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if(group == null)
			{
				Logger.WarnFormat("Couldn't find calendar {0} in Cache.", mapperUID);
				return false;
			}

			group.Strategy.CalendarItemUpdate(stream);
			return true;
		}

		public bool DeleteFromStream(string mapperUID, Stream stream)
		{
			Logger.InfoFormat("Deleting item from calendar {0} from Stream.", mapperUID);

			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if(group == null)
			{
				Logger.WarnFormat("Couldn't find calendar {0} in Cache.", mapperUID);
				return false;
			}

			group.Strategy.CalendarItemDeleted(stream);
			return true;
		}

		public void FireCacheChange(string folderId, IEnumerable<string> ids)
		{
			FireCacheUpdatedMessage(folderId, ids, CalendarDataAction.Edit);
		}

		public void FireItemsRemoved(string folderId, IEnumerable<string> ids)
		{
			FireCacheUpdatedMessage(folderId, ids, CalendarDataAction.OnlyRemove);
		}

		private void FireCacheUpdatedMessage(string folderId, IEnumerable<string> ids, CalendarDataAction action)
		{
			// With no subscriber nothing is raised or logged.
			if (CalendarUpdated != null)
			{
				Logger.InfoFormat("Firing update message ({0}) for calendar {1} in Cache.", folderId, action);
				CalendarUpdated(new CalendarDataChange(folderId, ids, action));
			}
		}

		public ICalendarCacheSchema GetSchema(string mapperUID)
		{
			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			// An unknown folder yields an empty schema rather than null.
			return group == null ? new CalendarCacheSchema(new List<string>()) : group.CacheDB.GetSchema();
		}

		public IEnumerable<string> GetItemIdentifiers(string mapperUID)
		{
			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if(group == null)
			{
				return new List<string>();
			}

			// Items are grouped by the base of their X-UID, each group kept ordinally sorted by
			// DTSTART after every add.
			var archivedBase = group.CacheDB.GetAll().Aggregate(new Dictionary<string, List<ICalendarCacheDBItem>>(), (accumulator, item) =>
			{
				var ID = GetBaseID(item.Properties["X-UID"]);
				if(!accumulator.ContainsKey(ID)) accumulator[ID] = new List<ICalendarCacheDBItem>();
				accumulator[ID].Add(item);
				accumulator[ID].Sort((first, second) => string.CompareOrdinal(first.Properties["DTSTART"], second.Properties["DTSTART"]));
				return accumulator;
			});

			// Groups are ordered by their earliest DTSTART, then flattened to full X-UIDs:
			// "a_2"(DTSTART "1"), "a_1"("3"), "b"("2") gives a:[a_2,a_1], b:[b], ordered a then b,
			// so a_2, a_1, b.
			var sortedItems = archivedBase.Values.OrderBy(item => item[0].Properties["DTSTART"]);
			return sortedItems.SelectMany(item => item.Select(internalItem => internalItem.Properties["X-UID"]));
		}

		private static string GetBaseID(string id)
		{
			// The base is the text before the first underscore: "x_y_z" gives "x"; an ID without
			// one is returned whole.
			var index = id.IndexOf('_');
			return index >= 0 ? id.Substring(0, index) : id;
		}

		public Stream GetItems(string mapperUID, IEnumerable<string> ids)
		{
			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if(group == null)
			{
				return new MemoryStream();
			}

			// Requested IDs are base IDs, so asking for "a" returns every stored identifier whose
			// base is "a", such as "a", "a_1" and "a_2".
			var resolvedIDs = group.CacheDB.GetIdentifiers().Where(id => ids.Contains(GetBaseID(id)));
			var dbItems = group.CacheDB.Get(resolvedIDs);
			// The loc_id property locates each item's content in the group's storage.
			var streams = dbItems.Select(item => group.Storage.GetStream(item.Properties["loc_id"]));
			return group.StreamProcessor.Aggregate(streams);
		}

		public Stream GetAllItems(string mapperUID)
		{
			var group = CacheGroups.FirstOrDefault(group_ => group_.ClientUID == mapperUID);
			if(group == null)
			{
				return new MemoryStream();
			}

			// Items are ordered by X-UID here, not by DTSTART as in GetItemIdentifiers.
			return group.StreamProcessor.Aggregate(group.CacheDB.GetAll().OrderBy(i => i.Properties["X-UID"])
				.Select(item => group.Storage.GetStream(item.Properties["loc_id"])));
		}
	}
}
