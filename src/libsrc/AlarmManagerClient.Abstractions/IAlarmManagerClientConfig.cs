/*
 * Cache lifetimes in seconds for opened alarms, with null turning each off, and asset guids to
 * trace.
 */
namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public interface IAlarmManagerClientConfig
    {
        int? OpenedAlarmsCacheSlidingExpirationSeconds { get; }

        int? OpenedAlarmsCacheAbsoluteExpirationSeconds { get; }

        string[] AssetsGuidsToTrace { get; }
    }
}
