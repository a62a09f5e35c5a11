/*
 * Builds a text label in world space, sizes it so its rendered height matches a requested world
 * height, and then lets callers change its text, colour, alpha, extra scale and visibility. Create
 * makes the GameObject under a parent, and Build sets up the TextMesh with the shared font from
 * MaterialLibrary. Fit then measures the mesh bounds to derive a base scale, and
 * SetScaleMultiplier multiplies on top of that base.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// World-space text that always resolves even when the project asset is missing.
    /// Uses the built-in UI font and its material, scaled to a target world height.
    /// </summary>
    public sealed class WorldLabel : MonoBehaviour
    {
        public TextMesh Mesh { get; private set; }
        public MeshRenderer Renderer { get; private set; }
        public float TargetHeight { get; private set; }
        public string Text => Mesh != null ? Mesh.text : string.Empty;

        public static WorldLabel Create(string name, Transform parent, string text, float worldHeight,
            Color color, Vector3 localPosition, Quaternion? localRotation = null)
        {
            var go = new GameObject(name);
            // Passing false keeps the given local values, so localPosition in Build is relative to
            // the parent.
            go.transform.SetParent(parent, false);
            var wl = go.AddComponent<WorldLabel>();
            wl.Build(text, worldHeight, color, localPosition, localRotation ?? Quaternion.identity);
            return wl;
        }

        private void Build(string text, float worldHeight, Color color, Vector3 localPosition, Quaternion localRotation)
        {
            Mesh = gameObject.AddComponent<TextMesh>();
            // Adding a TextMesh also adds the MeshRenderer it requires, so this lookup finds that
            // renderer.
            Renderer = gameObject.GetComponent<MeshRenderer>();
            var font = MaterialLibrary.UiFont;
            if (font != null)
            {
                Mesh.font = font;
                // Using the font's own material keeps the glyph texture matched to the font.
                Renderer.sharedMaterial = font.material;
            }
            Mesh.text = text;
            Mesh.anchor = TextAnchor.MiddleCenter;
            Mesh.alignment = TextAlignment.Center;
            Mesh.fontSize = 64;
            Mesh.characterSize = 0.1f;
            Mesh.color = color;
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            // The floor stops a zero or negative height from producing a zero scale.
            TargetHeight = Mathf.Max(0.004f, worldHeight);
            Fit();
        }
        private Vector3 _baseScale = Vector3.one;
        private float _scaleMultiplier = 1f;

        /// <summary>
        /// For example, a local bounds height of 0.5 and a target of 0.05 give a factor of 0.1;
        /// with a multiplier of 2 the final scale is 0.2.
        /// </summary>
        private void Fit()
        {
            if (Renderer == null || Mesh == null) return;
            var localHeight = Renderer.localBounds.size.y;
            if (localHeight < 0.00001f)
            {
                // If the local bounds are empty, the world bounds height is divided by the
                // absolute lossy y scale instead.
                var lossyY = Mathf.Abs(transform.lossyScale.y);
                localHeight = Renderer.bounds.size.y / Mathf.Max(0.00001f, lossyY);
            }
            // If the height is still about zero, as with empty text, the factor becomes 1.
            if (localHeight < 0.00001f) localHeight = TargetHeight;
            var factor = TargetHeight / localHeight;
            _baseScale = Vector3.one * factor;
            transform.localScale = _baseScale * _scaleMultiplier;
        }

        public void SetText(string text)
        {
            if (Mesh == null) return;
            Mesh.text = text;
            // New text changes the bounds, so the base scale is refit while the multiplier is
            // kept.
            Fit();
        }

        public void SetColor(Color color)
        {
            if (Mesh != null) Mesh.color = color;
        }

        public void SetAlpha(float alpha)
        {
            if (Mesh == null) return;
            var c = Mesh.color; c.a = Mathf.Clamp01(alpha); Mesh.color = c;
        }

        public void SetScaleMultiplier(float multiplier)
        {
            // The floor keeps a zero or negative multiplier from collapsing the label.
            _scaleMultiplier = Mathf.Max(0.001f, multiplier);
            transform.localScale = _baseScale * _scaleMultiplier;
        }

        public void SetVisible(bool visible)
        {
            // SetActive is only called when the state actually changes.
            if (gameObject.activeSelf != visible) gameObject.SetActive(visible);
        }
    }
}
