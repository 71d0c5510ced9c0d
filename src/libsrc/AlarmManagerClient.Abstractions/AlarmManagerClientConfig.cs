/*
 * Holds client settings bound to the AlarmManagerClient config section, with defaults for
 * opened-alarm cache lifetimes and an empty asset trace list.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    [ConfigSection("AlarmManagerClient")]
    public class AlarmManagerClientConfig : IAlarmManagerClientConfig
    {
        /// <summary>
        /// 60 * 60 = 3600 seconds, one hour.
        /// </summary>
        public int? OpenedAlarmsCacheSlidingExpirationSeconds { get; set; } = 60 * 60;

        /// <summary>
        /// 60 * 90 = 5400 seconds, 90 minutes.
        /// </summary>
        public int? OpenedAlarmsCacheAbsoluteExpirationSeconds { get; set; } = 60 * 90;

        public string[] AssetsGuidsToTrace { get; set; } = new string[0];
    }
}
