using System;
using System.Collections.Generic;
using BrirarelLib.BrirarelManagerFiles;

namespace BrirarelLib
{
    /// <summary>
    /// Creates what differs between the programs that use the library: the app registers the
    /// class to use for an abstract type, and asks for an instance of it later.
    /// </summary>
    public class PlatformDependentCreator
    {
        public static readonly PlatformDependentCreator Instance = new PlatformDependentCreator();

        private readonly Dictionary<Type, Type> _realizations = new Dictionary<Type, Type>();

        public void RegisterInterfaceRealization(Type interfaceType, Type realizationType)
        {
            if (!interfaceType.IsAssignableFrom(realizationType))
                throw new ArgumentException(realizationType + " is not a " + interfaceType);
            lock (_realizations) _realizations[interfaceType] = realizationType;
        }

        public T GetRealization<T>()
        {
            Type realization;
            lock (_realizations)
            {
                if (!_realizations.TryGetValue(typeof(T), out realization))
                    throw new InvalidOperationException("No realization registered for " + typeof(T));
            }
            return (T)Activator.CreateInstance(realization);
        }

        public BrirarelManager GetBrirarelManager()
        {
            return new BrirarelManager();
        }
    }
}
