// Stand-in for the Unity engine, not the real thing: Component, Behaviour and MonoBehaviour with
// Unity's messages (found by reflection once per type), the Start/Update/LateUpdate order and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            m_GameObject.CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        /// <summary>Called by AddComponent once gameObject is set, before Awake.</summary>
        internal virtual void OnAddedInternal() { }

        /// <summary>Adds the assets this component references (Resources.UnloadUnusedAssets keeps them).</summary>
        internal virtual void CollectAssetsInternal(List<Object> into) { }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChangedInternal();
            }
        }

        internal virtual void OnEnabledChangedInternal() { }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>The Unity messages a MonoBehaviour type implements, looked up once per type.</summary>
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, OnDestroy;
            public int Order;
            public readonly Dictionary<string, MethodInfo> Sent = new Dictionary<string, MethodInfo>();
        }

        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        /// <summary>Behaviours with Start, Update or LateUpdate, sorted by execution order then creation.</summary>
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        /// <summary>Added since the last Start phase; merged then, so the sorted list never changes mid-loop.</summary>
        static readonly List<MonoBehaviour> s_Pending = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static bool s_CoroutinesFinished;
        static long s_Seq;

        Messages m_Msgs;
        long m_Seq;
        Action m_Update, m_LateUpdate;
        internal bool m_Awoken, m_EnableCalled, m_Started, m_DestroyCalled;
        internal int m_CoroutineCount;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!m_Alive || !m_GameObject.m_ActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = this };
            c.m_Stack.Add(routine);
            m_CoroutineCount++;
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Finish();
        }

        /// <summary>Calls method(arg) (or method()) on each enabled MonoBehaviour of go that has it.</summary>
        internal static void SendMessageInternal(GameObject go, string method, object arg)
        {
            for (int i = 0; i < go.m_Components.Count; i++)
            {
                // Unlike Unity's SendMessage, disabled behaviours are skipped here, and nothing is
                // logged when no component of the object has the method, where Unity by default
                // requires a receiver and logs an error.
                if (!(go.m_Components[i] is MonoBehaviour mb) || !mb.m_Enabled || !mb.m_Alive) continue;
                var msgs = mb.m_Msgs;
                if (!msgs.Sent.TryGetValue(method, out var m))
                {
                    m = FindMethod(mb.GetType(), method, arg?.GetType()) ?? FindMethod(mb.GetType(), method, null);
                    msgs.Sent[method] = m;
                }
                if (m == null) continue;
                try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null); }
                catch (Exception e) { Debug.LogExceptionInternal(e); }
            }
        }

        static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            var args = argType == null ? Type.EmptyTypes : new[] { argType };
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, Declared, null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        static Messages GetMessages(Type type)
        {
            if (s_Messages.TryGetValue(type, out var msgs)) return msgs;
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            msgs = new Messages
            {
                Awake = FindMethod(type, "Awake", null),
                OnEnable = FindMethod(type, "OnEnable", null),
                OnDisable = FindMethod(type, "OnDisable", null),
                Start = FindMethod(type, "Start", null),
                Update = FindMethod(type, "Update", null),
                LateUpdate = FindMethod(type, "LateUpdate", null),
                OnDestroy = FindMethod(type, "OnDestroy", null),
                Order = order != null ? order.order : 0,
            };
            s_Messages[type] = msgs;
            return msgs;
        }

        /// <summary>Called by AddComponent: caches the messages and queues the behaviour for the frame loop.</summary>
        internal void Register()
        {
            m_Msgs = GetMessages(GetType());
            m_Seq = ++s_Seq;
            // An Update or LateUpdate that returns anything but void is silently never called
            // here, while Unity logs an error that Update cannot be a coroutine.
            if (m_Msgs.Update != null && m_Msgs.Update.ReturnType == typeof(void))
                m_Update = (Action)Delegate.CreateDelegate(typeof(Action), this, m_Msgs.Update);
            if (m_Msgs.LateUpdate != null && m_Msgs.LateUpdate.ReturnType == typeof(void))
                m_LateUpdate = (Action)Delegate.CreateDelegate(typeof(Action), this, m_Msgs.LateUpdate);
            if (m_Msgs.Start != null || m_Update != null || m_LateUpdate != null) s_Pending.Add(this);
        }

        /// <summary>Runs a one-off message; an IEnumerator result runs as a coroutine, as Unity does for Start.</summary>
        void Call(MethodInfo m)
        {
            if (m == null) return;
            try
            {
                if (m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine) StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogExceptionInternal(e); }
        }

        bool IsRunnable => m_Alive && m_Enabled && m_GameObject.m_ActiveInHierarchy;

        /// <summary>The object became active (or the behaviour was added to an active one): Awake once, then OnEnable.</summary>
        internal void Activate()
        {
            if (!m_Alive || !m_GameObject.m_ActiveInHierarchy) return;
            if (!m_Awoken)
            {
                m_Awoken = true;
                Call(m_Msgs.Awake);
                if (!m_Alive || !m_GameObject.m_ActiveInHierarchy) return;
            }
            if (m_Enabled && !m_EnableCalled)
            {
                m_EnableCalled = true;
                Call(m_Msgs.OnEnable);
            }
        }

        /// <summary>The object became inactive or is being destroyed: OnDisable, and its coroutines stop.</summary>
        internal void Deactivate()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Call(m_Msgs.OnDisable);
            }
            if (m_CoroutineCount == 0) return;
            for (int i = 0; i < s_Coroutines.Count; i++)
                if (s_Coroutines[i].m_Owner == (object)this) s_Coroutines[i].Finish();
        }

        internal void CallOnDestroy()
        {
            if (!m_Awoken || m_DestroyCalled) return;
            m_DestroyCalled = true;
            Call(m_Msgs.OnDestroy);
        }

        internal override void OnEnabledChangedInternal()
        {
            if (m_Enabled) Activate();
            else if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Call(m_Msgs.OnDisable);
            }
        }

        static int CompareOrder(MonoBehaviour a, MonoBehaviour b)
            => a.m_Msgs.Order != b.m_Msgs.Order ? a.m_Msgs.Order.CompareTo(b.m_Msgs.Order) : a.m_Seq.CompareTo(b.m_Seq);

        static void MergePending()
        {
            for (int i = 0; i < s_Pending.Count; i++)
            {
                var b = s_Pending[i];
                if (!b.m_Alive) continue;
                int lo = 0, hi = s_Behaviours.Count;
                while (lo < hi)
                {
                    int mid = (lo + hi) >> 1;
                    if (CompareOrder(s_Behaviours[mid], b) < 0) lo = mid + 1; else hi = mid;
                }
                s_Behaviours.Insert(lo, b);
            }
            s_Pending.Clear();
        }

        /// <summary>Start for every runnable behaviour not started yet (including those their Starts add).</summary>
        internal static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                MergePending();
                for (int i = 0; i < s_Behaviours.Count; i++)
                {
                    var b = s_Behaviours[i];
                    if (b.m_Started || !b.IsRunnable) continue;
                    b.m_Started = true;
                    b.Call(b.m_Msgs.Start);
                }
                if (s_Pending.Count == 0) break;
            }
        }

        internal static void RunUpdates()
        {
            for (int i = 0; i < s_Behaviours.Count; i++)
            {
                var b = s_Behaviours[i];
                if (b.m_Update == null || !b.m_Started || !b.IsRunnable) continue;
                try { b.m_Update(); }
                catch (Exception e) { Debug.LogExceptionInternal(e); }
            }
        }

        internal static void RunLateUpdates()
        {
            for (int i = 0; i < s_Behaviours.Count; i++)
            {
                var b = s_Behaviours[i];
                if (b.m_LateUpdate == null || !b.m_Started || !b.IsRunnable) continue;
                try { b.m_LateUpdate(); }
                catch (Exception e) { Debug.LogExceptionInternal(e); }
            }
        }

        /// <summary>Resumes every coroutine whose wait is over; those started this frame wait for the next.</summary>
        internal static void RunCoroutines()
        {
            int count = s_Coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                var c = s_Coroutines[i];
                if (c.m_Done || Time.s_FrameIndex < c.m_ResumeFrame) continue;
                if (c.m_WaitFor != null && !c.m_WaitFor.m_Done) continue;
                if (c.m_ResumeTime >= 0 && (c.m_Realtime ? Time.s_UnscaledTime : Time.s_Time) < c.m_ResumeTime) continue;
                Advance(c);
            }
            if (s_CoroutinesFinished)
            {
                s_CoroutinesFinished = false;
                s_Coroutines.RemoveAll(static c => c.m_Done);
            }
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                var e = c.m_Stack[c.m_Stack.Count - 1];
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex)
                {
                    c.Finish();
                    Debug.LogExceptionInternal(ex);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
                    if (c.m_Stack.Count == 0) { c.Finish(); return; }
                    continue;
                }
                object current = e.Current;
                c.m_ResumeFrame = Time.s_FrameIndex + 1;
                c.m_ResumeTime = -1;
                c.m_WaitFor = null;
                if (current is IEnumerator nested) { c.m_Stack.Add(nested); continue; }
                if (current is WaitForSeconds wait) { c.m_ResumeTime = Time.s_Time + wait.m_Seconds; c.m_Realtime = false; }
                else if (current is WaitForSecondsRealtime real) { c.m_ResumeTime = Time.s_UnscaledTime + real.m_Seconds; c.m_Realtime = true; }
                else if (current is Coroutine other && !other.m_Done) c.m_WaitFor = other;
                return;
            }
        }

        /// <summary>After objects were really destroyed: drops them from the frame loop (no allocation).</summary>
        internal static void CompactInternal() => s_Behaviours.RemoveAll(static b => !b.m_Alive);

        internal static void ResetInternal()
        {
            s_Behaviours.Clear();
            s_Pending.Clear();
            s_Coroutines.Clear();
            s_CoroutinesFinished = false;
        }

        internal static void CoroutineFinished() => s_CoroutinesFinished = true;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_Owner;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>(2);
        internal bool m_Done;
        internal int m_ResumeFrame;
        internal double m_ResumeTime = -1;
        internal bool m_Realtime;
        internal Coroutine m_WaitFor;

        internal Coroutine() { }

        internal void Finish()
        {
            if (m_Done) return;
            m_Done = true;
            m_Stack.Clear();
            m_Owner.m_CoroutineCount--;
            MonoBehaviour.CoroutineFinished();
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
    }
}
