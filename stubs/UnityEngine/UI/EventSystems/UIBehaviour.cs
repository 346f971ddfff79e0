// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI): base of the UI components with Unity's protected lifecycle hooks.
using System;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }

        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }

        public bool IsDestroyed() { return this == null; }

        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnCanvasGroupChanged() { }
    }
}
