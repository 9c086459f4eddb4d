/*
 * Maps string keys to callbacks that take one object argument. RegisterCommand stores or replaces
 * an entry, and a null action removes it. FireCommand looks the key up and runs the callback with
 * the caller's argument. Because the class derives from Share, each named Instance keeps its own
 * separate table.
 */
using System;
using System.Collections.Generic;

namespace Mivador
{
    public sealed class CommandCenter : Share<CommandCenter>
    {
        public enum FireTypeEnum
        {
            FIREONCE,   // execute only once
            ALWAYS,     // always execute
        }
        private class InternalValue
        {
            public Action<object> theaction;
            public FireTypeEnum fireType;
        }
        private CommandCenter() { }

        private Dictionary<string, InternalValue> Commands = new Dictionary<string, InternalValue>();

        /// <summary>
        /// Registering an existing key replaces both its action and its fire type. A null or empty
        /// key returns false; a null action deletes the entry and still returns true whether or not
        /// the key existed.
        /// </summary>
        public bool RegisterCommand(string key, Action<object> theAction, FireTypeEnum fireType = FireTypeEnum.ALWAYS)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            if (theAction == null)
            {
                if (Commands.ContainsKey(key))
                {
                    Commands.Remove(key);
                }
            }
            else
            {
                InternalValue ival = new InternalValue();
                ival.theaction = theAction;
                ival.fireType = fireType;
                Commands[key] = ival;
            }
            return true;
        }

        public bool RemoveCommand(string key)
        {
            return RegisterCommand(key, null);
        }

        public bool FireCommand(string key, object param = null)
        {
            bool result = false;
            if (string.IsNullOrEmpty(key))
            {
                return result;
            }
            InternalValue ival = null;
            Commands.TryGetValue(key, out ival);
            if (ival != null)
            {
                if (ival.theaction != null)
                {
                    ival.theaction(param);
                    result = true;
                }
                // A FIREONCE entry is removed only after its action returns, so an action that
                // throws stays registered, and an action that re-registers its own key has that
                // new entry removed here.
                if (ival.fireType == FireTypeEnum.FIREONCE)
                {
                    Commands.Remove(key);
                }
            }
            return result;
        }

        public bool Clear()
        {
            Commands.Clear();
            return true;
        }
    }
}
