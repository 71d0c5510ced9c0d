// Stand-in for the maker's data models library (Braroro.Elvovia.TC.Libs.DataModels): alarms and their collections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class Alarm
    {
        public long Id { get; set; }

        public string Code { get; set; }

        public string AssociatedAsset { get; set; }

        public DateTime? EndTime { get; set; }

        public List<AlarmParameter> Parameters { get; set; }

        public static bool IsSameAlarm(Alarm a, Alarm b) => a.AssociatedAsset == b.AssociatedAsset && a.Code == b.Code;
    }

    public class AlarmParameter
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public static class AlarmParameterExtensions
    {
        public static bool AreParametersEquals(this List<AlarmParameter> parameters, List<AlarmParameter> others) =>
            others != null && parameters.Count == others.Count
            && parameters.All(p => others.Any(o => o.Key == p.Key && o.Value == p.Value));
    }

    public class AssetAlarms
    {
        public string AssetUid { get; set; }

        public IEnumerable<Alarm> Alarms { get; set; }
    }

    public class AlarmCollection
    {
        public AlarmCollection()
        {
            AssetAlarms = new List<AssetAlarms>();
        }

        public AlarmCollection(IEnumerable<AssetAlarms> assetAlarms)
        {
            AssetAlarms = assetAlarms.ToList();
        }

        public List<AssetAlarms> AssetAlarms { get; set; }
    }
}
