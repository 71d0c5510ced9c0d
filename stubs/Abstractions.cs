// Stand-in for the maker's abstractions library (Braroro.Elvovia.TC.Libs.Abstractions): settings, clock, logger, extensions and mapping interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.UtcNow;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal static class AppSettings
    {
        public static IConfiguration Root { get; } = new ConfigurationBuilder()
            .AddJsonFile(System.IO.Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .Build();
    }

    public static class DependencyFactoryConfigExtensions
    {
        public static void RegisterConfig<TInterface, TImplementation>(this IDependencyFactory dependencyFactory)
            where TInterface : class
            where TImplementation : class, TInterface, new()
        {
            var section = AppSettings.Root.GetSection(typeof(TImplementation).GetCustomAttribute<ConfigSectionAttribute>().Name);
            dependencyFactory.RegisterTypeAsSingleton<TInterface, TImplementation>(() => section.Get<TImplementation>() ?? new TImplementation());
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        public static void Debug(string message) => Write("DEBUG", message);

        public static void Info(string message) => Write("INFO", message);

        public static void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message) => Console.Error.WriteLine($"{level} {message}");
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> source, int size) => source.Chunk(size);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Mapping
{
    public interface IMapperConfig
    {
    }

    public interface IMapperResolver
    {
        T Map<T>(object source);
    }
}
