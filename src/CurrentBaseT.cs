/*
 * Keeps a static reference to the first live instance of each derived component type; a later
 * duplicate destroys only its own component in Awake, and OnDestroy clears the reference only when
 * the current instance goes.
 */
using UnityEngine;

namespace Mivador
{
    public abstract class CurrentBaseT<T> : MonoBehaviour where T : CurrentBaseT<T>
    {
        public static T current;

        protected void Awake()
        {
            if(CurrentBaseT<T>.current!= null)
                Destroy(this);
            else
                CurrentBaseT<T>.current = this as T;
        }
        protected void OnDestroy()
        {
            if (CurrentBaseT<T>.current == this as T)
                CurrentBaseT<T>.current = null;
        }
    }
}
