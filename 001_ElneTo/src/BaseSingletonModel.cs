using System;
using System.Collections.Generic;

namespace ElneTo
{
    /// <summary>
    /// Keeps one loaded instance per model type. Invalidating a type drops its instance, so the
    /// next GetInstanceAsync of that type creates and loads a fresh one.
    /// </summary>
    public abstract class BaseSingletonModel : BaseModel
    {
        static readonly Dictionary<Type, BaseSingletonModel> instances = new Dictionary<Type, BaseSingletonModel>();

        public static bool HasValueForType(Type type)
        {
            lock (instances)
                return instances.ContainsKey(type);
        }

        /// <summary>
        /// Returns the cached instance of the type, creating and caching it first if there is none.
        /// </summary>
        public static BaseSingletonModel SingletonInstance(Type type, Func<BaseSingletonModel> create)
        {
            lock (instances)
            {
                if (!instances.TryGetValue(type, out BaseSingletonModel instance))
                {
                    instance = create();
                    instances[type] = instance;
                }
                return instance;
            }
        }

        public static void InvalidateModel(Type type)
        {
            lock (instances)
                instances.Remove(type);
        }
    }
}
