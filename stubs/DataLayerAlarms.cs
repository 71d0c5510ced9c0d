// Stand-in for the maker's alarms database (Braroro.Elvovia.TC.Libs.DataLayer.Alarms): rows held in memory, filled from appsettings.json.
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.DataModels;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.DataLayer.Alarms
{
    public class AlarmCodes
    {
        public string AlarmCode { get; set; }
    }

    public interface IAlarmAgent
    {
        IEnumerable<AlarmCodes> SelectSystemAlarmCodes(string assetType);

        IEnumerable<Alarm> Select(string assetType, string assetUid, int skip, bool includeEnded);

        IEnumerable<AlarmParameter> SelectParameter(string assetType, long alarmId);
    }

    public class InMemoryAlarmAgent : IAlarmAgent
    {
        public InMemoryAlarmAgent()
        {
            AppSettings.Root.GetSection("AlarmAgent").Bind(this);
        }

        public List<Alarm> Alarms { get; set; } = new List<Alarm>();

        public Dictionary<string, List<AlarmCodes>> SystemAlarmCodes { get; set; } = new Dictionary<string, List<AlarmCodes>>();

        public IEnumerable<AlarmCodes> SelectSystemAlarmCodes(string assetType) =>
            SystemAlarmCodes.GetValueOrDefault(assetType) ?? new List<AlarmCodes>();

        public IEnumerable<Alarm> Select(string assetType, string assetUid, int skip, bool includeEnded) =>
            Alarms.Where(a => a.AssociatedAsset == assetUid && (includeEnded || !a.EndTime.HasValue)).Skip(skip);

        public IEnumerable<AlarmParameter> SelectParameter(string assetType, long alarmId) =>
            Alarms.Where(a => a.Id == alarmId).SelectMany(a => a.Parameters ?? new List<AlarmParameter>());
    }
}
