/*
 * Tracks the open alarms of each asset in the openedAlarms repository and publishes alarm changes
 * to message broker topics. The first time an asset is needed, its open alarms are loaded from
 * alarmAgent, filtered by CanManage and stored. Merge folds incoming alarm events into that stored
 * list and sends only the assets whose list changed. SendSnapshots replaces an asset's stored list
 * outright and always sends it. Both run under one lock, and every overload funnels into these two
 * methods; assets listed in AssetsGuidsToTrace are also logged at Info level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public class MessageBrokerAlarmManagerClient : IAlarmManagerClient
    {
        /// <summary>
        /// Holds system alarm codes per asset type under the key "sysalarms_{type}", each entry
        /// expiring one hour after it is loaded.
        /// </summary>
        private readonly MemoryCache memoryCache;
        private readonly IMessageBroker messageBroker;
        private readonly IOpenedAlarmsRepository openedAlarms;
        private readonly IMapperResolver mapper;
        private readonly IAlarmAgent alarmAgent;

        private readonly IStatusMap statusMap;
        private readonly IAlarmManagerClientSysAlarmsConfig sysAlarmsConfig;
        private readonly IAlarmManagerClientConfig clientConfig;
        /// <summary>
        /// Merge and SendSnapshots take this lock, so their read, change and store steps on
        /// openedAlarms don't interleave with each other.
        /// </summary>
        private readonly object syncRoot = new object();

        public MessageBrokerAlarmManagerClient(IMessageBroker messageBroker, IOpenedAlarmsRepository openedAlarms,
            IMapperResolver mapper, IAlarmAgent alarmAgent, IStatusMap statusMap,
            IAlarmManagerClientSysAlarmsConfig sysAlarmsConfig,
            IAlarmManagerClientConfig clientConfig)
        {
            memoryCache = new MemoryCache(new MemoryCacheOptions());

            this.messageBroker = messageBroker;
            this.openedAlarms = openedAlarms;
            this.mapper = mapper;
            this.alarmAgent = alarmAgent;
            this.statusMap = statusMap;
            this.sysAlarmsConfig = sysAlarmsConfig;
            // A null config falls back to a default instance, so later reads of AssetsGuidsToTrace
            // don't hit a null clientConfig.
            this.clientConfig = clientConfig ?? new AlarmManagerClientConfig();
        }

        /// <summary>
        /// An alarm whose asset the status map doesn't know counts as non-system, so CanManage
        /// accepts it when ManageSysAlarms is off.
        /// </summary>
        private bool IsSystemAlarm(Alarm a)
        {
            var asset = statusMap.Asset.Get(a.AssociatedAsset);
            if (asset == null)
            {
                return false;
            }

            // On a cache miss, the codes for this asset type are fetched once and reused by later
            // calls until the entry expires.
            if (!memoryCache.TryGetValue($"sysalarms_{asset.Type}", out List<AlarmCodes> codes))
            {
                codes = alarmAgent.SelectSystemAlarmCodes(asset.Type).ToList();
                memoryCache.Set($"sysalarms_{asset.Type}", codes, new MemoryCacheEntryOptions
                {
                    AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1)
                });
            }

            return codes.Select(ac => ac.AlarmCode).Contains(a.Code);
        }

        /// <summary>
        /// There are two modes. With ManageSysAlarms off, every alarm except system alarms is
        /// managed. With it on, only codes listed in ManagedSysAlarmsCodes are managed, and
        /// IsSystemAlarm is skipped by short-circuit. For example, with the flag on and codes {A},
        /// an alarm with code B is rejected even when it isn't a system alarm.
        /// </summary>
        private bool CanManage(Alarm a) =>
            (!sysAlarmsConfig.ManageSysAlarms && !IsSystemAlarm(a))
            || (sysAlarmsConfig.ManageSysAlarms && sysAlarmsConfig.ManagedSysAlarmsCodes.Contains(a.Code));


        /// <summary>
        /// Returns the asset's open alarms stamped with an end time, and may load them from
        /// alarmAgent first. Nothing is removed from openedAlarms here. A blank uid, or an asset
        /// that is neither stored nor known to the status map, yields an empty sequence.
        /// </summary>
        public IEnumerable<Alarm> GetAlarmsToCloseCurrentOpenedAlarms(string assetUid, DateTime? closeTime)
        {
            if (string.IsNullOrWhiteSpace(assetUid))
            {
                return Enumerable.Empty<Alarm>();
            }

            var currentAlarms = mapper.Map<AssetAlarms>(GetCurrentOpenedAssetAlarms(assetUid)
                                                       ?? new AssetAlarms
                                                       {
                                                           AssetUid = assetUid,
                                                           Alarms = Enumerable.Empty<Alarm>()
                                                       });
            foreach (var alarm in currentAlarms.Alarms)
            {
                // Every alarm gets the same end time; without closeTime, the current Clock time is
                // read once per alarm.
                alarm.EndTime = closeTime ?? Clock.Now;
            }

            Logger.Debug($"GetAlarmsToCloseCurrentOpenedAlarms for {assetUid} {JsonSerializer.Serialize(currentAlarms.Alarms)}");
            // The uid is matched against the trace list case-insensitively, by upper-casing both
            // sides.
            if (clientConfig.AssetsGuidsToTrace.Select(x=>x.ToUpperInvariant()).Contains(assetUid.ToUpperInvariant()))
            {
                Logger.Info($"GetAlarmsToCloseCurrentOpenedAlarms for {assetUid} {JsonSerializer.Serialize(currentAlarms.Alarms)}");
            }
            return currentAlarms.Alarms.ToList();
        }

        /// <summary>
        /// Reads only the repository and never loads from alarmAgent, so an asset that hasn't been
        /// loaded yet returns null.
        /// </summary>
        public AssetAlarms GetCurrentOpenedAlarmsCopy(string assetUid)
        {
            if (openedAlarms.TryGetValue(assetUid, out var alarms))
            {
                return mapper.Map<AssetAlarms>(alarms);
            }
            return null;
        }

        /// <summary>
        /// Returns the stored list, or on a miss loads and stores it. When the asset is unknown it
        /// returns null without storing anything, and Merge's catch block then logs that asset and
        /// goes on.
        /// </summary>
        private AssetAlarms GetCurrentOpenedAssetAlarms(string assetUid)
        {
            if (!openedAlarms.TryGetValue(assetUid, out var alarms))
            {
                var asset = statusMap.Asset.Get(assetUid);
                if (asset == null)
                {
                    Logger.Error($"Cannot get alarms - asset not found {assetUid}");
                    return null;
                }
                // Only manageable alarms are kept, so the stored list follows the same CanManage
                // rule that Merge applies to incoming alarms.
                var currentAlarms = alarmAgent.Select(asset.Type, assetUid, 0, false).Where(a => CanManage(a)).ToList();
                foreach (var alarm in currentAlarms)
                {
                    // Parameters are attached to each alarm because Merge compares them when
                    // matching an incoming alarm to a stored one.
                    alarm.Parameters = alarmAgent.SelectParameter(asset.Type, alarm.Id).ToList();
                }
                
                alarms = new AssetAlarms{ AssetUid = assetUid, Alarms = currentAlarms};
                openedAlarms.Set(assetUid, alarms);

                Logger.Debug($"Loaded alarms for asset {assetUid} - {JsonSerializer.Serialize(currentAlarms)}");
                if (clientConfig.AssetsGuidsToTrace.Select(x=>x.ToUpperInvariant()).Contains(assetUid.ToUpperInvariant()))
                {
                    Logger.Info($"Loaded alarms for asset {assetUid} - {JsonSerializer.Serialize(currentAlarms)}");
                }
            }
            return alarms;
        }

        public void Merge(IEnumerable<Alarm> alarms, IEnumerable<string> topics)
        {
            lock (syncRoot)
            {
                var toSend = new List<AssetAlarms>();

                // Incoming alarms are grouped by asset, and each group is merged on its own; an
                // exception in one group doesn't stop the rest.
                foreach (var assetAlarms in mapper.Map<IEnumerable<Alarm>>(alarms).GroupBy(a => a.AssociatedAsset))
                {
                    try
                    {
                        Logger.Debug($"Received AssetAlarms for {assetAlarms.Key}: \n {JsonSerializer.Serialize(assetAlarms)}");
                        if (clientConfig.AssetsGuidsToTrace.Select(x=>x.ToUpperInvariant()).Contains(assetAlarms.Key.ToUpperInvariant()))
                        {
                            Logger.Info($"Received AssetAlarms for {assetAlarms.Key}: \n {JsonSerializer.Serialize(assetAlarms)}");
                        }

                        // The stored list is copied into a working list, which collects both open
                        // and newly closed alarms before the store step.
                        var currentAlarms = GetCurrentOpenedAssetAlarms(assetAlarms.Key).Alarms.ToList();
                        var updatedCurrentAlarms = false;

                        foreach (var incomingAlarm in assetAlarms)
                        {
                            if (!CanManage(incomingAlarm))
                            {
                                Logger.Debug(
                                    $"Received alarm for {assetAlarms.Key} discarded because cannot be managed: \n {JsonSerializer.Serialize(incomingAlarm)}");
                                continue;
                            }

                            // An alarm matches when IsSameAlarm holds and its parameters are equal
                            // once every "AlarmType" entry is ignored. If the stored alarm's
                            // Parameters is null, the comparison yields null and "== true" fails,
                            // so it never matches.
                            var alarm = currentAlarms.FirstOrDefault(a => Alarm.IsSameAlarm(a, incomingAlarm)
                                                                          &&
                                                                          a.Parameters?.Where(p =>
                                                                                  !p.Key.Equals("AlarmType"))
                                                                              .ToList()
                                                                              .AreParametersEquals(
                                                                                  incomingAlarm.Parameters?.Where(p =>
                                                                                          !p.Key.Equals("AlarmType"))
                                                                                      .ToList()) == true);

                            // An open incoming alarm is added only when no match exists, so a
                            // repeated open of the same alarm changes nothing.
                            if (!incomingAlarm.EndTime.HasValue)
                            {
                                if (alarm == null)
                                {
                                    currentAlarms.Add(incomingAlarm);
                                    updatedCurrentAlarms = true;
                                }
                            }
                            else
                            {
                                // A closed incoming alarm replaces its open match. A closed alarm
                                // with no match is dropped, and nothing is sent for it.
                                if (alarm != null)
                                {
                                    currentAlarms.Remove(alarm);
                                    // The closed alarm stays in the working list so it is sent,
                                    // and the store step below filters it out.
                                    currentAlarms.Add(incomingAlarm);
                                    updatedCurrentAlarms = true;
                                }
                            }
                        }

                        if (updatedCurrentAlarms)
                        {
                            Logger.Debug($"Updating openedAlarms for {assetAlarms.Key}: \n {JsonSerializer.Serialize(currentAlarms)}");
                            if (clientConfig.AssetsGuidsToTrace.Select(x=>x.ToUpperInvariant()).Contains(assetAlarms.Key.ToUpperInvariant()))
                            {
                                Logger.Info($"Updating openedAlarms for {assetAlarms.Key}: \n {JsonSerializer.Serialize(currentAlarms)}");
                            }

                            // Only open alarms are stored, while all of them, closed ones
                            // included, are sent. For example, stored {X open} plus incoming X
                            // closed gives stored {} and sends [X closed].
                            openedAlarms.Set(assetAlarms.Key,
                                new AssetAlarms{Alarms = currentAlarms.Where(a => !a.EndTime.HasValue).ToList(), AssetUid = assetAlarms.Key});
                            toSend.Add(new AssetAlarms() {Alarms = currentAlarms, AssetUid = assetAlarms.Key});
                        }
                    }
                    catch (Exception e)
                    {

                        // Logs the incoming group next to the stored state for this asset; that
                        // asset adds nothing to toSend.
                        openedAlarms.TryGetValue(assetAlarms.Key, out var aa);
                        Logger.Error($@"
                    Error processing AssetAlarms \n
                    Incoming:  {JsonSerializer.Serialize(assetAlarms)}
                    CurrentOpened: {JsonSerializer.Serialize(aa)}
                    Exception: {e}   
                    ");
                    }
                }

                // One send follows all groups; when toSend is empty, SendToAlarmManager loops over
                // no batches and nothing goes out.
                SendToAlarmManager(toSend, topics);
            }
        }

        public void Merge(Alarm alarm, string topic)
        {
            Merge(new List<Alarm> { alarm }, new List<string>() { topic });
        }

        public void Merge(IEnumerable<Alarm> alarms, string topic)
        {
            Merge(alarms, new List<string>() { topic });
        }

        public void Merge(Alarm alarm, IEnumerable<string> topics)
        {
            Merge(new List<Alarm> { alarm }, topics);
        }

        /// <summary>
        /// Splits the assets into chunks of up to 500, and sends each chunk as one AlarmCollection
        /// to all topics. For example, 1200 assets give three messages of 500, 500 and 200. A
        /// failed send is logged, and the remaining batches are still sent.
        /// </summary>
        private void SendToAlarmManager(IEnumerable<AssetAlarms> toSend, IEnumerable<string> topics)
        {

            foreach (var batch in toSend.Batch(500))
            {
                Logger.Debug($"Sending alarms batch:");
                foreach (var assetAlarms in batch)
                {
                    Logger.Debug(JsonSerializer.Serialize(assetAlarms) ?? "");
                    if (clientConfig.AssetsGuidsToTrace.Select(x=>x.ToUpperInvariant()).Contains(assetAlarms.AssetUid.ToUpperInvariant()))
                    {
                        Logger.Info($"Sending alarms {JsonSerializer.Serialize(assetAlarms)} topics {String.Join(",",topics)}");
                    }
                }
                // With no topics the batches are only logged, never sent.
                if (topics.Any())
                {
                    if (!messageBroker.Send(topics.ToArray(), new AlarmCollection(batch)))
                    {
                        Logger.Error("Error sending AlarmCollection via messageBroker");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Merge, this doesn't read the stored state: each asset's stored list is
        /// overwritten with its open, manageable alarms, and the asset is always sent.
        /// </summary>
        public void SendSnapshots(IEnumerable<AssetAlarms> assetAlarms, IEnumerable<string> topics)
        {
            lock (syncRoot)
            {
                var toSend = new List<AssetAlarms>();
                foreach (var aa in mapper.Map<IEnumerable<AssetAlarms>>(assetAlarms))
                {
                    var currentAlarms = aa.Alarms.Where(a => !a.EndTime.HasValue && CanManage(a)).ToList();
                    Logger.Debug($"Updating openedAlarms for {aa.AssetUid}: \n {JsonSerializer.Serialize(currentAlarms)}");
                    if (clientConfig.AssetsGuidsToTrace.Select(x=>x.ToUpperInvariant()).Contains(aa.AssetUid.ToUpperInvariant()))
                    {
                        Logger.Info($"Updating openedAlarms for {aa.AssetUid}: \n {JsonSerializer.Serialize(currentAlarms)}");
                    }

                    openedAlarms.Set(aa.AssetUid, new AssetAlarms() { Alarms = currentAlarms, AssetUid = aa.AssetUid });
                    // The sent list keeps closed alarms as well as open ones. Its Where is lazy,
                    // so CanManage runs again when the batch is serialized or sent.
                    toSend.Add(new AssetAlarms() { Alarms = aa.Alarms.Where(a => CanManage(a)), AssetUid = aa.AssetUid });
                }

                SendToAlarmManager(toSend, topics);
            }
        }


        public void SendSnapshots(AssetAlarms assetAlarms, string topic)
        {
            SendSnapshots(new List<AssetAlarms> { assetAlarms }, new List<string> { topic });
        }

        public void SendSnapshots(IEnumerable<AssetAlarms> assetAlarms, string topic)
        {
            SendSnapshots(assetAlarms, new List<string> { topic });
        }

        public void SendSnapshots(AssetAlarms assetAlarms, IEnumerable<string> topics)
        {
            SendSnapshots(new List<AssetAlarms> { assetAlarms }, topics);
        }

        /// <summary>
        /// The single alarm is wrapped in a list and goes through the per-asset grouping overload
        /// below.
        /// </summary>
        public void SendSnapshots(Alarm alarm, IEnumerable<string> topics)
        {
            SendSnapshots(new List<Alarm> { alarm }, topics);
        }

        public void SendSnapshots(IEnumerable<Alarm> alarms, IEnumerable<string> topics)
        {
            SendSnapshots(alarms.GroupBy(a => a.AssociatedAsset).Select(g => new AssetAlarms { AssetUid = g.Key, Alarms = g.ToArray() }),topics);
        }
    }
}
