/*
 * Stores each asset's opened alarms by asset uid: TryGetValue reads, Set writes.
 */
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public interface IOpenedAlarmsRepository
    {
        bool TryGetValue(string assetUid, out AssetAlarms alarms);

        void Set(string assetUid, AssetAlarms alarms);
    }
}
