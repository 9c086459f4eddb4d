/*
 * Extension methods that return a component of the requested type already on the GameObject,
 * adding one only when none is found, so repeated calls never stack duplicates.
 */
using System;
using UnityEngine;

namespace Mivador
{
    public static class GameobjectUtil
    {
        public static T AddMissingComponent<T>(this GameObject obj) where T : MonoBehaviour
        {
            // A null GameObject returns null instead of throwing.
            if (obj == null)
            {
                return null;
            }

            T cmp = obj.GetComponent<T>();
            if (cmp == null)
            {
                cmp = obj.AddComponent<T>();
            }
            return cmp;
        }

        public static Component AddMissingComponent(this GameObject obj, Type type)
        {
            if (obj == null)
            {
                return null;
            }

            Component cmp = obj.GetComponent(type);
            if (cmp == null)
            {
                cmp = obj.AddComponent(type);
            }
            return cmp;
        }
    }
}
