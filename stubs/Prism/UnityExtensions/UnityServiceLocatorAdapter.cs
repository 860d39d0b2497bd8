// Stand-in for Prism 4's UnityServiceLocatorAdapter (Microsoft.Practices.Prism.UnityExtensions), written from the calls of this tree.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Answers ServiceLocator.Current from a Unity container.
    /// </summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _unityContainer;

        public UnityServiceLocatorAdapter(IUnityContainer unityContainer)
        {
            if (unityContainer == null) throw new ArgumentNullException(nameof(unityContainer));
            _unityContainer = unityContainer;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _unityContainer.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _unityContainer.ResolveAll(serviceType);
        }
    }
}
