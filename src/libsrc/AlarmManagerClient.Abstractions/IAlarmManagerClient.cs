/*
 * Declares the client that merges incoming alarms into each asset's opened alarms and publishes
 * them, sends snapshots, and reads the opened alarms. Merge and SendSnapshots each come as
 * overloads that pair one or many inputs with one or many topics.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public interface IAlarmManagerClient
    {
        /// <summary>
        /// The tests show the result as copies of the opened alarms with EndTime set to closeTime,
        /// while the opened alarms stay open.
        /// </summary>
        IEnumerable<Alarm> GetAlarmsToCloseCurrentOpenedAlarms(string assetUid, DateTime? closeTime);

        AssetAlarms GetCurrentOpenedAlarmsCopy(string assetUid);

        void Merge(IEnumerable<Alarm> alarms, IEnumerable<string> topics);

        void Merge(Alarm alarm, string topic);

        void Merge(IEnumerable<Alarm> alarms, string topic);

        void Merge(Alarm alarm, IEnumerable<string> topics);

        void SendSnapshots(IEnumerable<AssetAlarms> assetAlarms, IEnumerable<string> topics);

        void SendSnapshots(AssetAlarms assetAlarms, string topic);

        void SendSnapshots(IEnumerable<AssetAlarms> assetAlarms, string topic);

        void SendSnapshots(AssetAlarms assetAlarms, IEnumerable<string> topics);

        void SendSnapshots(Alarm alarm, IEnumerable<string> topics);

        void SendSnapshots(IEnumerable<Alarm> alarms, IEnumerable<string> topics);
    }
}
