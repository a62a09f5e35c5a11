/*
 * Runs time-based animations for the whole app: Play queues an item on a lazily created hidden
 * host object, and that host's Update advances every item each frame, feeds the eased progress to
 * its callback, and removes items once finished. Items carry an owner so Cancel can remove every
 * animation tied to one object, and CancelAll clears the list. Ease maps 0 to 1 progress through
 * the chosen curve and is also called directly by the burst and popup effects. Callback exceptions
 * are logged, not rethrown, and end only the item that threw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    public enum EaseType
    {
        Linear,
        InQuad, OutQuad,
        InCubic, OutCubic, InOutCubic,
        OutBack,
        OutElastic,
        InOutSine,
        OutBounce
    }

    public static class Ease
    {
        /// <summary>
        /// Input is clamped to 0 to 1, but OutBack and OutElastic can still return values above 1
        /// between the ends.
        /// </summary>
        public static float Evaluate(EaseType type, float t)
        {
            t = Mathf.Clamp01(t);
            switch (type)
            {
                case EaseType.Linear: return t;
                case EaseType.InQuad: return t * t;
                case EaseType.OutQuad: return 1f - (1f - t) * (1f - t);
                case EaseType.InCubic: return t * t * t;
                case EaseType.OutCubic: return 1f - Mathf.Pow(1f - t, 3f);
                // The two halves meet at t = 0.5: 4 * 0.125 = 0.5 and 1 - 1 * 0.5 = 0.5.
                case EaseType.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) * 0.5f;
                case EaseType.OutBack:
                    {
                        const float c1 = 1.70158f, c3 = c1 + 1f;
                        // At t = 0.5 this gives 1 - 2.70158 * 0.125 + 1.70158 * 0.25 ≈ 1.088,
                        // already past the target before returning to 1.
                        return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
                    }
                case EaseType.OutElastic:
                    {
                        if (t <= 0f) return 0f;
                        if (t >= 1f) return 1f;
                        // The ends are returned exactly because the formula only approaches 0 and
                        // 1.
                        return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI) / 3f) + 1f;
                    }
                case EaseType.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
                case EaseType.OutBounce: return OutBounce(t);
                default: return t;
            }
        }

        /// <summary>
        /// The input is split into four falling spans; t = 0.5 lands in the second, giving 7.5625 *
        /// (0.5 - 0.5455)² + 0.75 ≈ 0.766.
        /// </summary>
        private static float OutBounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;
            if (t < 1f / d1) return n1 * t * t;
            if (t < 2f / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
            if (t < 2.5f / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
            t -= 2.625f / d1;
            return n1 * t * t + 0.984375f;
        }
    }

    /// <summary>
    /// Lightweight, dependency-free tween runner. Drives delegate updates on a
    /// single host MonoBehaviour. Tweens are owned by an arbitrary object so they
    /// can be cancelled when that object is destroyed or when a transform should
    /// stop animating.
    /// </summary>
    public sealed class Tweener : MonoBehaviour
    {
        private static Tweener _instance;

        /// <summary>
        /// The host is created on first use, survives scene loads and is hidden from the hierarchy;
        /// Cancel and CancelAll do nothing before it exists.
        /// </summary>
        public static Tweener Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("~Tweener");
                    DontDestroyOnLoad(go);
                    go.hideFlags = HideFlags.HideAndDontSave;
                    _instance = go.AddComponent<Tweener>();
                }

                return _instance;
            }
        }

        private readonly List<Item> _items = new List<Item>(32);

        /// <summary>
        /// A null callback is ignored, duration is floored at 0.0001 s to avoid division by zero,
        /// and negative delays count as zero.
        /// </summary>
        public static void Play(
            object owner,
            float duration,
            Action<float> update,
            EaseType ease = EaseType.OutCubic,
            float delay = 0f,
            bool loop = false,
            Action complete = null,
            bool pingPong = false,
            bool unscaled = false)
        {
            if (update == null) return;
            var item = new Item
            {
                Owner = owner,
                Delay = Mathf.Max(0f, delay),
                Duration = Mathf.Max(0.0001f, duration),
                EaseType = ease,
                Update = update,
                Complete = complete,
                Loop = loop,
                PingPong = pingPong,
                Unscaled = unscaled,
            };
            Instance.AddInternal(item);
        }

        /// <summary>
        /// Owners are compared by reference; a null owner cancels nothing.
        /// </summary>
        public static void Cancel(object owner)
        {
            if (_instance == null || owner == null) return;
            var items = _instance._items;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i].Owner == owner)
                {
                    items.RemoveAt(i);
                }
            }
        }

        public static void CancelAll()
        {
            if (_instance != null)
            {
                _instance._items.Clear();
            }
        }

        private void AddInternal(Item item)
        {
            _items.Add(item);
            // The host is re-enabled so new tweens run even if it was disabled.
            if (!enabled) enabled = true;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            float udt = Time.unscaledDeltaTime;

            // Walking backwards lets items be removed in place; tweens added by callbacks go to
            // the end and first run next frame.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                var item = _items[i];
                // Finished items are only removed on the following Update.
                if (item.Done)
                {
                    _items.RemoveAt(i);
                    continue;
                }

                float frameDt = item.Unscaled ? udt : dt;

                if (item.Delay > 0f)
                {
                    item.Delay -= frameDt;
                    if (item.Delay > 0f) continue;
                    // Carry overshoot into elapsed for immediate start and avoid
                    // visibly skipping frames at the beginning of animations.
                    frameDt = -item.Delay;
                    item.Delay = 0f;
                }

                item.Elapsed += frameDt;
                float t = Mathf.Clamp01(item.Elapsed / item.Duration);
                // Ping-pong is applied only to non-looping tweens, and the curve is then applied
                // to the 0→1→0 value.
                float eased = Ease.Evaluate(item.EaseType, item.PingPong && !item.Loop ? PingPong(t) : t);

                try
                {
                    item.Update(eased);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[Tweener] {ex.Message}");
                    // The failed item is removed on the next Update; if this was its last frame,
                    // Complete still runs.
                    item.Done = true;
                }

                if (t >= 1f)
                {
                    if (item.Loop)
                    {
                        // Looping resets to zero, dropping any time that ran past the duration.
                        item.Elapsed = 0f;
                    }
                    else
                    {
                        if (!item.CompleteInvoked)
                        {
                            item.CompleteInvoked = true;
                            try { item.Complete?.Invoke(); }
                            catch (Exception ex) { Debug.LogWarning($"[Tweener] complete: {ex.Message}"); }
                        }

                        item.Done = true;
                    }
                }
            }
        }

        private static float PingPong(float t)
        {
            // 0 → 1 → 0 over the tween.
            return 1f - Mathf.Abs(2f * t - 1f);
        }

        /// <summary>
        /// Mutable per-tween state; Done and CompleteInvoked ensure Complete runs at most once.
        /// </summary>
        private sealed class Item
        {
            public object Owner;
            public float Delay;
            public float Duration;
            public float Elapsed;
            public EaseType EaseType;
            public Action<float> Update;
            public Action Complete;
            public bool Loop;
            public bool PingPong;
            public bool Unscaled;
            public bool Done;
            public bool CompleteInvoked;
        }
    }
}
