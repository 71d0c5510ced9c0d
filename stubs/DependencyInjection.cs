// Stand-in for the maker's dependency factory library (Braroro.Elvovia.Libs.DependencyInjection), over Microsoft.Extensions.DependencyInjection.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    public interface IDependencyFactory
    {
        void RegisterTypeAsSingleton<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface;

        void RegisterTypeAsSingleton<TInterface, TImplementation>(string name)
            where TInterface : class
            where TImplementation : class, TInterface;

        void RegisterTypeAsSingleton<TInterface, TImplementation>(Func<TInterface> factory)
            where TInterface : class
            where TImplementation : class, TInterface;

        T Resolve<T>();
    }

    public class DependencyFactory : IDependencyFactory
    {
        private readonly ServiceCollection services;
        private readonly HashSet<(Type, string)> names;
        private ServiceProvider provider;

        public DependencyFactory()
        {
            services = new ServiceCollection();
            names = new HashSet<(Type, string)>();
        }

        public void RegisterTypeAsSingleton<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface
        {
            services.AddSingleton<TInterface, TImplementation>();
        }

        public void RegisterTypeAsSingleton<TInterface, TImplementation>(string name)
            where TInterface : class
            where TImplementation : class, TInterface
        {
            if (names.Add((typeof(TInterface), name)))
            {
                services.AddSingleton<TInterface, TImplementation>();
            }
        }

        public void RegisterTypeAsSingleton<TInterface, TImplementation>(Func<TInterface> factory)
            where TInterface : class
            where TImplementation : class, TInterface
        {
            services.AddSingleton(_ => factory());
        }

        public T Resolve<T>()
        {
            provider ??= services.BuildServiceProvider();
            return provider.GetRequiredService<T>();
        }
    }
}
