/*
 * Declares an empty behaviour type derived from the inspector library's BaseBehavior.
 */
using FullInspector;

public class AudioManagerAutomator : BaseBehavior
{
}
