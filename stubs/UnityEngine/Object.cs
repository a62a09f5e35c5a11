// Stand-in for the Unity engine, not the real thing: UnityEngine.Object with Unity's "fake null"
// (a destroyed Object compares equal to null), deferred Destroy and the searches over live objects.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Every Object not yet destroyed: scene objects and assets alike.</summary>
        internal static readonly HashSet<Object> Live = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly List<Object> PendingDestroy = new List<Object>();
        static int s_NextId;

        readonly int m_InstanceID;
        internal string m_Name = "";
        internal bool m_Alive;
        bool m_PendingDestroy;

        public Object()
        {
            m_InstanceID = ++s_NextId;
            m_Alive = true;
            Live.Add(this);
        }

        /// <summary>A Component's name is its GameObject's, as in Unity.</summary>
        public string name
        {
            get => this is Component c && c.m_GameObject is GameObject go ? go.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject is GameObject go) go.m_Name = value ?? ""; else m_Name = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : false;

        public override int GetHashCode() => m_InstanceID;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null), yNull = ReferenceEquals(y, null);
            if (xNull && yNull) return true;
            if (xNull) return !y.m_Alive;
            if (yNull) return !x.m_Alive;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        /// <summary>Called when the object is really destroyed (end of frame, UnloadUnusedAssets or Engine.Reset).</summary>
        internal virtual void OnDestroyedInternal() { }

        /// <summary>Deferred to the end of the frame, like Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.m_PendingDestroy) return;
            obj.m_PendingDestroy = true;
            PendingDestroy.Add(obj);
        }

        /// <summary>No scenes are loaded or unloaded in the stand-in, so nothing else is needed.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var o in Live)
                if (o is T t && IsFindable(o, false)) return t;
            return null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (var o in Live)
                if (o is T t && IsFindable(o, findObjectsInactive == FindObjectsInactive.Include)) found.Add(t);
            return found.ToArray();
        }

        /// <summary>Scene objects only (no assets), not flagged DontSave, on active objects unless inactive ones are asked for.</summary>
        static bool IsFindable(Object o, bool includeInactive)
        {
            var go = o as GameObject ?? (o as Component)?.m_GameObject;
            if (go is null) return false;
            const int dontSave = 52; // HideFlags.DontSave
            if (((int)o.hideFlags & dontSave) != 0 || ((int)go.hideFlags & dontSave) != 0) return false;
            return includeInactive || go.m_ActiveInHierarchy;
        }

        /// <summary>Runs the destroys requested this frame (and those their OnDestroy requests).</summary>
        internal static bool ProcessPendingDestroys()
        {
            if (PendingDestroy.Count == 0) return false;
            for (int i = 0; i < PendingDestroy.Count; i++) DestroyNow(PendingDestroy[i]);
            PendingDestroy.Clear();
            return true;
        }

        internal static void DestroyNow(Object o)
        {
            if (!o.m_Alive) return;
            if (o is GameObject go) GameObject.DestroyHierarchy(go);
            else if (o is Transform) { }
            else if (o is Component c) c.m_GameObject.DestroyComponent(c);
            else o.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            if (!m_Alive) return;
            m_Alive = false;
            Live.Remove(this);
            OnDestroyedInternal();
        }

        /// <summary>Engine.Reset: destroys everything at once, with the OnDisable/OnDestroy a scene unload would send.</summary>
        internal static void DestroyAll()
        {
            PendingDestroy.Clear();
            for (int pass = 0; pass < 3 && Live.Count > 0; pass++)
            {
                var all = new Object[Live.Count];
                Live.CopyTo(all);
                foreach (var o in all)
                    if (o is GameObject go && go.m_Alive && go.transform.parent == null) DestroyNow(go);
                foreach (var o in all) if (o.m_Alive && !(o is Component)) DestroyNow(o);
                ProcessPendingDestroys();
            }
            if (Live.Count > 0)
            {
                var rest = new Object[Live.Count];
                Live.CopyTo(rest);
                foreach (var o in rest) o.MarkDestroyed();
            }
            PendingDestroy.Clear();
        }
    }
}
