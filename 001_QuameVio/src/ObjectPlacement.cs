/* http://www.fullinspector.io/ */
using FullInspector;

/// <summary>
/// Use this class to quickly place objects in a scene with full inspector.
/// </summary>
public class ObjectPlacement : BaseBehavior 
{
	/// <summary>
	/// Prefabs listed in the inspector for scene placement. There is no behavior here.
	/// </summary>
	public UnityEngine.GameObject [] prefabs;
}
