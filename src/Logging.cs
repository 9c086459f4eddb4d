/*
 * Wraps the Unity console with a switch fixed once at startup: messages go out only in development
 * builds or the editor, each prefixed with the local time to the millisecond and ended with a
 * newline. Each level offers plain, context-object, format and context-plus-format overloads.
 */
using System;
using UnityEngine;

namespace Mivador
{
    public static class Logging
    {
        static bool enable = false;
        /// <summary>
        /// Two-digit year, month and day, then the time with milliseconds after a colon, followed
        /// by " : ".
        /// </summary>
        private static string CurTime { get { return System.DateTime.Now.ToString("yy-MM-dd HH:mm:ss:fff") + " : "; } }

        static Logging()
        {
            // Read once in the static constructor, so the setting cannot change while running and
            // nothing in this class turns it back on.
            enable = Debug.isDebugBuild || UnityEngine.Application.isEditor;
        }

        public static void Log(string msg)
        {
            if (enable)
            {
                // The message is passed unformatted, so braces in it are printed as they are.
                UnityEngine.Debug.Log(CurTime + msg + "\n");
            }
        }
        public static void Log(UnityEngine.Object context, string msg)
        {
            if (enable)
            {
                // The context object lets the Unity console highlight that object when the entry
                // is selected.
                UnityEngine.Debug.Log(CurTime + msg + "\n", context);
            }
        }
        public static void Log(string format, params object[] args)
        {
            if (enable)
            {
                // The timestamp is joined into the format string before formatting; it holds no
                // braces, so placeholders in format still line up with args.
                UnityEngine.Debug.LogFormat(CurTime + format + "\n", args);
            }
        }
        public static void Log(UnityEngine.Object context, string format, params object[] args)
        {
            if (enable)
            {
                UnityEngine.Debug.LogFormat(context, CurTime + format + "\n", args);
            }
        }

        public static void LogWarning(string msg)
        {
            if (enable)
            {
                UnityEngine.Debug.LogWarning(CurTime + msg + "\n");
            }
        }
        public static void LogWarning(UnityEngine.Object context, string msg)
        {
            if (enable)
            {
                UnityEngine.Debug.LogWarning(CurTime + msg + "\n", context);
            }
        }
        public static void LogWarning(string format, params object[] args)
        {
            if (enable)
            {
                UnityEngine.Debug.LogWarningFormat(CurTime + format + "\n", args);
            }
        }
        public static void LogWarning(UnityEngine.Object context, string format, params object[] args)
        {
            if (enable)
            {
                UnityEngine.Debug.LogWarningFormat(context, CurTime + format + "\n", args);
            }
        }

        public static void LogError(string msg)
        {
            if (enable)
            {
                UnityEngine.Debug.LogError(CurTime + msg + "\n");
            }
        }
        public static void LogError(UnityEngine.Object context, string msg)
        {
            if (enable)
            {
                UnityEngine.Debug.LogError(CurTime + msg + "\n", context);
            }
        }
        public static void LogError(string format, params object[] args)
        {
            if (enable)
            {
                UnityEngine.Debug.LogErrorFormat(CurTime + format + "\n", args);
            }
        }
        public static void LogError(UnityEngine.Object context, string format, params object[] args)
        {
            if (enable)
            {
                UnityEngine.Debug.LogErrorFormat(context, CurTime + format + "\n", args);
            }
        }
    }
}
