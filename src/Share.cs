/*
 * Lazily creates instances of a derived type through its non-public parameterless constructor: one
 * unnamed instance via shared or Instance(), plus one per distinct name via Instance(name). Each
 * closed generic type has its own static table. A new instance gets InitDataAfterInstance and then
 * InitDataAfterApplicationRunning right away.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mivador
{
    public abstract class Share<T> where T : Share<T>
    {
        private static Dictionary<string, T> dict = new Dictionary<string, T>();

        protected Share()
        {
        }

        private static T CreateInstance()
        {
            T obj = null;
            try
            {
                // Only non-public constructors are searched, so a derived type must declare a
                // private or protected parameterless constructor.
                ConstructorInfo info = typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (info == null)
                {
                    Logging.LogError(typeof(T).Name + " has no private construction function required by singleton pattern!");
                }
                obj = info.Invoke(null) as T;
                obj.InitDataAfterInstance();
            }
            catch (SystemException error)
            {
                // Any failure during construction or InitDataAfterInstance is logged and yields
                // null, and InitDataAfterApplicationRunning is then skipped.
                Logging.LogError("There is a fatal error when creating singleton of {0} : {1}", typeof(T).Name, error.Message);
                obj = null;
            }
            catch
            {
                Logging.LogError("There is a fatal error when creating singleton of {0}", typeof(T).Name);
                obj = null;
            }
            if (obj != null)
            {
                obj.InitDataAfterApplicationRunning();
            }
            return obj;
        }

        public static T Instance(string name = null)
        {
            T result = null;
            if (string.IsNullOrEmpty(name))
            {
                if (_shared == null)
                {
                    _shared = CreateInstance();
                }
                result = _shared;
            }
            else
            {
                dict.TryGetValue(name, out result);
                // A failed creation stores null under the name, so the next call with that name
                // tries again; _shared likewise stays null after a failure.
                if (result == null)
                {
                    result = CreateInstance();
                    dict[name] = result;
                }
            }
            return result;
        }

        private static T _shared = null;

        public static T shared
        {
            get
            {
                return Instance();
            }
        }
        protected virtual void InitDataAfterInstance()
        { }
        protected virtual void InitDataAfterApplicationRunning()
        { }
    }
}
