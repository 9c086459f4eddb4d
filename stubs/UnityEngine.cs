// Stand-in for the Unity engine, which is not rebuilt here: only the UnityEngine members that
// Mivador's src/ calls, doing what the engine does, plus MonoBehaviour.RunFrame, the host's call
// that runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None,
        HideAndDontSave,
    }

    public class Object
    {
        bool destroyed;

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Detaches a component from its GameObject and sends it OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Component com = obj as Component;
            if (com == null || com.destroyed)
            {
                return;
            }
            com.destroyed = true;
            com.gameObject.components.Remove(com);
            com.SendMessage("OnDestroy");
        }

        // No scene is ever unloaded here, so every object already outlives scene loads.
        public static void DontDestroyOnLoad(Object target) { }

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.destroyed;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject;

        // Finds a message such as Awake by name, also when it is private or protected.
        internal void SendMessage(string name)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component com = (Component)Activator.CreateInstance(componentType, true);
            com.gameObject = this;
            components.Add(com);
            com.SendMessage("Awake");
            return com;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> routines = new Stack<IEnumerator>();
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset() { }
    }

    public class MonoBehaviour : Component
    {
        static List<Coroutine> running = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.owner = this;
            coroutine.routines.Push(routine);
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            running.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            running.RemoveAll(coroutine => coroutine.owner == this);
        }

        /// <summary>
        /// Host side: runs one frame, resuming every running coroutine once.
        /// </summary>
        public static void RunFrame()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (running.Contains(coroutine))
                {
                    Step(coroutine);
                }
            }
        }

        // Runs the innermost routine up to its next yield; a yielded IEnumerator runs as a nested
        // routine at once, and the outer one goes on when it ends.
        static void Step(Coroutine coroutine)
        {
            while (coroutine.routines.Count > 0)
            {
                IEnumerator routine = coroutine.routines.Peek();
                if (!routine.MoveNext())
                {
                    coroutine.routines.Pop();
                }
                else if (routine.Current is IEnumerator nested)
                {
                    coroutine.routines.Push(nested);
                }
                else
                {
                    return;
                }
            }
            running.Remove(coroutine);
        }
    }

    /// <summary>
    /// Writes each message to the console, warnings and errors to standard error. Acts as a
    /// development build.
    /// </summary>
    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        static void Write(TextWriter writer, object message)
        {
            string text = message + "";
            writer.Write(text.EndsWith("\n") ? text : text + "\n");
        }

        public static void Log(object message) { Write(Console.Out, message); }
        public static void Log(object message, Object context) { Write(Console.Out, message); }
        public static void LogFormat(string format, params object[] args) { Write(Console.Out, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(Console.Out, string.Format(format, args)); }

        public static void LogWarning(object message) { Write(Console.Error, message); }
        public static void LogWarning(object message, Object context) { Write(Console.Error, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(Console.Error, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write(Console.Error, string.Format(format, args)); }

        public static void LogError(object message) { Write(Console.Error, message); }
        public static void LogError(object message, Object context) { Write(Console.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(Console.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(Console.Error, string.Format(format, args)); }
    }

    public static class Application
    {
        // The folder "Assets" under the current directory, so the project is the current directory.
        public static string dataPath { get { return Directory.GetCurrentDirectory().Replace('\\', '/') + "/Assets"; } }

        public static bool isEditor { get { return false; } }
    }
}
