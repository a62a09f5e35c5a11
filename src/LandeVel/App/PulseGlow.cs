/*
 * Pulses a renderer's emission on its own material copy: Start clones the material, turns on the
 * emission keyword and applies full strength, Update swings a multiplier between Min and Max with
 * a sine over time, and OnDestroy destroys the copy.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Gentle emission pulse on a per-instance copy of the renderer's material.
    /// </summary>
    public sealed class PulseGlow : MonoBehaviour
    {
        public Color GlowColor = new Color(0.3f, 0.9f, 1f);
        public float Speed = 1.3f;
        public float Min = 0.55f;
        public float Max = 1.7f;
        public float Intensity = 1.9f;
        public float Phase;
        private Material _mat;

        private void Start()
        {
            var r = GetComponent<Renderer>();
            if (r == null) return;
            _mat = new Material(r.sharedMaterial);
            r.material = _mat;

            if (_mat.HasProperty("_EmissionColor")) _mat.EnableKeyword("_EMISSION");
            Apply(1f);
        }

        private void Update()
        {
            // A sine of 1 gives k = Max = 1.7, so emission is GlowColor times 1.9 * 1.7 ≈ 3.23; a
            // sine of -1 gives 0.55, about 1.05.
            float k = Mathf.Lerp(Min, Max, 0.5f + 0.5f * Mathf.Sin((Time.time + Phase) * Speed));
            Apply(k);
        }

        private void Apply(float k)
        {
            if (_mat == null) return;

            Color emission = GlowColor * (Intensity * k);
            if (_mat.HasProperty("_EmissionColor")) _mat.SetColor("_EmissionColor", emission);
            // Only the RGB are replaced; the material's existing alpha is kept.
            if (_mat.HasProperty("_Color")) _mat.color = new Color(GlowColor.r, GlowColor.g, GlowColor.b, _mat.color.a);
        }

        private void OnDestroy()
        {
            if (_mat != null) Destroy(_mat);
        }
    }
}
