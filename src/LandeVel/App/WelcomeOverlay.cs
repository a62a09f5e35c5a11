/*
 * Shows a welcome card in front of the headset and blocks hub input until the card closes. Begin
 * either destroys the object at once (when skipped or with no hub) or stores the hand input, sets
 * InputBlocked and builds the card. The card becomes live only when _built is set at the end of
 * Build. Each Update the card trails the head pose, hovers the nearest button that either hand's
 * pointer ray hits, presses it on a fresh select, and dismisses on back. Dismiss shrinks the card,
 * then clears InputBlocked, plays the menu entrance and destroys the overlay.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Welcome card rendered in the player's view. The card keeps following a
    /// position in front of the headset until it is dismissed.
    /// </summary>
    public sealed class WelcomeOverlay : MonoBehaviour
    {
        public ShapeForgeHub Hub;

        private HandInputService _input;
        private Transform _panel;
        private WorldButton _enter;
        private WorldButton _music;
        private WorldButton _sfx;
        private Vector3 _baseScale = Vector3.one;
        private bool _built;
        private bool _closing;
        private bool _selectLatch;

        public void Begin(ShapeForgeHub hub, bool skip)
        {
            Hub = hub;
            // With no hub there is no input to read and no block to lift, so the overlay removes
            // itself instead of building.
            if (skip || hub == null)
            {
                Destroy(gameObject);
                return;
            }
            _input = hub.Input;
            // This flag stays set until the completion callback in Dismiss clears it.
            Hub.InputBlocked = true;
            Build();
        }

        private void Build()
        {
            Camera head = _input != null ? _input.HeadCamera : Camera.main;
            if (head != null)
            {
                Vector3 f = head.transform.forward;
                // The card starts 0.56 ahead of the head and 2 cm below it. This is the same
                // target that PlaceInFrontOfPlayer follows, so the first frame needs no catch-up.
                transform.position = head.transform.position + f * 0.56f - head.transform.up * 0.02f;
                transform.rotation = Quaternion.LookRotation(f, Vector3.up);
            }
            else
            {
                // Fixed fallback pose when no camera can be found.
                transform.position = new Vector3(0f, 1.35f, 0.55f);
                transform.rotation = Quaternion.identity;
            }

            _panel = new GameObject("WelcomePanel").transform;
            _panel.SetParent(transform, false);
            _panel.localPosition = Vector3.zero;

            // The back layers are stacked by z, from the shadow at 0.012 through the edge to the
            // face at 0.008. Each layer is smaller than the one at greater z, so the outer layers
            // show as a border.
            Quad("WelcomeShadow", _panel, new Vector3(0f, 0f, 0.012f), new Vector2(0.7f, 0.46f),
                MaterialLibrary.Transparent(new Color(0.01f, 0.02f, 0.035f), 0.92f));
            Quad("WelcomeEdge", _panel, new Vector3(0f, 0f, 0.009f), new Vector2(0.66f, 0.42f),
                MaterialLibrary.Transparent(new Color(0.18f, 0.86f, 1f), 0.42f));
            Quad("WelcomeFace", _panel, new Vector3(0f, 0f, 0.008f), new Vector2(0.64f, 0.4f),
                MaterialLibrary.Transparent(new Color(0.025f, 0.04f, 0.06f), 0.94f));

            WorldLabel.Create("WelcomeTitle", _panel, "SHAPEFORGE", 0.034f,
                new Color(0.78f, 0.97f, 1f), new Vector3(0f, 0.128f, -0.004f), Quaternion.Euler(0f, 180f, 0f));
            WorldLabel.Create("WelcomeTag", _panel, "FIFTY SPATIAL GAMES  /  ONE GESTURE", 0.011f,
                new Color(0.45f, 0.85f, 0.95f), new Vector3(0f, 0.09f, -0.004f), Quaternion.Euler(0f, 180f, 0f));
            Quad("WelcomeRule", _panel, new Vector3(0f, 0.066f, -0.002f), new Vector2(0.44f, 0.0015f),
                MaterialLibrary.Glow(new Color(0.25f, 0.9f, 1f), 1.8f));

            // The colour and family arrays must keep the same order and length, because index i
            // pairs a colour with a family and the loop runs over families.Length.
            Color[] colors = {
                GameCatalog.FamilyColor(GameFamily.SpherePinch), GameCatalog.FamilyColor(GameFamily.SpherePalm),
                GameCatalog.FamilyColor(GameFamily.Spheroid), GameCatalog.FamilyColor(GameFamily.HemispherePinch),
                GameCatalog.FamilyColor(GameFamily.HemisphereHand)
            };
            GameFamily[] families = {
                GameFamily.SpherePinch, GameFamily.SpherePalm, GameFamily.Spheroid,
                GameFamily.HemispherePinch, GameFamily.HemisphereHand
            };
            // Five icons spaced 0.1 apart, from x -0.2 to 0.2, centred on the card.
            for (int i = 0; i < families.Length; i++)
                HologramIcon.Create(_panel, "WelcomeFamily" + i,
                    new Vector3(-0.2f + i * 0.1f, 0.024f, -0.002f), ShapeKindExtensions.FromFamily(families[i]), colors[i], 0.034f);

            WorldLabel.Create("WelcomePrompt", _panel,
                "Pinch a shape in the air, or place a real object on the table.", 0.0095f,
                new Color(0.75f, 0.84f, 0.92f), new Vector3(0f, -0.02f, -0.004f), Quaternion.Euler(0f, 180f, 0f));

            _enter = WorldButton.Create("WelcomeEnter", _panel, "ENTER THE FORGE",
                new Vector3(0f, -0.064f, -0.004f), Quaternion.identity, new Vector2(0.28f, 0.046f),
                new Color32(24, 78, 66, 255), new Color32(104, 255, 198, 255), 0.013f);
            // Clicked is assigned rather than added to, so this is the button's only handler.
            _enter.Clicked = Dismiss;

            // The label shows the director state at build time. A missing director shows OFF.
            _music = WorldButton.Create("WelcomeMusic", _panel,
                MusicDirector.Instance != null && MusicDirector.Instance.Enabled ? "MUSIC  ON" : "MUSIC  OFF",
                new Vector3(-0.115f, -0.124f, -0.004f), Quaternion.identity, new Vector2(0.18f, 0.028f),
                new Color32(34, 44, 60, 255), new Color32(120, 210, 255, 255), 0.008f);
            _music.Clicked = ToggleMusic;

            _sfx = WorldButton.Create("WelcomeSfx", _panel,
                AudioDirector.Instance != null && AudioDirector.Instance.Enabled ? "SOUND  ON" : "SOUND  OFF",
                new Vector3(0.115f, -0.124f, -0.004f), Quaternion.identity, new Vector2(0.18f, 0.028f),
                new Color32(34, 44, 60, 255), new Color32(255, 204, 120, 255), 0.008f);
            _sfx.Clicked = ToggleSfx;

            WorldLabel.Create("WelcomeFooter", _panel,
                "CC0 soundtrack  /  passthrough  /  hand tracking  /  Meta Quest 2 - 3S", 0.0065f,
                new Color(0.5f, 0.62f, 0.72f), new Vector3(0f, -0.17f, -0.004f), Quaternion.Euler(0f, 180f, 0f));

            // The panel scale is captured before shrinking, so every tween scales relative to it.
            _baseScale = _panel.localScale;
            _panel.localScale = _baseScale * 0.82f;
            _built = true;
            // The tween itself runs linear and OutBack is applied inside the callback. The null
            // check covers the panel being destroyed while the tween is still running.
            Tweener.Play(this, 0.55f, t => { if (_panel != null) _panel.localScale = _baseScale * Mathf.Lerp(0.82f, 1f, Ease.Evaluate(EaseType.OutBack, t)); },
                EaseType.Linear, 0.05f);
            AudioDirector.Instance?.Chime();
        }

        private static GameObject Quad(string name, Transform parent, Vector3 localPosition, Vector2 size, Material material)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Quad;
            go.AddComponent<MeshRenderer>().material = material;
            go.transform.localScale = new Vector3(size.x, size.y, 1f);
            return go;
        }

        private void ToggleMusic()
        {
            MusicDirector.Instance?.Toggle();
            // The label is set by reading Enabled back after Toggle, so it shows the resulting
            // state instead of assuming a flip.
            if (_music != null) _music.SetText(MusicDirector.Instance != null && MusicDirector.Instance.Enabled ? "MUSIC  ON" : "MUSIC  OFF");
        }

        private void ToggleSfx()
        {
            AudioDirector.Instance?.Toggle();
            if (_sfx != null) _sfx.SetText(AudioDirector.Instance != null && AudioDirector.Instance.Enabled ? "SOUND  ON" : "SOUND  OFF");
        }

        public void DismissNow() => Dismiss();

        private void Dismiss()
        {
            // _closing makes repeat calls do nothing, for example a button press and back in the
            // same frame, or DismissNow. It also stops Update from following and polling.
            if (_closing) return;
            _closing = true;
            // Cancelling stops the opening pop so it cannot fight the closing shrink.
            Tweener.Cancel(this);
            AudioDirector.Instance?.Success();
            SparkleBurst.Play(transform, transform.position + transform.forward * 0.09f,
                new Color(0.35f, 1f, 0.85f), 18, 0.22f, 0.65f, 0.006f);
            // The card shrinks to 86% over 0.34 s. Input is unblocked and the menu entrance plays
            // only in onComplete, just before destruction, so input stays blocked during the
            // animation.
            Tweener.Play(this, 0.34f, t => { if (_panel != null) _panel.localScale = _baseScale * Mathf.Lerp(1f, 0.86f, Ease.Evaluate(EaseType.InCubic, t)); },
                complete: () =>
                {
                    if (Hub != null)
                    {
                        Hub.InputBlocked = false;
                        if (Hub.Menu != null) Hub.Menu.PlayEntrance();
                    }
                    Destroy(gameObject);
                });
        }

        private void Update()
        {
            if (!_built || _closing) return;
            PlaceInFrontOfPlayer();
            // Consider clears hover on every button first, then only the nearest hit is hovered
            // again.
            WorldButton best = null;
            float bestDistance = float.MaxValue;
            Consider(_enter, ref best, ref bestDistance);
            Consider(_music, ref best, ref bestDistance);
            Consider(_sfx, ref best, ref bestDistance);
            if (best != null) best.SetHover(true);
            // _selectLatch turns a held select into a single press. It is set on press and cleared
            // only on a frame where select is not down or input is missing.
            if (best != null && _input != null && _input.SelectDown && !_selectLatch)
            {
                _selectLatch = true;
                best.Press();
            }
            if (_input == null || !_input.SelectDown) _selectLatch = false;
            // Back dismisses wherever the pointers are. It runs after any press this frame, and
            // the _closing guard keeps the dismissal to one.
            if (_input != null && _input.BackDown) Dismiss();
        }

        private void PlaceInFrontOfPlayer()
        {
            Camera head = _input != null ? _input.HeadCamera : Camera.main;
            if (head == null) return;
            Vector3 target = head.transform.position + head.transform.forward * 0.56f - head.transform.up * 0.02f;
            // 1 - exp(-14·dt) is a frame-rate independent smoothing factor. At 72 fps it closes
            // about 18% of the remaining gap per frame, which is about 63% in 71 ms.
            transform.position = Vector3.Lerp(transform.position, target, 1f - Mathf.Exp(-14f * Time.deltaTime));
            // The card faces along the head's full forward, so it tilts with head pitch.
            Quaternion lookRotation = Quaternion.LookRotation(head.transform.forward, Vector3.up);
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 1f - Mathf.Exp(-14f * Time.deltaTime));
        }

        private void OnDestroy() => Tweener.Cancel(this);

        /// <summary>
        /// Updates the running nearest button with this button if either hand's pointer ray hits it
        /// closer than the current best. A miss leaves best untouched.
        /// </summary>
        private void Consider(WorldButton button, ref WorldButton best, ref float bestDistance)
        {
            if (button == null) return;
            button.SetHover(false);
            bool hit = false;
            float distance = float.MaxValue;
            if (_input != null)
            {
                if (button.Raycast(_input.Left.PointerRay, out float l)) { distance = l; hit = true; }
                // The right hand replaces the left hand's distance only when it is closer.
                if (button.Raycast(_input.Right.PointerRay, out float r) && r < distance) { distance = r; hit = true; }
            }
            // Strict less-than means a tie keeps the button considered earlier, in the order
            // enter, music, sfx.
            if (hit && distance < bestDistance) { bestDistance = distance; best = button; }
        }
    }
}
