/*
 * Keeps one image that outlives scene loads and lets any code switch it on or off through static
 * calls. The first instance to run Awake becomes the shared instance and is kept alive across
 * scenes, and any later copy destroys itself. Enable and Disable only set the image's enabled
 * flag, and they log an error and change nothing if no instance exists yet or no image was
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAMBlocker : MonoBehaviour
{
    [SerializeField]
    private Image blockerImage;

    private static IAMBlocker instance;

    private void Awake()
    {
        // A duplicate returns before DontDestroyOnLoad, so only the first instance survives scene
        // changes.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        DontDestroyOnLoad(gameObject);
    }

    public static void Enable()
    {
        if (instance == null)
        {
            LogIt.Error("InputBlocker", "Enable null instance");
            return;
        }

        if (instance.blockerImage == null)
        {
            LogIt.Error("InputBlocker", "Enable null blockerImage");
            return;
        }

        instance.blockerImage.enabled = true;

    }

    public static void Disable()
    {
        if (instance == null)
        {
            LogIt.Error("InputBlocker", "Disable null instance");
            return;
        }

        if (instance.blockerImage == null)
        {
            LogIt.Error("InputBlocker", "Disable null blockerImage");
            return;
        }

        instance.blockerImage.enabled = false;
    }

}
