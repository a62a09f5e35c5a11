/*
 * Shows a text label that rises and fades: Show creates the host and a WorldLabel child, then
 * Update raises it, fades its alpha and grows its scale over the duration before destroying it.
 * Position is set in world space from the start point, so parent motion does not carry it.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>A floating +points label that rises and fades out in place.</summary>
    public sealed class ScorePopup : MonoBehaviour
    {
        private WorldLabel _label;
        private Vector3 _start;
        private float _age;
        private float _duration;
        private float _height;

        public static void Show(Transform parent, Vector3 worldPosition, string text, Color color,
            float height = 0.12f, float duration = 0.9f, float textSize = 0.020f)
        {
            var go = new GameObject("ScorePopup");
            go.transform.SetParent(parent != null ? parent : null, false);
            go.transform.position = worldPosition;
            var popup = go.AddComponent<ScorePopup>();
            popup._start = worldPosition;
            // Durations under 0.3 s are raised to 0.3 s.
            popup._duration = Mathf.Max(0.3f, duration);
            popup._height = height;
            popup._label = WorldLabel.Create("PopupText", go.transform, text, textSize, color, Vector3.zero, null);
            popup._label.SetScaleMultiplier(0.65f);
        }

        private void Update()
        {
            _age += Time.deltaTime;
            float t = Mathf.Clamp01(_age / _duration);
            // At t = 0.5 the OutCubic ease is 0.875, so with the default 0.12 m height the popup
            // is 0.105 m up.
            transform.position = _start + Vector3.up * (_height * Ease.Evaluate(EaseType.OutCubic, t));
            _label.SetAlpha(1f - Ease.Evaluate(EaseType.InQuad, t));
            // The doubled rate finishes the scale-up by t ≈ 0.42, overshooting slightly above 1
            // before settling at full size.
            _label.SetScaleMultiplier(0.65f + 0.35f * Ease.Evaluate(EaseType.OutBack, Mathf.Clamp01(t * 2.4f)));
            if (t >= 1f) Destroy(gameObject);
        }
    }
}
