/*
 * Registers the alarm manager client's services in a dependency factory. The parameterless
 * overload builds a sys-alarms config with management switched off and an empty code list, then
 * hands it to the second overload. That overload applies microservice defaults, registers the
 * client, opened-alarms repository, mappings and both configs as singletons, and returns the same
 * factory for chaining.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public static class DependencyFactoryExtensions
    {
        public static IDependencyFactory UseAlarmManagerClient(this IDependencyFactory dependencyFactory)
        {
            var defaultSysAlarmsConfig = new AlarmManagerClientSysAlarmsConfig()
            {
                ManageSysAlarms = false,
                ManagedSysAlarmsCodes = new System.Collections.Generic.List<string>()
            };
            return UseAlarmManagerClient(dependencyFactory, defaultSysAlarmsConfig);
        }

        public static IDependencyFactory UseAlarmManagerClient(this IDependencyFactory dependencyFactory, IAlarmManagerClientSysAlarmsConfig sysAlarmsConfig)
        {
            dependencyFactory.UseMicroserviceDefaults();

            dependencyFactory.RegisterTypeAsSingleton<IAlarmManagerClient, MessageBrokerAlarmManagerClient>();
            dependencyFactory.RegisterTypeAsSingleton<IOpenedAlarmsRepository, OpenedAlarmsRepository>();
            // The mapping type's full name is passed as the registration key for this
            // IMapperConfig.
            dependencyFactory.RegisterTypeAsSingleton<IMapperConfig, AlarmManagerClientMappings>(typeof(AlarmManagerClientMappings).FullName);
            
            dependencyFactory.RegisterConfig<IAlarmManagerClientConfig, AlarmManagerClientConfig>();
            // The lambda returns the captured caller instance, so every resolution yields that
            // same object.
            dependencyFactory.RegisterTypeAsSingleton<IAlarmManagerClientSysAlarmsConfig, AlarmManagerClientSysAlarmsConfig>(() => sysAlarmsConfig);

            return dependencyFactory;
        }
    }
}
