// Stand-in for the maker's microservice chassis (Braroro.Elvovia.TC.Libs.MicroserviceChassis): registers the other stand-ins.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.Mapping.AutoMapper;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class DependencyFactoryChassisExtensions
    {
        public static void UseMicroserviceDefaults(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.RegisterTypeAsSingleton<IMessageBroker, InMemoryMessageBroker>();
            dependencyFactory.RegisterTypeAsSingleton<IMapperResolver, AutoMapperResolver>();
            dependencyFactory.RegisterTypeAsSingleton<IAlarmAgent, InMemoryAlarmAgent>();
            dependencyFactory.RegisterTypeAsSingleton<IStatusMap, InMemoryStatusMap>();
        }
    }
}
