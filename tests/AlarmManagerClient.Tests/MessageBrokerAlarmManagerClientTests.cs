/*
 * Checks the client's merge, snapshot and read behaviour against a fresh ClientSetup per test, so
 * no state carries between tests. Each test asserts the AlarmCollections sent to "alarms" and the
 * opened alarms reported afterwards. An asset's opened alarms only become readable after a call
 * that loads them, which the tests do through Merge or GetAlarmsToCloseCurrentOpenedAlarms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Xunit;
using static AlarmManagerClient.Tests.ClientSetup;

namespace AlarmManagerClient.Tests
{
    public class MessageBrokerAlarmManagerClientTests
    {
        /// <summary>
        /// A fixed UTC instant used as every end time, so equality asserts compare exact values.
        /// </summary>
        private static readonly DateTime EndTime = new DateTime(2026, 12, 10, 8, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// Sorted codes make comparisons independent of send and storage order.
        /// </summary>
        private static string[] Codes(IEnumerable<Alarm> alarms) => alarms.Select(a => a.Code).OrderBy(c => c).ToArray();

        [Fact]
        public void Merge_NewAlarm_IsSentAndOpenedBesideTheStoredOne()
        {
            var setup = new ClientSetup();

            setup.Client.Merge(NewAlarm(Inverter, "LOW_POWER"), "alarms");

            // The nested Assert.Single requires exactly one message holding exactly one asset
            // entry.
            var sent = Assert.Single(Assert.Single(setup.Sent).AssetAlarms);
            Assert.Equal(Inverter, sent.AssetUid);
            // The sent entry carries the asset's whole opened set, the merged alarm plus the
            // stored OVERTEMP, not just the new alarm.
            Assert.Equal(new[] { "LOW_POWER", "OVERTEMP" }, Codes(sent.Alarms));
            Assert.Equal(new[] { "LOW_POWER", "OVERTEMP" }, Codes(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter).Alarms));
        }

        [Fact]
        public void Merge_EndOfOpenedAlarm_IsSentAndNoLongerOpened()
        {
            var setup = new ClientSetup();
            var end = NewAlarm(Inverter, "OVERTEMP", EndTime);
            // The extra AlarmType parameter must not stop the end alarm matching the stored
            // OVERTEMP, whose only parameter is Sensor T1.
            end.Parameters.Add(new AlarmParameter { Key = "AlarmType", Value = "Thermal" });

            setup.Client.Merge(new[] { end }, "alarms");

            Assert.Equal(EndTime, Assert.Single(setup.SentAlarms).EndTime);
            Assert.Empty(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter).Alarms);
        }

        [Fact]
        public void SendSnapshots_SendsTheSnapshotAndReplacesTheOpenedAlarms()
        {
            var setup = new ClientSetup();
            // Loads the inverter's opened alarms before the snapshot is applied.
            setup.Client.GetAlarmsToCloseCurrentOpenedAlarms(Inverter, EndTime);

            setup.Client.SendSnapshots(new AssetAlarms
            {
                AssetUid = Inverter,
                Alarms = new[] { NewAlarm(Inverter, "LOW_POWER"), NewAlarm(Inverter, "FAN", EndTime) }
            }, "alarms");

            // Both snapshot alarms are sent, including the ended FAN.
            Assert.Equal(new[] { "FAN", "LOW_POWER" }, Codes(setup.SentAlarms));
            // The snapshot replaces the opened set: the stored OVERTEMP is gone and the ended FAN
            // is not kept.
            Assert.Equal(new[] { "LOW_POWER" }, Codes(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter).Alarms));

            // This overload groups alarms by asset in input order. Unlike Merge, an asset missing
            // from the status map still gets an entry in the second message.
            setup.Client.SendSnapshots(new[] { NewAlarm("unknown", "NO_DATA"), NewAlarm(Meter, "NO_DATA") }, new[] { "alarms" });
            Assert.Equal(new[] { "unknown", Meter }, setup.Sent[1].AssetAlarms.Select(aa => aa.AssetUid));
        }

        [Fact]
        public void GetAlarmsToCloseCurrentOpenedAlarms_GivesEndedCopiesAndKeepsTheAlarmsOpened()
        {
            var setup = new ClientSetup();

            // One ended copy is expected per opened alarm, here only the stored OVERTEMP.
            var toClose = Assert.Single(setup.Client.GetAlarmsToCloseCurrentOpenedAlarms(Inverter, EndTime));

            Assert.Equal("OVERTEMP", toClose.Code);
            Assert.Equal(EndTime, toClose.EndTime);
            // The stored alarm itself stays open with no EndTime.
            Assert.Null(Assert.Single(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter).Alarms).EndTime);
        }

        [Fact]
        public void Merge_WithManagedSysAlarms_SendsAListedSystemAlarm()
        {
            var setup = new ClientSetup(new AlarmManagerClientSysAlarmsConfig
            {
                ManageSysAlarms = true,
                ManagedSysAlarmsCodes = new List<string> { "COMM_LOST" }
            });

            // COMM_LOST is the inverter type's system code, and listing it in
            // ManagedSysAlarmsCodes lets it through.
            setup.Client.Merge(NewAlarm(Inverter, "COMM_LOST"), "alarms");

            Assert.Equal(new[] { "COMM_LOST" }, Codes(setup.SentAlarms));
        }

        [Fact]
        public void Merge_ByDefault_DropsSystemAlarmsOfTheAssetType()
        {
            var setup = new ClientSetup();

            // By default the inverter's COMM_LOST is dropped as a system code of its type. The
            // meter's COMM_LOST is kept because no system codes are seeded for the Meter type.
            setup.Client.Merge(new[] { NewAlarm(Inverter, "COMM_LOST"), NewAlarm(Meter, "COMM_LOST") }, "alarms");

            var sent = Assert.Single(Assert.Single(setup.Sent).AssetAlarms);
            Assert.Equal(Meter, sent.AssetUid);
        }

        [Fact]
        public void Merge_MatchesOpenedAlarmsByCodeAndParameterValues()
        {
            var setup = new ClientSetup();

            // Neither ended alarm matches an opened one: OVERTEMP has sensor T2 against the stored
            // T1, and LOW_POWER was never opened. So no message is sent at all.
            setup.Client.Merge(new[] { NewAlarm(Inverter, "OVERTEMP", EndTime, "T2"), NewAlarm(Inverter, "LOW_POWER", EndTime) }, "alarms");
            Assert.Empty(setup.Sent);

            // Opening OVERTEMP with sensor T2 adds a second OVERTEMP beside the stored T1 alarm
            // instead of matching it.
            setup.Client.Merge(NewAlarm(Inverter, "OVERTEMP", null, "T2"), "alarms");
            Assert.Equal(new[] { "OVERTEMP", "OVERTEMP" }, Codes(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter).Alarms));
        }

        [Fact]
        public void Merge_UnknownAsset_SendsNothingForItButMergesTheOthers()
        {
            var setup = new ClientSetup();

            // The asset missing from the status map is skipped, while the meter alarm in the same
            // call is still merged and sent.
            setup.Client.Merge(new[] { NewAlarm("unknown", "LOW_POWER"), NewAlarm(Meter, "NO_DATA") }, "alarms");

            var sent = Assert.Single(Assert.Single(setup.Sent).AssetAlarms);
            Assert.Equal(Meter, sent.AssetUid);
            // No opened alarms are kept for the skipped asset, so the read gives null.
            Assert.Null(setup.Client.GetCurrentOpenedAlarmsCopy("unknown"));
        }

        [Fact]
        public void ReadingOpenedAlarms_BlankUidNotLoadedAssetAndCopies()
        {
            var setup = new ClientSetup();

            // A whitespace uid gives an empty result rather than an error.
            Assert.Empty(setup.Client.GetAlarmsToCloseCurrentOpenedAlarms(" ", EndTime));
            // Nothing has loaded the inverter yet, so no copy exists.
            Assert.Null(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter));

            // A null closeTime still loads the asset's opened alarms.
            setup.Client.GetAlarmsToCloseCurrentOpenedAlarms(Inverter, null);
            // Changing EndTime on a returned alarm must not reach the stored one, so each call
            // returns fresh alarm objects.
            Assert.Single(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter).Alarms).EndTime = EndTime;
            Assert.Null(Assert.Single(setup.Client.GetCurrentOpenedAlarmsCopy(Inverter).Alarms).EndTime);
        }
    }
}
