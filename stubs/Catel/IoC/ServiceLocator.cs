// Stand-in for Catel's service locator (Catel is not served by the package registry): type
// registrations, singletons, constructor injection and the MissingType event.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Catel.MVVM;
using Catel.Services;

namespace Catel.IoC
{
    public enum RegistrationType
    {
        Singleton,
        Transient,
    }

    public class MissingTypeEventArgs : EventArgs
    {
        public MissingTypeEventArgs(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; }

        /// <summary>
        /// A handler may hand in the instance to use.
        /// </summary>
        public object ImplementingInstance { get; set; }
    }

    public interface IServiceLocator
    {
        event EventHandler<MissingTypeEventArgs> MissingType;

        void RegisterType<TService, TServiceImplementation>(RegistrationType registrationType = RegistrationType.Singleton)
            where TServiceImplementation : TService;

        void RegisterType(Type serviceType, Func<IServiceLocator, object> createServiceFunc, object tag = null,
            RegistrationType registrationType = RegistrationType.Singleton);

        bool IsTypeRegistered(Type serviceType);

        object ResolveType(Type serviceType);

        T ResolveType<T>();
    }

    public class ServiceLocator : IServiceLocator
    {
        private static readonly Lazy<ServiceLocator> s_default = new Lazy<ServiceLocator>(() => new ServiceLocator());

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        /// <summary>
        /// The locator registers the services it provides itself.
        /// </summary>
        public ServiceLocator()
        {
            RegisterType(typeof(IServiceLocator), l => this);
            RegisterType<IViewModelFactory, ViewModelFactory>();
            RegisterType<IUIVisualizerService, UIVisualizerService>();
            RegisterType<IMessageService, MessageService>();
            RegisterType<IOpenFileService, OpenFileService>();
            RegisterType<ISaveFileService, SaveFileService>();
            RegisterType<IStartUpInfoProvider, StartUpInfoProvider>();
        }

        public static IServiceLocator Default => s_default.Value;

        public event EventHandler<MissingTypeEventArgs> MissingType;

        public void RegisterType<TService, TServiceImplementation>(RegistrationType registrationType = RegistrationType.Singleton)
            where TServiceImplementation : TService
        {
            RegisterType(typeof(TService), l => CreateInstance(typeof(TServiceImplementation)), null, registrationType);
        }

        /// <summary>
        /// This stub ignores tag and keys registrations by type alone, so registering a type again
        /// replaces the earlier registration. Catel keeps registrations with different tags apart
        /// and resolves them by tag.
        /// </summary>
        public void RegisterType(Type serviceType, Func<IServiceLocator, object> createServiceFunc, object tag = null,
            RegistrationType registrationType = RegistrationType.Singleton)
        {
            lock (_lock)
            {
                _registrations[serviceType] = new Registration(createServiceFunc, registrationType);
            }
        }

        public bool IsTypeRegistered(Type serviceType)
        {
            lock (_lock)
            {
                return _registrations.ContainsKey(serviceType);
            }
        }

        public T ResolveType<T>()
        {
            return (T)ResolveType(typeof(T));
        }

        public object ResolveType(Type serviceType)
        {
            lock (_lock)
            {
                if (_registrations.TryGetValue(serviceType, out var registration))
                {
                    if (registration.RegistrationType == RegistrationType.Transient)
                    {
                        return registration.Create(this);
                    }
                    return registration.Instance ?? (registration.Instance = registration.Create(this));
                }
            }

            if (IsConstructible(serviceType))
            {
                return CreateInstance(serviceType);
            }

            var e = new MissingTypeEventArgs(serviceType);
            MissingType?.Invoke(this, e);
            return e.ImplementingInstance ??
                throw new InvalidOperationException($"Type '{serviceType.FullName}' is not registered.");
        }

        /// <summary>
        /// Builds the type through its public constructor with the most parameters that can all be
        /// resolved; the given leading arguments fill its first parameters when they fit them.
        /// </summary>
        public object CreateInstance(Type type, params object[] leadingArguments)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (parameters.Length < leadingArguments.Length ||
                    leadingArguments.Where((a, i) => !parameters[i].ParameterType.IsInstanceOfType(a)).Any() ||
                    !parameters.Skip(leadingArguments.Length).All(CanResolve))
                {
                    continue;
                }

                var arguments = leadingArguments
                    .Concat(parameters.Skip(leadingArguments.Length).Select(Resolve))
                    .ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }

            throw new InvalidOperationException($"No constructor of '{type.FullName}' can be resolved.");
        }

        private bool CanResolve(ParameterInfo parameter)
        {
            return IsTypeRegistered(parameter.ParameterType) || parameter.HasDefaultValue ||
                IsConstructible(parameter.ParameterType);
        }

        private object Resolve(ParameterInfo parameter)
        {
            if (!IsTypeRegistered(parameter.ParameterType) && parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }
            return ResolveType(parameter.ParameterType);
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) &&
                !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;
        }

        private class Registration
        {
            private readonly Func<IServiceLocator, object> _create;

            public Registration(Func<IServiceLocator, object> create, RegistrationType registrationType)
            {
                _create = create;
                RegistrationType = registrationType;
            }

            public RegistrationType RegistrationType { get; }

            public object Instance { get; set; }

            public object Create(IServiceLocator locator)
            {
                return _create(locator);
            }
        }
    }
}
