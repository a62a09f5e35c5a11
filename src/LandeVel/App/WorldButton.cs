/*
 * Builds a pointable 3D button from two cube primitives and a label, and animates its hover state.
 * Callers test it with Raycast, set hover every frame with SetHover, and call Press on select.
 * Press plays click feedback and invokes Clicked. Update eases a hover value that scales the
 * button by up to 2.2% and swaps the edge material at the halfway point. It then clears
 * IsSelected, so that flag holds only from a Press until this button's next Update. The scale is
 * always base scale × hover factor × caller multiplier.
 */
using System;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// A world-space button: a slab with an accent edge, a trigger face collider
    /// used for raycasts and a text label on its front.
    /// </summary>
    public sealed class WorldButton : MonoBehaviour
    {
        /// <summary>
        /// Index of Unity's built-in UI layer, applied to the root and both cubes.
        /// </summary>
        public const int UiLayer = 5;

        public Action Clicked;
        public string Id;
        /// <summary>
        /// A button that is not interactable cannot be hit by Raycast or pressed, and does not grow
        /// on hover.
        /// </summary>
        public bool Interactable = true;
        public bool IsHovered { get; private set; }
        public bool IsSelected { get; private set; }
        public Vector3 Size { get; private set; }

        private Renderer _face;
        private Renderer _edge;
        private WorldLabel _label;
        private Color _baseColor;
        private Color _accent;
        private Collider _collider;
        private float _hoverLerp;
        private Vector3 _baseScale;
        private Material _edgeNormalMat;
        private Material _edgeHoverMat;
        private bool _edgeHoverState;
        private float _lastHoverSound;
        private float _userScale = 1f;

        public static WorldButton Create(string id, Transform parent, string text, Vector3 localPosition,
            Quaternion localRotation, Vector2 size, Color baseColor, Color accent, float labelHeight = 0.02f)
        {
            var go = new GameObject("Button_" + id) { layer = UiLayer };
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localRotation = localRotation;
            var button = go.AddComponent<WorldButton>();
            button.Build(id, text, size, baseColor, accent, labelHeight);
            return button;
        }

        private void Build(string id, string text, Vector2 size, Color baseColor, Color accent, float labelHeight)
        {
            Id = id;
            Size = new Vector3(size.x, size.y, 0.008f);
            _baseColor = baseColor;
            _accent = accent;
            // The local scale at build time becomes the base. Update overwrites any later outside
            // change to localScale.
            _baseScale = transform.localScale;

            var face = GameObject.CreatePrimitive(PrimitiveType.Cube);
            face.name = "Face";
            face.layer = UiLayer;
            face.transform.SetParent(transform, false);
            face.transform.localScale = Size;
            _face = face.GetComponent<Renderer>();
            _face.material = MaterialLibrary.Get(baseColor, 0.15f, 0.55f, baseColor * 0.15f);
            _collider = face.GetComponent<Collider>();
            // The face keeps its box collider as a trigger, and Raycast uses only that collider.
            if (_collider != null) _collider.isTrigger = true;

            var edge = GameObject.CreatePrimitive(PrimitiveType.Cube);
            edge.name = "Edge";
            edge.layer = UiLayer;
            edge.transform.SetParent(transform, false);
            edge.transform.localPosition = new Vector3(0f, 0f, 0.006f);
            edge.transform.localScale = new Vector3(Size.x * 1.035f, Size.y * 1.09f, 0.003f);
            _edge = edge.GetComponent<Renderer>();
            // Both edge materials are made up front: 55% of accent for normal and 150% with
            // stronger emission for hover. Update swaps between them.
            _edgeNormalMat = MaterialLibrary.Get(accent * 0.55f, 0.05f, 0.7f, accent * 0.2f);
            _edgeHoverMat = MaterialLibrary.Get(accent * 1.5f, 0.05f, 0.7f, accent * 0.85f);
            _edge.material = _edgeNormalMat;
            var edgeCol = edge.GetComponent<Collider>();
            // Removing the edge collider leaves the face as the button's only collider.
            if (edgeCol != null) Destroy(edgeCol);

            _label = WorldLabel.Create("Label", transform, text, labelHeight, Color.white,
                new Vector3(0f, 0f, -0.006f), Quaternion.Euler(0f, 180f, 0f));
        }

        public void SetText(string text)
        {
            if (_label != null) _label.SetText(text);
        }

        public void SetColors(Color baseColor, Color accent)
        {
            _baseColor = baseColor;
            _accent = accent;
            // The face is rebuilt through SetInteractable, so a disabled button stays dimmed.
            SetInteractable(Interactable);
            if (_edge != null)
            {
                _edgeNormalMat = MaterialLibrary.Get(accent * 0.55f, 0.05f, 0.7f, accent * 0.2f);
                _edgeHoverMat = MaterialLibrary.Get(accent * 1.5f, 0.05f, 0.7f, accent * 0.85f);
                // Choosing the material by the current hover value keeps a mid-hover recolour from
                // flashing the normal edge. It uses the same 0.5 threshold as Update, so
                // _edgeHoverState stays in step.
                _edge.material = _hoverLerp > 0.5f ? _edgeHoverMat : _edgeNormalMat;
            }
        }

        public void SetInteractable(bool value)
        {
            Interactable = value;
            if (_face != null)
            {
                Color c = _baseColor;
                // A disabled face is dimmed to 55%. Re-enabling rebuilds the material from
                // _baseColor.
                if (!value) c *= 0.55f;
                _face.material = MaterialLibrary.Get(c, 0.15f, 0.55f, c * 0.15f);
            }
        }

        public void SetLocalPosition(Vector3 p) => transform.localPosition = p;
        public void SetLocalRotation(Quaternion r) => transform.localRotation = r;

        public void SetVisible(bool visible)
        {
            if (gameObject.activeSelf != visible) gameObject.SetActive(visible);
        }

        public void SetScaleMultiplier(float multiplier)
        {
            // The floor keeps the button from collapsing to zero scale.
            _userScale = Mathf.Max(0.001f, multiplier);
            transform.localScale = _baseScale * _userScale;
        }

        /// <summary>Raycast against the face collider, up to 6 units.</summary>
        public bool Raycast(Ray ray, out float distance)
        {
            distance = float.MaxValue;
            if (!Interactable || _collider == null) return false;
            // Collider.Raycast tests only this collider, so other objects along the ray do not
            // block it. Hits beyond 6 units are ignored.
            if (_collider.Raycast(ray, out RaycastHit hit, 6f))
            {
                distance = hit.distance;
                return true;
            }
            return false;
        }

        public void SetHover(bool hovered)
        {
            // The hover sound plays on a call that changes hover from false to true, at most once
            // every 0.12 s.
            if (hovered && !IsHovered && Time.time - _lastHoverSound > 0.12f)
            {
                _lastHoverSound = Time.time;
                AudioDirector.Instance?.Hover();
            }
            IsHovered = hovered;
        }

        public void Press()
        {
            if (!Interactable) return;
            IsSelected = true;
            AudioDirector.Instance?.Click();
            // The sparkle is spawned under the parent, 1.2 cm above the button centre along world
            // up, in the accent colour.
            SparkleBurst.Play(transform.parent, transform.position + Vector3.up * 0.012f, _accent, 7, 0.055f, 0.38f, 0.0035f);
            Clicked?.Invoke();
        }

        private void Update()
        {
            float target = IsHovered && Interactable ? 1f : 0f;
            // Hover eases at 8 per second, reaching full in 0.125 s.
            _hoverLerp = Mathf.MoveTowards(_hoverLerp, target, Time.deltaTime * 8f);
            float s = 1f + 0.022f * _hoverLerp;
            transform.localScale = _baseScale * s * _userScale;
            if (_edge != null)
            {
                bool hover = _hoverLerp > 0.5f;
                if (hover != _edgeHoverState)
                {
                    _edgeHoverState = hover;
                    _edge.material = hover ? _edgeHoverMat : _edgeNormalMat;
                }
            }
            // Cleared every frame, so a press shows as selected until this button's next Update.
            IsSelected = false;
        }
    }
}
