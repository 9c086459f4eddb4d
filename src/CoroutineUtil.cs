/*
 * Runs coroutines without a scene object by forwarding to MRGameObject.shared, whose hidden
 * GameObject carries the CoroutineUtilComponent below; the wait classes are yield instructions for
 * those coroutines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// The MRC mark makes MRGameObject attach this component to its hidden object during setup,
    /// where it becomes the coroutine host.
    /// </summary>
    [MRC]
    class CoroutineUtilComponent : CurrentBaseT<CoroutineUtilComponent>
    {
    }

    public class CoroutineUtil : Singleton<CoroutineUtil>
    {
        MRGameObject _mrgameobject;

        /// <summary>
        /// Reading MRGameObject.shared here forces that object and its components to be created on
        /// first use of CoroutineUtil.
        /// </summary>
        private CoroutineUtil()
        {
            _mrgameobject = MRGameObject.shared;
        }

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return _mrgameobject.StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            _mrgameobject.StopCoroutine(routine);
        }

        public void StopAllCotoutines()
        {
            _mrgameobject.StopAllCotoutines();
        }
    }

    #region Wait instructions
    /// <summary>
    /// Yielded from a coroutine, this runs as a nested routine whose MoveNext is polled each frame
    /// until the predicate returns false; a null predicate ends at once.
    /// </summary>
    class WaitWhile : System.Collections.IEnumerator
    {
        Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return m_Predicate != null ? m_Predicate() : false;
        }

        public void Reset()
        {
            return;
        }
    }

    class WaitForFrames : CustomYieldInstruction
    {
        Func<bool> IsPaused;
        private int Frames;
        public WaitForFrames(int frames, Func<bool> isPaused = null)
        {
            Frames = frames;
            IsPaused = isPaused;
        }

        public override bool keepWaiting
        {
            get
            {
                if (IsPaused != null && IsPaused())
                {
                    return Frames > 0;
                }
                else
                {
                    // Post-decrement means a count of 2 keeps waiting for two checks (2, then 1)
                    // and ends on the third; while IsPaused reports true the count is held, not
                    // spent.
                    return Frames-- > 0;
                }
            }
        }
    }
    #endregion
}
