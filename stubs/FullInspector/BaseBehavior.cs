// Stand-in for FullInspector.BaseBehavior and BaseScriptableObject (Full Inspector): plain MonoBehaviour/ScriptableObject bases; the inspector's own serialization is not needed here.
using UnityEngine;

namespace FullInspector
{
    public class BaseBehavior : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public class BaseScriptableObject : ScriptableObject
    {
    }
}

namespace FullInspector.Internal
{
    // The game imports this namespace; none of its types are called.
    public static class fiImportsOnly { }
}
