/*
 * Acts as a dependency-injection container that resolves objects by type through reflection,
 * factories or stored instances. Registration methods fill four dictionaries: stored objects,
 * service-to-implementation mappings, per-type creation policies, and per-type factories.
 * Resolution looks up a type's stored object first, then its factory, and otherwise builds it
 * through its chosen constructor, resolving each parameter recursively. Objects built by
 * reflection for a registered type whose policy is not NonShared are stored and reused.
 * Composition providers registered through SetCompositionProviders receive the container and can
 * register their parts into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.ServiceLocation;

namespace DALTETEC.GARSALIX.Infrastructure.Composition.Containers
{
    public class CompositionContainer : ICompositionContainer, IServiceLocator, IServiceProvider
    {
        #region Fields

        /// <summary>
        /// Keyed by the concrete type, so a mapped service type resolves to its target's stored
        /// object rather than one of its own.
        /// </summary>
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        /// <summary>
        /// Service type to implementation types in registration order; the first entry is the one
        /// GetInstance picks.
        /// </summary>
        private readonly Dictionary<Type, List<Type>> typeMapings = new Dictionary<Type, List<Type>>();
        /// <summary>
        /// The set of directly resolvable types with their policies; Shared and other non-NonShared
        /// policies cause the first created object to be cached.
        /// </summary>
        private readonly Dictionary<Type, CreationPolicy> typeRegistrations = new Dictionary<Type, CreationPolicy>();
        /// <summary>
        /// Factories are invoked with no arguments via DynamicInvoke, and their results are never
        /// stored.
        /// </summary>
        private readonly Dictionary<Type, Delegate> instanceFactories = new Dictionary<Type, Delegate>();
        private ICompositionProvider[] compositionProviders;
        /// <summary>
        /// Only GetAllInstances takes this lock.
        /// </summary>
        private object syncLock = new object();

        #endregion Fields

        #region Methods

        /// <summary> Sets the composition providers. </summary>
        public void SetCompositionProviders(ICompositionProvider[] providers)
        {
            // Null or empty arrays are stored and nothing else happens.
            compositionProviders = providers;

            if (compositionProviders != null && compositionProviders.Length > 0)
            {
                // Compose the composition providers:
                for (int i = 0; i < compositionProviders.Length; i++)
                {
                    compositionProviders[i].ComposeParts(this);
                }

                // Perform any post-composition logic within the composition providers:
                for (int i = 0; i < compositionProviders.Length; i++)
                {
                    compositionProviders[i].OnCompositionComplete(this);
                }
            }
        }

        /// <summary>
        /// Checks whether a type has been registered.
        /// </summary>
        public bool IsRegistered<T>()
        {
            // Checks direct registrations only; RegisterType(from, to) registers the target, not
            // the source type.
            return typeRegistrations.ContainsKey(typeof(T));
        }

        public bool IsInitialized<T>()
        {
            // True only once a shared object has been stored, either by RegisterInstance or by the
            // first reflection-built resolution.
            return instances.ContainsKey(typeof(T));
        }

        /// <summary> Registers a type in the container. </summary>
        public void RegisterType(Type type)
        {
            RegisterType(type, CreationPolicy.NonShared);
        }

        /// <summary> Registers a type in the container. </summary>
        public void RegisterType(Type type, CreationPolicy creationPolicy)
        {
            // Duplicate registrations throw ArgumentOutOfRangeException rather than replacing the
            // existing policy.
            if (typeRegistrations.ContainsKey(type))
            {
                throw new ArgumentOutOfRangeException(string.Format("Type '{0}' is already registered", type));
            }

            typeRegistrations.Add(type, creationPolicy);
        }

        /// <summary> Registers a type in the container. </summary>
        public void RegisterType(Type fromType, Type toType)
        {
            RegisterType(fromType, toType, CreationPolicy.NonShared);
        }

        /// <summary> Registers a type in the container. </summary>
        public void RegisterType(Type fromType, Type toType, CreationPolicy creationPolicy)
        {
            if (!typeMapings.ContainsKey(fromType))
            {
                typeMapings.Add(fromType, new List<Type>());
            }

            // The same target can be mapped under several service types, but only once per service
            // type.
            if (typeMapings[fromType].Contains(toType))
            {
                throw new ArgumentOutOfRangeException(string.Format("Type '{0}' is already mapped.", toType));
            }

            typeMapings[fromType].Add(toType);

            // If the target is already registered, its existing policy is kept and the policy
            // argument is ignored.
            if (!typeRegistrations.ContainsKey(toType))
            {
                RegisterType(toType, creationPolicy);
            }
        }

        public void RegisterInstance(Type type, object instance)
        {
            // The type must hold neither a stored object nor a registration, since RegisterType
            // throws on an existing one.
            if (instances.ContainsKey(type))
            {
                throw new ArgumentOutOfRangeException(string.Format("Instance '{0}' is already registered.", type));
            }

            instances.Add(type, instance);
            RegisterType(type, CreationPolicy.Shared);
        }

        public void RegisterInstance(Type fromType, Type toType, object instance)
        {
            if (instances.ContainsKey(toType))
            {
                throw new ArgumentOutOfRangeException(string.Format("Instance '{0}' is already registered.", toType));
            }

            // The object is stored under the target type, which is where GetInstanceForTargetType
            // looks after a mapping is followed.
            instances.Add(toType, instance);
            RegisterType(fromType, toType, CreationPolicy.Shared);
        }

        public void RegisterInstanceFactory(Type type, Func<object> instanceFactory)
        {
            if (instanceFactories.ContainsKey(type))
            {
                throw new ArgumentOutOfRangeException(string.Format("Instance factory for '{0}' is already registered.", type));
            }

            instanceFactories.Add(type, instanceFactory);
            // NonShared here only means the factory's result is not cached; the factory itself
            // decides whether it returns a new object.
            RegisterType(type, CreationPolicy.NonShared);
        }

        public void RegisterInstanceFactory(Type fromType, Type toType, Func<object> instanceFactory)
        {
            if (instanceFactories.ContainsKey(toType))
            {
                throw new ArgumentOutOfRangeException(string.Format("Instance factory for '{0}' is already registered.", toType));
            }

            instanceFactories.Add(toType, instanceFactory);
            RegisterType(fromType, toType, CreationPolicy.NonShared);
        }

        /// <summary> Unregisters all types from the container. </summary>
        public void UnregisterAllTypes()
        {
            instanceFactories.Clear();
            typeRegistrations.Clear();
            typeMapings.Clear();

            // Stored objects are disposed before the dictionary is cleared, so the container owns
            // their lifetime.
            foreach (Type type in instances.Keys)
            {
                var instanceValue = instances[type];
                var disposableInstanceValue = instanceValue as IDisposable;

                if (disposableInstanceValue != null)
                {
                    disposableInstanceValue.Dispose();
                }
            }

            instances.Clear();
        }

        /// <summary> Unregisters a type from the container. </summary>
        public void UnregisterType(Type type)
        {
            if (instanceFactories.ContainsKey(type))
            {
                instanceFactories.Remove(type);
            }

            if (typeRegistrations.ContainsKey(type))
            {
                typeRegistrations.Remove(type);
            }

            if (typeMapings.ContainsKey(type))
            {
                var mappedTypes = typeMapings[type];
                // Copied with ToList because each recursive call removes that type from this same
                // list.
                foreach (var mappedType in mappedTypes.ToList())
                {
                    // Unregistering a service type also unregisters every implementation it mapped
                    // to, including the stored objects of those implementations.
                    UnregisterType(mappedType);
                }

                typeMapings.Remove(type);
            }

            foreach (var typeMapingsItemKey in typeMapings.Keys)
            {
                var mappedTypes = typeMapings[typeMapingsItemKey];
                // Walks backwards so RemoveAt does not shift the entries still to be checked.
                for (int i = mappedTypes.Count - 1; i > -1; i--)
                {
                    if (mappedTypes[i] == type)
                    {
                        typeMapings[typeMapingsItemKey].RemoveAt(i);
                    }
                }
            }

            if (instances.ContainsKey(type))
            {
                var instanceValue = instances[type];
                // Removed before Dispose, so the dictionary no longer refers to the object when it
                // is disposed.
                instances.Remove(type);

                var disposableInstanceValue = instanceValue as IDisposable;

                if (disposableInstanceValue != null)
                {
                    disposableInstanceValue.Dispose();
                }
            }
        }

        /// <summary> Gets an instance of the type passed. </summary>
        public object GetInstance(Type serviceType)
        {
            object instance = null;
            Type targetTypeForServiceType = null;

            // A direct registration wins over a mapping. After RegisterType(IFoo, A) and then
            // RegisterType(IFoo, B), IFoo resolves to A; after also RegisterType(IFoo), IFoo
            // itself would be constructed.
            if (typeRegistrations.ContainsKey(serviceType))
            {
                targetTypeForServiceType = serviceType;
            }
            else if (typeMapings.ContainsKey(serviceType))
            {
                var mappings = typeMapings[serviceType];
                if (mappings.Count > 0)
                {
                    targetTypeForServiceType = mappings.First();
                }
            }

            if (targetTypeForServiceType == null)
            {
                throw new ActivationException(String.Format("Type '{0}' is not registered.", serviceType));
            }

            // Always creates when missing, so unregistered constructor dependencies surface as
            // ActivationException from the nested GetService calls.
            instance = GetInstanceForTargetType(targetTypeForServiceType, true);

            if (instance == null)
            {
                throw new ActivationException(String.Format("Cannon create instance of the '{0}'.", serviceType));
            }

            return instance;
        }



        /// <summary> Gets an instance of the key passed . </summary>
        public object GetInstance(Type serviceType, string key)
        {
            throw new NotSupportedException("Method is not supported. Use GetInstance<TService>(string key).");
        }

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            var instancesList = new List<object>();

            lock (syncLock)
            {
                // The service type's own stored object, if any, is listed first but never created
                // here.
                var instanceForServiceType = GetInstanceForTargetType(serviceType, false);
                if (instanceForServiceType != null)
                {
                    instancesList.Add(instanceForServiceType);
                }

                if (typeMapings.ContainsKey(serviceType))
                {
                    var targetTypesForServiceType = typeMapings[serviceType];
                    // Each mapped target is created if needed. For IFoo mapped to A (shared,
                    // already built) and B (NonShared), the result is the stored A followed by a
                    // new B. An unknown type gives an empty list.
                    foreach (var targetTypeForServiceType in targetTypesForServiceType)
                    {
                        var instanceForTargetType = GetInstanceForTargetType(targetTypeForServiceType, true);
                        if (instanceForTargetType != null)
                        {
                            instancesList.Add(instanceForTargetType);
                        }
                    }
                }
            }

            return instancesList;
        }

        /// <summary> Gets an instance of the type passed. </summary>
        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService));
        }

        /// <summary> Gets an instance of the key passed . </summary>
        public TService GetInstance<TService>(string key)
        {
            // Matches the key against the full names of registered types, ignoring case. A key
            // with no match leaves type null, and the dictionary lookup in GetInstance rejects a
            // null key with ArgumentNullException.
            var type = this.GetTargetTypeForKey(key);

            // The cast is to TService whatever type the key found, so a mismatched key throws
            // InvalidCastException.
            return (TService)GetInstance(type);
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            var result = new List<TService>();

            var items = this.GetAllInstances(typeof(TService));
            foreach (var item in items)
            {
                // Every item must be assignable to TService or the cast throws.
                result.Add((TService)item);
            }

            return result;
        }

        public object GetService(Type serviceType)
        {
            // Unlike the usual IServiceProvider convention of returning null, an unregistered type
            // throws ActivationException.
            return GetInstance(serviceType);
        }

        #endregion Methods

        #region Private

        private object GetInstanceForTargetType(Type targetType, bool createWhenMissing = true)
        {
            object instance = null;

            // A stored object takes priority over any factory or constructor for the same type.
            if (instances.ContainsKey(targetType))
            {
                instance = instances[targetType];
            }
            else if (createWhenMissing)
            {
                if (instanceFactories.ContainsKey(targetType))
                {
                    // DynamicInvoke with null passes no arguments, which matches the Func<object>
                    // delegates stored by RegisterInstanceFactory.
                    instance = instanceFactories[targetType].DynamicInvoke(null);
                }
                else
                {
                    instance = CreateInstanceInternal(targetType);
                }
            }

            return instance;
        }

        private object CreateInstanceInternal(Type type)
        {
            var constructorInfo = GetConstructorInfoInternal(type);
            if (constructorInfo != null)
            {
                object createdInstance = null;

                var constructorParametersInfo = constructorInfo.GetParameters();

                if (constructorParametersInfo.Length == 0)
                {
                    createdInstance = constructorInfo.Invoke(null);
                }
                else
                {
                    object[] constructorParameters = new object[constructorParametersInfo.Length];
                    foreach (var constructorParameterInfo in constructorParametersInfo)
                    {
                        // Each argument is placed by its Position and resolved through GetService,
                        // so every parameter type must itself be resolvable and a constructor
                        // cycle recurses without end.
                        constructorParameters[constructorParameterInfo.Position] = GetService(constructorParameterInfo.ParameterType);
                    }

                    createdInstance = constructorInfo.Invoke(constructorParameters);
                }

                if (createdInstance != null)
                {
                    // Caches only registered types whose policy is not NonShared, and never
                    // overwrites an object stored during the nested parameter resolution.
                    if (typeRegistrations.ContainsKey(type) && typeRegistrations[type] != CreationPolicy.NonShared && !instances.ContainsKey(type))
                    {
                        instances.Add(type, createdInstance);
                    }
                }

                return createdInstance;
            }

            // Reached when no constructor was found, for example for interfaces and abstract
            // types.
            throw new ActivationException(String.Format("No public constructor found in {0}.", type.Name));
        }

        private ConstructorInfo GetConstructorInfoInternal(Type type)
        {
            ConstructorInfo constructorInfo = null;
            // Non-public constructors are candidates too.
            var constructorsInfo = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            // A sole constructor is used whether or not it carries PreferredConstructorAttribute.
            if (constructorsInfo.Length == 1)
            {
                constructorInfo = constructorsInfo[0];
            }
            else
            {
                foreach (var constructorInfoValue in constructorsInfo)
                {
                    // The first attributed constructor in reflection order wins at once, even over
                    // one with more parameters seen earlier.
                    var preferredConstructorAttributes = constructorInfoValue.GetCustomAttributes(typeof(PreferredConstructorAttribute), true);
                    if (preferredConstructorAttributes != null && preferredConstructorAttributes.Length > 0)
                    {
                        constructorInfo = constructorInfoValue;
                        break;
                    }
                    else if (constructorInfo != null)
                    {
                        // Without an attribute, the constructor with the most parameters wins; on
                        // a tie the earlier one is kept. For (), (IA) and (IA, IB), the
                        // two-parameter one is chosen.
                        if (constructorInfoValue.GetParameters().Length > constructorInfo.GetParameters().Length)
                        {
                            constructorInfo = constructorInfoValue;
                        }
                    }
                    else
                    {
                        constructorInfo = constructorInfoValue;
                    }
                }
            }

            return constructorInfo;
        }

        private Type GetElementTypeOfEnumerable(Type type)
        {
            var interfaces = type.GetInterfaces();

            // Returns the argument of the first generic IEnumerable<T> among the implemented
            // interfaces. List<int> gives int, string gives char, and IEnumerable<int> itself
            // gives null because GetInterfaces does not list the type itself.
            var item = interfaces.Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();

            return item;
        }

        private Type GetTargetTypeForKey(string key)
        {
            Type result = null;
            // Only direct registrations are searched, and the first match in dictionary
            // enumeration order is returned.
            foreach (var item in typeRegistrations.Keys)
            {
                if (item.FullName.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    result = item;
                    break;
                }
            }

            return result;
        }

        #endregion Private
    }
}
