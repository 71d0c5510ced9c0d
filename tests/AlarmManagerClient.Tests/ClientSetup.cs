/*
 * Builds a fresh client per test, with the default system-alarms handling or a given config. It
 * seeds the instances resolved from the same factory: two assets, one stored opened OVERTEMP alarm
 * on the inverter, and COMM_LOST as the inverter type's system code. Every message sent to
 * "alarms" is collected in Sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;

namespace AlarmManagerClient.Tests
{
    public class ClientSetup
    {
        public const string Inverter = "inverter-1";
        public const string Meter = "meter-1";

        public ClientSetup(IAlarmManagerClientSysAlarmsConfig sysAlarmsConfig = null)
        {
            var dependencyFactory = new DependencyFactory();
            // A null argument selects the overload without a config, so default system-alarm
            // handling applies.
            if (sysAlarmsConfig == null)
            {
                dependencyFactory.UseAlarmManagerClient();
            }
            else
            {
                dependencyFactory.UseAlarmManagerClient(sysAlarmsConfig);
            }

            var statusMap = dependencyFactory.Resolve<IStatusMap>();
            statusMap.Asset.Assets.Add(new Asset { Uid = Inverter, Type = "Inverter" });
            statusMap.Asset.Assets.Add(new Asset { Uid = Meter, Type = "Meter" });

            // The cast needs the registered agent to be InMemoryAlarmAgent so the test can add
            // rows to it directly.
            var alarmAgent = (InMemoryAlarmAgent)dependencyFactory.Resolve<IAlarmAgent>();
            // The alarm has no EndTime, so the inverter starts with this one opened alarm, which
            // the tests rely on.
            var stored = NewAlarm(Inverter, "OVERTEMP");
            stored.Id = 1;
            alarmAgent.Alarms.Add(stored);
            alarmAgent.SystemAlarmCodes["Inverter"] = new List<AlarmCodes> { new AlarmCodes { AlarmCode = "COMM_LOST" } };

            Sent = new List<AlarmCollection>();
            ((InMemoryMessageBroker)dependencyFactory.Resolve<IMessageBroker>()).Subscribe("alarms", m => Sent.Add((AlarmCollection)m));
            Client = dependencyFactory.Resolve<IAlarmManagerClient>();
        }

        public IAlarmManagerClient Client { get; }

        public List<AlarmCollection> Sent { get; }

        /// <summary>
        /// Flattens every sent alarm across all messages and asset entries, in sending order.
        /// </summary>
        public IEnumerable<Alarm> SentAlarms => Sent.SelectMany(c => c.AssetAlarms).SelectMany(aa => aa.Alarms);

        /// <summary>
        /// Each alarm gets a single Sensor parameter, "T1" by default, so alarms built without a
        /// sensor have equal parameters. Id is left at 0.
        /// </summary>
        public static Alarm NewAlarm(string asset, string code, DateTime? endTime = null, string sensor = "T1") =>
            new Alarm
            {
                AssociatedAsset = asset,
                Code = code,
                EndTime = endTime,
                Parameters = new List<AlarmParameter> { new AlarmParameter { Key = "Sensor", Value = sensor } }
            };
    }
}
