/*
 * Registers AutoMapper maps from alarm collections, alarms and asset alarms each to their own
 * type.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Mapping.AutoMapper;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public class AlarmManagerClientMappings : MapperConfigBase
    {
        protected override void OnRegisterMappings()
        {
            // Alarm
            CreateMap<AlarmCollection, AlarmCollection>();
            CreateMap<Alarm, Alarm>();
            CreateMap<AssetAlarms, AssetAlarms>();
        }
    }
}
