/*
 * Holds a sys-alarm management flag and a code list, which stays null unless assigned.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public class AlarmManagerClientSysAlarmsConfig : IAlarmManagerClientSysAlarmsConfig
    {
        public bool ManageSysAlarms { get; set; }

        public List<string> ManagedSysAlarmsCodes { get; set; }
    }
}
