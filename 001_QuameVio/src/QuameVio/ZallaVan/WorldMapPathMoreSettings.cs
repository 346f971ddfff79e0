/*
 * Holds serialized world start and end points, a bezier path and a gizmo toggle for the map path;
 * it has no behavior of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

namespace QuameVio.ZallaVan
{
    [System.Serializable]
    public class WorldMapPathMoreSettings : BaseBehavior
    {
        public StartEndPoint[] worlds;


        [SerializeField, HideInInspector]
        private List<StartEndPoint> gWorlds;

        [SerializeField]
        private BezierPath path;


        public bool toggleGizmos = true;
    }
}
