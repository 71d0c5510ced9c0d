/*
 * Keeps each asset's opened alarms in a process-local MemoryCache keyed by asset uid, with
 * lifetimes read from the client config on every Set, so config changes apply to later writes.
 */
using System;
using Microsoft.Extensions.Caching.Memory;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public class OpenedAlarmsRepository : IOpenedAlarmsRepository
    {
        private readonly MemoryCache memoryCache;
        private readonly IAlarmManagerClientConfig clientConfig;

        public OpenedAlarmsRepository(IAlarmManagerClientConfig clientConfig)
        {
            memoryCache = new MemoryCache(new MemoryCacheOptions());

            this.clientConfig = clientConfig;
        }

        public bool TryGetValue(string assetUid, out AssetAlarms alarms)
        {
            return memoryCache.TryGetValue(assetUid, out alarms);
        }

        public void Set(string assetUid, AssetAlarms alarms)
        {
            var sliding = clientConfig.OpenedAlarmsCacheSlidingExpirationSeconds;
            var absolute = clientConfig.OpenedAlarmsCacheAbsoluteExpirationSeconds;
            // A null setting leaves that kind of expiry off, and with both null the entry stays
            // until removed or evicted. For example, sliding 60 and absolute 3600 drop an entry
            // after 60 seconds without a read, or after an hour in any case.
            memoryCache.Set(assetUid, alarms, new MemoryCacheEntryOptions
            {
                SlidingExpiration = sliding.HasValue ? TimeSpan.FromSeconds(sliding.Value) : null,
                AbsoluteExpirationRelativeToNow = absolute.HasValue ? TimeSpan.FromSeconds(absolute.Value) : null
            });
        }
    }
}
