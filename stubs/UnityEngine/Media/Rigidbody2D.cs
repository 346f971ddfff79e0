// Stand-in for UnityEngine.Rigidbody2D, RigidbodyType2D and ForceMode2D (Unity engine): a dynamic body falls with gravity and moves by its velocity each fixed step; no contacts are solved.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Rigidbody2D : Component
    {
        Vector2 m_Force;
        float m_Torque;
        Vector2? m_MovePosition;
        float? m_MoveRotation;

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get; set; }
        public bool useAutoMass { get; set; }

        public Vector2 position
        {
            get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
        }

        /// <summary>
        /// Inertia here comes only from a CircleCollider2D or a BoxCollider2D, and equals the mass
        /// when neither is attached. Unity sums it over all attached colliders.
        /// </summary>
        public float inertia
        {
            get
            {
                var circle = GetComponent<CircleCollider2D>();
                if (circle != null)
                {
                    Vector3 s = transform.lossyScale;
                    float r = circle.radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
                    return Math.Max(1e-4f, 0.5f * mass * r * r);
                }
                var box = GetComponent<BoxCollider2D>();
                if (box != null)
                {
                    Vector3 s = transform.lossyScale;
                    float w = box.size.x * s.x, h = box.size.y * s.y;
                    return Math.Max(1e-4f, mass * (w * w + h * h) / 12f);
                }
                return Math.Max(1e-4f, mass);
            }
        }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / Math.Max(1e-4f, mass);
            else m_Force += force;
        }

        public void AddRelativeForce(Vector2 relativeForce) { AddRelativeForce(relativeForce, ForceMode2D.Force); }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode)
        {
            Vector3 f = transform.rotation * new Vector3(relativeForce.x, relativeForce.y, 0f);
            AddForce(new Vector2(f.x, f.y), mode);
        }

        public void AddTorque(float torque) { AddTorque(torque, ForceMode2D.Force); }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic || freezeRotation) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / inertia * Mathf.Rad2Deg;
            else m_Torque += torque;
        }

        public void MovePosition(Vector2 position) { m_MovePosition = position; }
        public void MoveRotation(float angle) { m_MoveRotation = angle; }

        /// <summary>
        /// Bodies here never sleep: IsSleeping is always false, IsAwake is always true, and Sleep
        /// and WakeUp do nothing. Unity puts resting bodies to sleep.
        /// </summary>
        public bool IsSleeping() { return false; }
        public bool IsAwake() { return true; }
        public void Sleep() { }
        public void WakeUp() { }

        private void FixedUpdate()
        {
            if (!simulated || !gameObject.activeInHierarchy) return;
            float dt = Time.deltaTime;
            if (m_MovePosition.HasValue) { position = m_MovePosition.Value; m_MovePosition = null; }
            if (m_MoveRotation.HasValue) { rotation = m_MoveRotation.Value; m_MoveRotation = null; }
            if (bodyType == RigidbodyType2D.Static || dt <= 0f) return;
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                Vector2 accel = Physics2D.gravity * gravityScale + m_Force / Math.Max(1e-4f, mass);
                velocity = (velocity + accel * dt) * (1f / (1f + drag * dt));
                if (!freezeRotation)
                    angularVelocity = (angularVelocity + m_Torque / inertia * Mathf.Rad2Deg * dt) * (1f / (1f + angularDrag * dt));
            }
            m_Force = Vector2.zero;
            m_Torque = 0f;
            if (velocity != Vector2.zero) position += velocity * dt;
            if (angularVelocity != 0f && !freezeRotation) rotation += angularVelocity * dt;
        }
    }
}
