/*
 * Marks a region of the map that can be filled on demand with a prefab loaded from Resources. Its
 * bounds follow the transform so that a loader can test them against the camera.
 */
using UnityEngine;
using FullInspector;

public class WorldPlacement : BaseBehavior
{
    [SerializeField]
    private Bounds m_bounds;

    public Vector3 center
    {
        get
        {
            // The stored bounds move by however far the transform has shifted from its recorded
            // start. For example, a bounds centre of (0,10,0), a start of (0,0,0) and a current
            // position of (0,5,0) give (0,15,0).
            return m_bounds.center + (transform.position - m_initialPosition);
        }
    }

    public Vector3 size
    {
        get
        {
            return m_bounds.size;
        }
    }

    public string resourcePath;

    [SerializeField]
    private Vector3 m_initialPosition;

    private GameObject m_instance;

    public bool isLoaded
    {
        get
        {
            // This relies on Unity's object-to-bool conversion, so a destroyed instance also reads
            // as not loaded.
            return m_instance;
        }
    }

    public GameObject GetInstance
    {
        get
        {
            return m_instance;
        }
    }

    public void Load()
    {
        GameObject roadActual = Resources.Load<GameObject>(resourcePath);

        // The instance is parented under this placement at local origin with unit scale, so it
        // moves with the placement.
        m_instance = Instantiate(roadActual);

        m_instance.transform.SetParent(transform);
        m_instance.transform.localPosition = Vector3.zero;
        m_instance.transform.localScale = Vector3.one;
    }

    public void Unload()
    {
        Destroy(m_instance);

        m_instance = null;
    }
}
