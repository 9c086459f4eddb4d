/*
 * Keyed store where each value carries a reference count. Entries are added at count zero, and
 * IncreaseReferenceCount and DecreaseReferenceCount move the count; once a decrease leaves it at
 * zero or below, the entry is dropped and OnRemove is told. ForceClearAll drops everything
 * regardless of counts, and the implicit conversion gives a plain snapshot without counts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mivador
{
    public class RcDictionary<TKey, TValue>
    {
        public class InternalClass
        {
            public TValue value;
            public Rcbool Counter = new Rcbool();
        }
        protected Dictionary<TKey, InternalClass> _Dict = new Dictionary<TKey, InternalClass>();
        protected Func<TValue, TValue, bool> EqualFunc = null;
        protected Action<TKey, TValue> OnRemove = null;

        public RcDictionary(Func<TValue, TValue, bool> equals = null, Action<TKey, TValue> OnRemoveDelegate = null)
        {
            // Subclasses can override DefaultEquals and DefaultOnRemoveDelegate to change
            // behaviour when no delegate is passed.
            EqualFunc = equals ?? DefaultEquals;
            OnRemove = OnRemoveDelegate ?? DefaultOnRemoveDelegate;
        }

        protected virtual bool DefaultEquals(TValue value, TValue value2)
        {
            // Prefers a public Equals taking TValue itself, found by reflection, over
            // Equals(object); both values are non-null here because null values are rejected on
            // add.
            MethodInfo equalsMethod = typeof(TValue).GetMethod("Equals", new Type[] { typeof(TValue) });
            if (equalsMethod != null && equalsMethod.ReturnType == typeof(bool))
            {
                return (bool)equalsMethod.Invoke(value, new object[] { value2 });
            }
            return value.Equals(value2);
        }

        protected virtual void DefaultOnRemoveDelegate(TKey key, TValue value)
        {

        }

        public static implicit operator Dictionary<TKey, TValue>(RcDictionary<TKey, TValue> obj)
        {
            // Entries are copied into a new dictionary, so adding or removing keys in either one
            // does not affect the other.
            var result = new Dictionary<TKey, TValue>();
            foreach (var kv in obj._Dict)
            {
                result[kv.Key] = kv.Value.value;
            }
            return result;
        }
        public virtual TValue this[TKey key]
        {
            get
            {
                InternalClass wrap = null;
                _Dict.TryGetValue(key, out wrap);
                return wrap != null ? wrap.value : default(TValue);
            }

            set
            {
                // Assignment uses NOT_OVERWRITE, so setting a key that holds a different value
                // keeps the old one and only logs a warning; counts are never changed.
                AddWithoutIncreasingReferenceCount(key, value);
            }
        }

        public virtual bool AddWithoutIncreasingReferenceCount(TKey key, TValue value, RcDictionary_ADDOPTIONS option = RcDictionary_ADDOPTIONS.NOT_OVERWRITE)
        {
            if (value == null)
            {
                return false;
            }

            bool result = true;
            InternalClass iclass = null;
            _Dict.TryGetValue(key, out iclass);
            // Overwriting reports the old value to OnRemove and builds a new wrapper, so the count
            // restarts at zero. Re-adding an equal value without OVERWRITE returns true and keeps
            // the entry and its count.
            if (iclass == null || option == RcDictionary_ADDOPTIONS.OVERWRITE)
            {
                if (iclass != null && iclass.value != null && OnRemove != null)
                {
                    OnRemove(key, iclass.value);
                }
                iclass = new InternalClass();
                iclass.value = value;
                _Dict[key] = iclass;
            }
            else if (EqualFunc == null || !EqualFunc(value, iclass.value))
            {
                result = false;
                Logging.LogWarning("RcDictionary can not add an existing key '{0}' !", key);
            }
            return result;
        }
        public virtual bool ContainsKey(TKey key)
        {
            return _Dict.ContainsKey(key);
        }
        public virtual int ReferenceCount(TKey key)
        {
            int result = 0;
            InternalClass icount = null;
            if (_Dict.TryGetValue(key, out icount))
            {
                result = icount.Counter.Counter;
            }
            return result;
        }
        public virtual void IncreaseReferenceCount(TKey key)
        {
            InternalClass icount = null;
            if (_Dict.TryGetValue(key, out icount))
            {
                icount.Counter.IncreaseCount();
            }
        }
        public virtual void DecreaseReferenceCount(TKey key)
        {
            InternalClass icount = null;
            _Dict.TryGetValue(key, out icount);
            if (icount != null)
            {
                icount.Counter.DecreaseCount();
                // The Rcbool conversion is true only for a count above zero, so decreasing an
                // entry that was never increased, from 0 to -1, removes it too.
                if (!icount.Counter)
                {
                    if (OnRemove != null)
                    {
                        OnRemove(key, icount.value);
                    }
                    _Dict.Remove(key);
                }
            }
        }
        public virtual void ForceClearAll()
        {
            // OnRemove must not add or remove keys here, since changing the dictionary while it is
            // enumerated throws.
            foreach (var kv in _Dict)
            {
                if (OnRemove != null)
                {
                    OnRemove(kv.Key, kv.Value.value);
                }
            }
            _Dict.Clear();
        }
    }
    public enum RcDictionary_ADDOPTIONS
    {
        /// <summary>
        /// NOT_OVERWRITE is the default for AddWithoutIncreasingReferenceCount and is what the
        /// indexer setter uses.
        /// </summary>
        OVERWRITE = 0,      // overwrite old value
        NOT_OVERWRITE       // do not overwrite old value
    }
}
