// Stand-in for the dispatch part of UnityEngine.EventSystems.ExecuteEvents (Unity UI), internal: sends an event to the handlers on an object or its nearest handling parent.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    internal static class UIDispatch
    {
        static bool ShouldSendTo(Component c)
        {
            if (c == null)
                return false;
            Behaviour b = c as Behaviour;
            return b == null || b.isActiveAndEnabled;
        }

        static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            List<T> list = new List<T>();
            if (go == null || !go.activeInHierarchy)
                return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                T h = c as T;
                if (h != null && ShouldSendTo(c))
                    list.Add(h);
            }
            return list;
        }

        public static bool CanHandle<T>(GameObject go) where T : class, IEventSystemHandler
        {
            return Handlers<T>(go).Count > 0;
        }

        public static bool Execute<T>(GameObject target, Action<T> functor) where T : class, IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try
                {
                    functor(h);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandle<T>(t.gameObject))
                    return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> functor) where T : class, IEventSystemHandler
        {
            GameObject target = GetEventHandler<T>(root);
            if (target != null)
                Execute(target, functor);
            return target;
        }

        // False when an enabled CanvasGroup above the object stops raycasts, so a pointer cannot reach it.
        public static bool RaycastReaches(GameObject go)
        {
            // Only CanvasGroups are checked here, whereas Unity's Graphic raycast also asks the
            // object's other raycast filters and stops climbing at a Canvas that overrides
            // sorting.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.blocksRaycasts)
                        return false;
                    if (g.ignoreParentGroups)
                        break;
                }
            }
            return true;
        }
    }
}
