/*
 * A pooled dot on the aim line. NormalAimLine sets its distanceFromOrigin along the path and
 * places it from that value, and gives its sprite renderer the shared tinted material. Its pool
 * hooks are empty.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class AimLineCircle : MonoBehaviour, IPoolable
    {
        private float m_distanceFromOrigin;

        public float distanceFromOrigin
        {
            get { return m_distanceFromOrigin; }
            set { m_distanceFromOrigin = value; }
        }

        public SpriteRenderer spriteRenderer;

        #region IPoolable

        public bool shouldPersistInPool
        {
            get { return false; }
        }

        public GameObject prefab
        {
            get;
            set;
        }

        public void OnSpawn()
        {
        }

        public void OnDespawn()
        {
        }

        #endregion

        /// <summary>
        /// Explicit interface member that returns the component's own GameObject.
        /// </summary>
        GameObject IPoolable.gameObject
        {
            get
            {
                return this.gameObject;
            }
        }
    }
}
