/*
 * Whether system alarms are managed, and which of their codes are.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public interface IAlarmManagerClientSysAlarmsConfig
    {
        bool ManageSysAlarms { get; }

        List<string> ManagedSysAlarmsCodes { get; }
    }
}
