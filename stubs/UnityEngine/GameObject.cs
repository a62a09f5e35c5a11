// Stand-in for the Unity engine, not the real thing: GameObject with its components, active state
// (Awake/OnEnable/OnDisable as the hierarchy's activity changes), tag, layer and primitives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly Stack<List<GameObject>> s_ListPool = new Stack<List<GameObject>>();

        internal readonly List<Component> m_Components = new List<Component>(4);
        readonly Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_ActiveInHierarchy = true;

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveInHierarchy;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshActive();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unlike Unity, this adds nothing that a [RequireComponent] attribute asks for, makes no
        /// [DisallowMultipleComponent] check and lets a second Transform be added.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            c.OnAddedInternal();
            if (c is MonoBehaviour mb)
            {
                mb.Register();
                if (m_ActiveInHierarchy) mb.Activate();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_Components.Count; i++)
                if (m_Components[i] is T t) return t;
            return default(T);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Every type other than Sphere or Cube is named Cylinder here, while Unity names
            // Capsule, Plane and Quad primitives after their type.
            var go = new GameObject(type == PrimitiveType.Sphere ? "Sphere" : type == PrimitiveType.Cube ? "Cube" : "Cylinder");
            Primitives.Populate(go, type);
            return go;
        }

        internal void CollectInChildren<T>(List<T> into, bool includeInactive)
        {
            if (!includeInactive && !m_ActiveInHierarchy) return;
            for (int i = 0; i < m_Components.Count; i++)
                if (m_Components[i] is T t) into.Add(t);
            var children = m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++) children[i].m_GameObject.CollectInChildren(into, includeInactive);
        }

        /// <summary>
        /// After activeSelf or the parent changed: first every object whose activeInHierarchy flips is
        /// updated, then its MonoBehaviours get Awake/OnEnable or OnDisable.
        /// </summary>
        internal void RefreshActive()
        {
            var changed = RentList();
            CollectActiveChanges(this, changed);
            for (int i = 0; i < changed.Count; i++)
            {
                var go = changed[i];
                for (int j = 0; j < go.m_Components.Count; j++)
                {
                    if (!(go.m_Components[j] is MonoBehaviour mb)) continue;
                    if (go.m_ActiveInHierarchy) mb.Activate();
                    else mb.Deactivate();
                }
            }
            ReturnList(changed);
        }

        static void CollectActiveChanges(GameObject go, List<GameObject> into)
        {
            var parent = go.m_Transform.m_Parent;
            bool now = go.m_Alive && go.m_ActiveSelf && (parent == null || parent.m_GameObject.m_ActiveInHierarchy);
            if (now == go.m_ActiveInHierarchy) return;
            go.m_ActiveInHierarchy = now;
            into.Add(go);
            var children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++) CollectActiveChanges(children[i].m_GameObject, into);
        }

        static void CollectSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            var children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++) CollectSubtree(children[i].m_GameObject, into);
        }

        /// <summary>Really destroys go and its children: OnDisable, then OnDestroy, then every component and object.</summary>
        internal static void DestroyHierarchy(GameObject go)
        {
            var all = RentList();
            CollectSubtree(go, all);
            for (int i = 0; i < all.Count; i++)
                for (int j = 0; j < all[i].m_Components.Count; j++)
                    if (all[i].m_Components[j] is MonoBehaviour mb) mb.Deactivate();
            for (int i = 0; i < all.Count; i++)
                for (int j = 0; j < all[i].m_Components.Count; j++)
                    if (all[i].m_Components[j] is MonoBehaviour mb) mb.CallOnDestroy();
            for (int i = 0; i < all.Count; i++)
            {
                var g = all[i];
                g.m_ActiveInHierarchy = false;
                for (int j = g.m_Components.Count - 1; j >= 0; j--) g.m_Components[j].MarkDestroyed();
                g.MarkDestroyed();
            }
            var parent = go.m_Transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.m_Transform);
            ReturnList(all);
        }

        internal void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.Deactivate();
                mb.CallOnDestroy();
            }
            m_Components.Remove(c);
            c.MarkDestroyed();
        }

        static List<GameObject> RentList() => s_ListPool.Count > 0 ? s_ListPool.Pop() : new List<GameObject>();

        static void ReturnList(List<GameObject> list)
        {
            list.Clear();
            s_ListPool.Push(list);
        }
    }
}
