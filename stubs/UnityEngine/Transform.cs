// Stand-in for the Unity engine, not the real thing: Transform, a real hierarchy of local poses
// (position, rotation, scale) whose world values are composed through the parents on demand.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Transform parent => m_Parent;

        public Vector3 position
        {
            get => m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get
            {
                var q = m_LocalRotation;
                for (var t = m_Parent; !(t is null); t = t.m_Parent) q = t.m_LocalRotation * q;
                return q;
            }
            set => m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                var s = m_LocalScale;
                // Scales are multiplied axis by axis, ignoring rotations, while Unity derives
                // lossyScale from the world matrix, so the two differ under rotated, non-uniformly
                // scaled parents.
                for (var t = m_Parent; !(t is null); t = t.m_Parent) s = Vector3.Scale(t.m_LocalScale, s);
                return s;
            }
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public Vector3 TransformPoint(Vector3 position)
        {
            for (var t = this; !(t is null); t = t.m_Parent)
                position = t.m_LocalRotation * Vector3.Scale(t.m_LocalScale, position) + t.m_LocalPosition;
            return position;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (!(m_Parent is null)) position = m_Parent.InverseTransformPoint(position);
            var p = Quaternion.Inverse(m_LocalRotation) * (position - m_LocalPosition);
            return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
        }

        static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; !(t is null); t = t.m_Parent)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == null) parent = null;
            if (ReferenceEquals(parent, m_Parent) || (!(parent is null) && parent.IsChildOf(this))) return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            if (!(m_Parent is null)) m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (!(parent is null)) parent.m_Children.Add(this);
            if (worldPositionStays)
            {
                this.position = worldPosition;
                this.rotation = worldRotation;
                var ps = parent is null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
            }
            m_GameObject.RefreshActive();
        }

        /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            var t = this;
            int start = 0;
            while (!(t is null))
            {
                int end = n.IndexOf('/', start);
                if (end < 0) end = n.Length;
                int length = end - start;
                Transform next = null;
                for (int i = 0; i < t.m_Children.Count; i++)
                {
                    var childName = t.m_Children[i].name;
                    if (childName.Length == length && string.CompareOrdinal(childName, 0, n, start, length) == 0) { next = t.m_Children[i]; break; }
                }
                if (end == n.Length) return next;
                t = next;
                start = end + 1;
            }
            return null;
        }
    }
}
