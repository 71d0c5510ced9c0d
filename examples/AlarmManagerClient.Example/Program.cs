/*
 * Reads a JSON array of alarms from the file named by the first argument, merges it through the
 * alarm manager client into topic "alarms", and prints each message sent there to the console as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dependencyFactory = new DependencyFactory();
            dependencyFactory.UseAlarmManagerClient();

            // The cast throws InvalidCastException unless the registered IMessageBroker is an
            // InMemoryMessageBroker, which is the only type here that offers Subscribe.
            var messageBroker = (InMemoryMessageBroker)dependencyFactory.Resolve<IMessageBroker>();
            messageBroker.Subscribe("alarms", message => Console.WriteLine(JsonSerializer.Serialize(message)));

            var client = dependencyFactory.Resolve<IAlarmManagerClient>();
            // With no argument, args[0] throws IndexOutOfRangeException before anything is merged.
            client.Merge(JsonSerializer.Deserialize<List<Alarm>>(File.ReadAllText(args[0])), "alarms");
        }
    }
}
