// Stand-in for Prism 6's Prism.Unity.UnityBootstrapper (not served here): Run() builds a Unity
// container holding one shared EventAggregator and makes it the current service locator.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Events;
using Unity;

namespace Prism.Unity
{
    public class UnityBootstrapper
    {
        public void Run()
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterInstance(new EventAggregator());
            var locator = new UnityServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        private class UnityServiceLocator : ServiceLocatorImplBase
        {
            private readonly IUnityContainer _container;

            public UnityServiceLocator(IUnityContainer container) { _container = container; }

            protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
        }
    }
}
