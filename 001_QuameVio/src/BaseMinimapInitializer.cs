using System;
using QuameVio.Frameworks.Utils;
using QuameVio.Minimap;
using QuameVio.Modal;
using QuameVio.Lannodex;
using QuameVio.ZallaVan;
using UnityEngine;

public class BaseMinimapInitializer
{
    /// <summary>
    /// Runs before the first scene so the service and the manager exist before any scene Awake
    /// needs them.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void CreateManagerAndService()
    {
        IMinimapModel model = null;
        model = new WheelMinimapModel();

        // ref - http://docs.unity3d.com/ScriptReference/MonoBehaviour.Awake.html
        // Because these Awake functions are all coroutines, they'll interrupt each other while Coroutining - 
        // There is no guarantee that the FB manager is going to get awoken before the currency manager, etc.
        // Lesson is despite having the DontDestroyOnLoad(gameObject) in there it didn't correctly assign who is "first to awake".
        // Turns out there is a createCurrencyManager method that gets called in "BeforeSceneLoad" that is creating an object
        // first for us.  To work around all of this we need to create our first object ahead of time so that our
        // Awake values get called first only after this instance is created, and perform all of their functions
        
        // using the instantiate function and DontDestroyOnLoad(instance.gameobject) is the current way we can create
        // dependant Managers + Object References. 
        GameObject serviceObject = new GameObject("MinimapService");
        GameObject.DontDestroyOnLoad(serviceObject);

        // If the prefab fails to load, the service stays on the object but never gets Init.
        var minimapService = serviceObject.AddComponent<LannodexMinimapEventService>();

        MinimapEventManager prefab = Resources.Load<MinimapEventManager>("MinimapEventManager");
        if (prefab == null)
        {
            LogIt.Error("MinimapEventManager", "null prefab");
            return;
        }

        MinimapEventManager instance = GameObject.Instantiate(prefab);
        if (instance == null)
        {
            LogIt.Error("MinimapEventManager", "null Instance");
            return;
        }

        // Keeps the manager even though it is reparented next. Both objects live under the
        // persistent service object.
        GameObject.DontDestroyOnLoad(instance.gameObject);
        instance.transform.SetParent(serviceObject.transform);
        // The manager and the service share the same model instance.
        instance.Init(model);
        minimapService.Init(model);

        LogIt.Log("MinimapEventManager", "MinimapEventManager Instance created.");
    }
}
