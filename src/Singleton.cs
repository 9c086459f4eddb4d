/*
 * Holds one lazily created instance per derived type, built through its non-public parameterless
 * constructor on the first read of shared. Creation failures are logged and leave shared null, so
 * each later read retries.
 */
using System;
using System.Reflection;

namespace Mivador
{
    public abstract class Singleton<T> where T : Singleton<T>
    {
        private static T _shared = null;
        private static bool _init = false;

        protected Singleton()
        {
        }

        public static T shared
        {
            get
            {
                if (_shared == null)
                {
                    try
                    {
                        // A public parameterless constructor is not matched by these flags;
                        // derived types need a private or protected one.
                        ConstructorInfo info = typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                        if (info == null)
                        {
                            Logging.LogError(typeof(T).Name + " has no private construction function required by singleton pattern!");
                        }
                        // _shared is assigned before InitDataAfterInstance runs, so reading shared
                        // during that call returns the unfinished instance and also triggers
                        // InitDataAfterApplicationRunning early.
                        _shared = info.Invoke(null) as T;
                        _shared.InitDataAfterInstance();
                    }
                    catch (SystemException error)
                    {
                        Logging.LogError("There is a fatal error when creating singleton of {0} : {1}", typeof(T).Name, error.Message);
                        _shared = null;
                    }
                    catch
                    {
                        Logging.LogError("There is a fatal error when creating singleton of {0}", typeof(T).Name);
                        _shared = null;
                    }
                }
                // InitDataAfterApplicationRunning runs once, on the first access through shared that
                // finds an instance.
                if(!_init && _shared != null)
                {
                    _init = true;
                    _shared.InitDataAfterApplicationRunning();
                }
                return _shared;
            }
        }

        protected virtual void InitDataAfterInstance()
        { }
        protected virtual void InitDataAfterApplicationRunning()
        { }
    }
}
