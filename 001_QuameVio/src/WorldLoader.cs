/*
 * Streams map world sections in and out by camera visibility. In every LateUpdate, each child
 * WorldPlacement's bounds are tested against the camera frustum. Sections that come into view are
 * loaded, and sections that leave it are unloaded. A listener is told the lowest and highest
 * visible world numbers whenever that range changes.
 */
using UnityEngine;
using System;

public class WorldLoader : MonoBehaviour
{
    /// <summary>
    /// Arguments are the lowest and highest visible world numbers, which count from 1. With nothing
    /// visible they are 9999 and -1.
    /// </summary>
    public event Action<int, int> WorldsLoadedUnloadedEvent;

    [SerializeField]
    private Camera m_camera;

    private WorldPlacement[] m_worldPlacements;

    private Plane[] m_cameraPlanes;

    private int m_lowestVisibleWorldIndex = 9999;
    private int m_highestVisibleWorldIndex = -1;

    /// <summary>
    /// Takes a 0-based index into the child placements, and returns null when it is out of range or
    /// before Start has run.
    /// </summary>
    public WorldPlacement GetWorldBundlePlacement(int worldIndex)
    {
        if(m_worldPlacements != null && 
           worldIndex >= 0 && m_worldPlacements.Length > worldIndex)
        {
            return m_worldPlacements [worldIndex];
        }

        return null;
    }

    void Start()
    {
        m_worldPlacements = GetComponentsInChildren<WorldPlacement>();

        // The frustum planes are computed once here, so later visibility tests use the camera's
        // view as it was at Start.
        m_cameraPlanes = GeometryUtility.CalculateFrustumPlanes(m_camera);
    }

    void LateUpdate()
    {
        bool didLoad = false;
        bool didUnload = false;

        int lowestVisibleWorldIndex = 9999;
        int highestVisibleWorldIndex = -1;

        for (int i = 0; i < m_worldPlacements.Length; i++)
        {
            Bounds bounds = new Bounds(m_worldPlacements[i].center, m_worldPlacements[i].size);

            if (IsOnScreen(bounds))
            {
                if(m_worldPlacements[i].isLoaded == false)
                {
                    m_worldPlacements[i].Load();
                    didLoad = true;
                }

                // Placement index 0 is reported as world 1, which keeps the event's numbers one
                // higher than the indexes GetWorldBundlePlacement accepts.
                int worldIndex = i + 1;
                if (lowestVisibleWorldIndex > worldIndex)
                {
                    lowestVisibleWorldIndex = worldIndex;
                }

                if (highestVisibleWorldIndex < worldIndex)
                {
                    highestVisibleWorldIndex = worldIndex;
                }
            }
            else if(m_worldPlacements[i].isLoaded == true)
            {
                m_worldPlacements[i].Unload();
                didUnload = true;
            }
        }

        if (didUnload == true)
        {
            // Unused assets are freed once per frame after any unload, not once per unloaded
            // section.
            Resources.UnloadUnusedAssets();
        }

        // Comparing against the stored range means the event fires only when the visible range
        // changes, not every frame.
        if (m_lowestVisibleWorldIndex != lowestVisibleWorldIndex || 
            m_highestVisibleWorldIndex != highestVisibleWorldIndex)
        {
            m_lowestVisibleWorldIndex = lowestVisibleWorldIndex;
            m_highestVisibleWorldIndex = highestVisibleWorldIndex;

            if (WorldsLoadedUnloadedEvent != null)
                WorldsLoadedUnloadedEvent(m_lowestVisibleWorldIndex, m_highestVisibleWorldIndex);
        }
    }

    private bool IsOnScreen(Bounds bounds)
    {
        return GeometryUtility.TestPlanesAABB(m_cameraPlanes, bounds);
    }
}
