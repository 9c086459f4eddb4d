/*
 * Keeps one hidden GameObject that survives scene loads, fills it with every MonoBehaviour type
 * marked MRC in this library's assembly and the game script assembly, and lends its
 * CoroutineUtilComponent for running coroutines. Setup runs once, through the Singleton base, when
 * shared is first read.
 */
using System;
using System.Linq;
using System.Reflection;

using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// Inherited = false, together with the scan's non-inherited lookup, means subclasses of a
    /// marked class are not picked up unless they carry the mark themselves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class MRCAttribute : Attribute
    {
        public MRCAttribute() { }
    }

    public sealed class MRGameObject : Singleton<MRGameObject>
    {
        private MRGameObject() { }

        protected override void InitDataAfterInstance()
        {
            if (Obj == null)
            {
                Obj = new GameObject();
                // HideAndDontSave keeps the object out of the hierarchy and saved scenes;
                // DontDestroyOnLoad keeps it, with its components and coroutines, across scene
                // changes.
                Obj.hideFlags = HideFlags.HideAndDontSave;
                GameObject.DontDestroyOnLoad(Obj);
            }

            // Scans this library's assembly and the game's default script assembly, when the
            // project has one, so marked types in either are picked up.
            AutoLoadComponentWithMRAttribute(GetType().Assembly);
            Assembly gameAssembly = null;
            try
            {
                gameAssembly = Assembly.Load("Assembly-CSharp");
            }
            catch (System.IO.FileNotFoundException)
            {
            }
            AutoLoadComponentWithMRAttribute(gameAssembly);
            
            // Only valid after the scan, since the component is added there as a marked type of
            // this library's assembly.
            Com = Obj.GetComponent<CoroutineUtilComponent>();
        }

        private GameObject Obj;
        private CoroutineUtilComponent Com;

        #region Coroutine function
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return Com.StartCoroutine(routine);
        }
        public void StopCoroutine(Coroutine routine)
        {
            Com.StopCoroutine(routine);
        }
        public void StopAllCotoutines()
        {
            Com.StopAllCoroutines();
        }
        #endregion

        #region Component function
        public Component AddComponent(System.Type Type)
        {
            return Obj.AddMissingComponent(Type);
        }
        public void DestroyComponent(System.Type Type)
        {
            Component com = Obj.GetComponent(Type);
            // Unity's bool conversion treats a missing or destroyed component as false; Destroy
            // takes effect at the end of the frame.
            if (com)
            {
                GameObject.Destroy(com);
            }
        }
        public void AutoLoadComponentWithMRAttribute(Assembly asm)
        {
            if(asm == null)
            {
                return;
            }
            System.Type mrcType = typeof(MRCAttribute);
            System.Type monoBehaviourType = typeof(MonoBehaviour);
            var scriptTypeArray = from t in asm.GetTypes()
                                where (t.GetCustomAttributes(mrcType, false).Length > 0 && t.IsSubclassOf(monoBehaviourType))
                                select t;

            // AddMissingComponent skips types already present, so scanning an assembly again adds
            // nothing new.
            foreach (System.Type type in scriptTypeArray)
            {
                Obj.AddMissingComponent(type);
            }
        }
        #endregion

    }
}
