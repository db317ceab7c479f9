/*
 * A process-wide registry, reached through the static Instance, that maps a contract type to one
 * implementation object. Entries are keyed by the type argument, so
 * AddService<IMessageBoxService>(x) is found only by GetService<IMessageBoxService>().
 */
using System;
using System.Collections.Concurrent;

namespace NeoBootstrapperApp.Services
{
    public class ServiceContainer
    {
        private static readonly ServiceContainer ServiceContainerInstance = new ServiceContainer();

        private readonly ConcurrentDictionary<Type, object> m_ServiceMap;

        private ServiceContainer()
        {
            m_ServiceMap = new ConcurrentDictionary<Type, object>();
        }

        public static ServiceContainer Instance
        {
            get { return ServiceContainerInstance; }
        }

        public void AddService<TServiceContract>(TServiceContract implementation) where TServiceContract : class
        {
            // When the type is already registered, TryAdd fails and the indexer overwrites the
            // entry, so the last registration wins.
            if (!m_ServiceMap.TryAdd(typeof (TServiceContract), implementation))
                m_ServiceMap[typeof (TServiceContract)] = implementation;
        }

        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            object service;
            m_ServiceMap.TryGetValue(typeof (TServiceContract), out service);
            // An unregistered type yields null.
            return service as TServiceContract;
        }
    }
}
