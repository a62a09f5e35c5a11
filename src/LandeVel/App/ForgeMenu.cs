/*
 * Builds a floating tabletop menu and runs its hand-ray button picking each frame. Build must run
 * once with the hub: it creates the board, the orb, the family buttons, a button grid for every
 * family, the preset and audio buttons and the labels, then collapses to the family overview.
 * ShowFamily and ToggleFamily switch which family's grid is visible and animate it open, and
 * SetVisible and PlayEntrance replay the staggered entrance tweens. Each Update gathers the
 * pickable buttons, casts both hand pointer rays, highlights the nearest hit and presses it once
 * per select. It then publishes HasHover and ConsumedSelect for the hub to read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>Floating minimalist menu for shape conversion and preset geometry.</summary>
    [DefaultExecutionOrder(-50)]
    public sealed class ForgeMenu : MonoBehaviour
    {
        /// <summary>
        /// Assigned by Build. Update does nothing while this is null, and game and preset clicks
        /// call into it.
        /// </summary>
        public ShapeForgeHub Hub;

        // Family overview — 5 large parent-category buttons
        private readonly List<WorldButton> _familyButtons = new List<WorldButton>();

        // Per-family game lists — shown when a family is selected
        private readonly Dictionary<GameFamily, List<WorldButton>> _gameButtons =
            new Dictionary<GameFamily, List<WorldButton>>();
        /// <summary>
        /// Shown only while a family is open. It returns the menu to the overview.
        /// </summary>
        private WorldButton _backButton;
        /// <summary>
        /// Backdrop quad behind the open family's grid. ShowFamily toggles it and
        /// AnimateFamilyPanel tweens its scale and position.
        /// </summary>
        private Transform _gamePanel;
        private WorldLabel _header;
        private WorldLabel _hint;
        private WorldLabel _shapeStatus;
        private WorldLabel _objectStatus;
        private WorldLabel _candidate;
        private WorldLabel _familyTitle;
        private WorldLabel _presetTitle;
        private WorldLabel _quickStatus;
        /// <summary>
        /// Set when a press fires and cleared only once select is released, so holding select
        /// presses one button only once.
        /// </summary>
        private bool _selectLatch;

        /// <summary>
        /// Transform of the sphere made in BuildBoard. Read-only from outside.
        /// </summary>
        public Transform Orb { get; private set; }
        /// <summary>
        /// True only in the frame in which Update pressed a button. Every other frame resets it to
        /// false.
        /// </summary>
        public bool ConsumedSelect { get; private set; }
        /// <summary>
        /// True when either pointer ray hit a pickable button this frame.
        /// </summary>
        public bool HasHover { get; private set; }

        /// <summary>
        /// Null means the overview. Otherwise it names the family whose game grid is shown and
        /// pickable.
        /// </summary>
        public GameFamily? OpenFamily { get; private set; }

        private readonly List<WorldButton> _presetButtons = new List<WorldButton>();
        private readonly List<WorldButton> _audioButtons = new List<WorldButton>();
        /// <summary>
        /// Scratch list that Update clears and refills every frame, so no new list is made per
        /// frame.
        /// </summary>
        private readonly List<WorldButton> _rayButtons = new List<WorldButton>(24);

        /// <summary>
        /// The order matters: ShowFamily(null) at the end needs the panel, back button and family
        /// title created by BuildGamePanels. Call this before ShowFamily, SetVisible or
        /// PlayEntrance.
        /// </summary>
        public void Build(ShapeForgeHub hub)
        {
            Hub = hub;
            BuildBoard();
            BuildFamilyButtons();
            BuildGamePanels();
            BuildPresetButtons();
            BuildLabels();
            ShowFamily(null);
        }

        /// <summary>
        /// Builds the static decoration. The edge quad is 0.02 wider and taller than the board, so
        /// it shows as a 0.01 rim on each side.
        /// </summary>
        private void BuildBoard()
        {
            var board = GameObject.CreatePrimitive(PrimitiveType.Cube);
            board.name = "InfoBoard"; board.transform.SetParent(transform, false);
            board.transform.localPosition = new Vector3(0, 0.2f, 0.22f);
            board.transform.localScale = new Vector3(0.78f, 0.30f, 0.008f);
            board.GetComponent<Renderer>().material = MaterialLibrary.Get(new Color(0.035f, 0.05f, 0.075f), 0.2f, 0.3f);
            // The board's collider is removed, so it has no physics presence.
            var bc = board.GetComponent<Collider>(); if (bc != null) Object.Destroy(bc);

            var edge = GameObject.CreatePrimitive(PrimitiveType.Cube);
            edge.name = "BoardEdge"; edge.transform.SetParent(transform, false);
            edge.transform.localPosition = new Vector3(0, 0.2f, 0.216f);
            edge.transform.localScale = new Vector3(0.80f, 0.32f, 0.004f);
            edge.GetComponent<Renderer>().material = MaterialLibrary.Transparent(new Color(0.2f, 0.9f, 1f), 0.18f, 0.7f);
            var ec = edge.GetComponent<Collider>(); if (ec != null) Object.Destroy(ec);

            var table = GameObject.CreatePrimitive(PrimitiveType.Cube);
            table.name = "ForgeTable"; table.transform.SetParent(transform, false);
            table.transform.localPosition = new Vector3(0, -0.018f, 0);
            table.transform.localScale = new Vector3(0.90f, 0.035f, 0.55f);
            table.GetComponent<Renderer>().material = MaterialLibrary.Get(new Color(0.055f, 0.065f, 0.085f), 0.35f, 0.55f);
            // The table keeps its collider but only as a trigger, so it reports overlaps without
            // blocking bodies.
            var tc = table.GetComponent<Collider>(); if (tc != null) tc.isTrigger = true;

            var orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            orb.name = "ForgeOrb"; orb.transform.SetParent(transform, false);
            orb.transform.localPosition = new Vector3(0, 0.065f, -0.14f);
            orb.transform.localScale = Vector3.one * 0.095f;
            orb.GetComponent<Renderer>().material = MaterialLibrary.Transparent(new Color(0.25f, 0.8f, 1f), 0.3f, 0.7f);
            var oc = orb.GetComponent<Collider>(); if (oc != null) oc.isTrigger = true;
            // The orb also keeps only a trigger collider.
            Orb = orb.transform;

            var ring = new GameObject("ForgeOrbRing"); ring.transform.SetParent(transform, false);
            ring.transform.localPosition = new Vector3(0, 0.02f, -0.14f);
            ring.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            ring.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(new Color(0.2f, 0.9f, 1f), 1.8f);
            // A ring scale of 0.19 is twice the orb's 0.095, so the ring spans about twice the
            // orb's width at its base.
            ring.transform.localScale = new Vector3(0.19f, 1f, 0.19f);
            orb.AddComponent<ForgeOrbFX>().Build(new Color(0.28f, 0.92f, 1f));
        }

        /// <summary>
        /// One button per family at fixed x slots 0.14 apart. Only the first five enum values get a
        /// button, because the loop also stops at the end of xs. Each label shows that family's
        /// game count from GameCatalog, and a hologram icon sits 0.043 above each button.
        /// </summary>
        private void BuildFamilyButtons()
        {
            var families = (GameFamily[])System.Enum.GetValues(typeof(GameFamily));
            var xs = new[] { -0.28f, -0.14f, 0f, 0.14f, 0.28f };
            for (int i = 0; i < families.Length && i < xs.Length; i++)
            {
                var f = families[i];
                var games = GameCatalog.ByFamily(f);
                var label = ShortFamily(f) + "\n" + games.Count + " GAMES";
                var b = WorldButton.Create("Family_" + f, transform, label,
                    new Vector3(xs[i], 0.115f, 0.02f), Quaternion.identity,
                    new Vector2(0.125f, 0.060f), new Color32(40, 54, 72, 255), GameCatalog.FamilyColor(f), 0.01f);
                // f is declared inside the loop, so each lambda captures its own family.
                b.Clicked = () => ToggleFamily(f);
                _familyButtons.Add(b);
                HologramIcon.Create(transform, "FamilyIcon_" + f,
                    new Vector3(xs[i], 0.158f, 0.018f), ShapeKindExtensions.FromFamily(f),
                    GameCatalog.FamilyColor(f), 0.03f);
            }
        }

        /// <summary>
        /// Short button captions for the known families. Any other value falls back to its enum
        /// name.
        /// </summary>
        private static string ShortFamily(GameFamily f)
        {
            switch (f)
            {
                case GameFamily.SpherePinch: return "SPHERES / PINCH";
                case GameFamily.SpherePalm: return "SPHERES / PALM";
                case GameFamily.Spheroid: return "EGGS & PEBBLES";
                case GameFamily.HemispherePinch: return "DOMES / PINCH";
                case GameFamily.HemisphereHand: return "DOMES / HAND";
                default: return f.ToString();
            }
        }

        /// <summary>
        /// Unlike the family row, this builds a list for every enum value, so _gameButtons has a
        /// key for each family, even one with no games.
        /// </summary>
        private void BuildGamePanels()
        {
            // Backdrop panel behind the game buttons of the open family.
            var panelGo = new GameObject("GamePanel");
            panelGo.transform.SetParent(transform, false);
            panelGo.transform.localPosition = new Vector3(0, 0.30f, 0.024f);
            panelGo.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Quad;
            panelGo.AddComponent<MeshRenderer>().material =
                MaterialLibrary.Transparent(new Color(0.020f, 0.035f, 0.055f), 0.82f, 0.7f);
            panelGo.transform.localScale = new Vector3(0.76f, 0.21f, 1f);
            _gamePanel = panelGo.transform;

            _familyTitle = WorldLabel.Create("FamilyTitle", transform, "", 0.016f, Color.white,
                new Vector3(0, 0.395f, 0.016f), Quaternion.Euler(0, 180f, 0));

            foreach (var f in (GameFamily[])System.Enum.GetValues(typeof(GameFamily)))
            {
                var list = new List<WorldButton>();
                var games = GameCatalog.ByFamily(f);
                for (int i = 0; i < games.Count; i++)
                {
                    // Five columns per row. For example, i = 7 gives col 2 and row 1, so x =
                    // -0.285 + 2 × 0.1425 = 0 and y = 0.338 − 0.058 = 0.28.
                    int col = i % 5, row = i / 5;
                    float x = -0.285f + col * 0.1425f;
                    float y = 0.338f - row * 0.058f;
                    var def = games[i];
                    var b = WorldButton.Create("Game_" + def.Slug, transform,
                        ShortTitle(def.Title),
                        new Vector3(x, y, 0.018f), Quaternion.identity,
                        new Vector2(0.132f, 0.048f), new Color32(52, 64, 84, 255), def.Accent, 0.009f);
                    // def is local to the iteration, so each button launches its own game.
                    b.Clicked = () => Hub.LaunchGame(def);
                    list.Add(b);
                }
                _gameButtons[f] = list;
            }

            _backButton = WorldButton.Create("Back", transform, "BACK", new Vector3(0.335f, 0.245f, 0.012f),
                Quaternion.identity, new Vector2(0.095f, 0.035f), new Color32(60, 42, 48, 255),
                new Color32(255, 135, 120, 255), 0.010f);
            // Back closes the grid and returns to the overview.
            _backButton.Clicked = () => ShowFamily(null);
        }

        /// <summary>
        /// Titles of up to 18 characters are kept. A 25-character title becomes its first 17
        /// characters plus a dot, which is 18 characters.
        /// </summary>
        private static string ShortTitle(string title)
        {
            // Compact the long technique titles for the button faces.
            if (title.Length <= 18) return title;
            return title.Substring(0, 17) + ".";
        }

        /// <summary>
        /// Five preset buttons in a column 0.026 apart, from y 0.105 down to 0.001 for i = 4. Below
        /// them are the quick-status label and two audio toggles.
        /// </summary>
        private void BuildPresetButtons()
        {
            _presetTitle = WorldLabel.Create("PresetTitle", transform, "QUICK SHAPES", 0.011f,
                new Color(0.7f, 0.9f, 1f), new Vector3(0.36f, 0.125f, -0.01f),
                Quaternion.Euler(0, 180f, 0));
            var names = new[] { "CIRCLE", "TALL EGG", "FLAT PEBBLE", "DOME", "BOWL" };
            for (int i = 0; i < names.Length; i++)
            {
                // Presets are numbered from 1. The local copy gives each click closure its own
                // number for SimulatePreset.
                int preset = i + 1;
                var b = WorldButton.Create("Preset" + preset, transform, names[i],
                    new Vector3(0.36f, 0.105f - i * 0.026f, -0.01f), Quaternion.identity,
                    new Vector2(0.125f, 0.024f), new Color32(42, 50, 64, 255), new Color32(120, 200, 255, 255), 0.0075f);
                b.Clicked = () => Hub.SimulatePreset(preset);
                _presetButtons.Add(b);
            }
            _quickStatus = WorldLabel.Create("QuickStatus", transform, "", 0.009f,
                new Color(0.65f, 0.75f, 0.85f), new Vector3(0.36f, -0.024f, -0.01f),
                Quaternion.Euler(0, 180f, 0));

            // Two stacked mute toggles on the left side of the table.
            var music = WorldButton.Create("MusicToggle", transform, "MUSIC ON",
                new Vector3(-0.405f, 0.098f, -0.01f), Quaternion.identity,
                new Vector2(0.085f, 0.025f), new Color32(30, 40, 54, 255), new Color32(112, 208, 255, 255), 0.0065f);
            music.Clicked = ToggleMusic;
            // Music must be added first and sound second: RefreshAudioLabels addresses them as
            // index 0 and index 1.
            _audioButtons.Add(music);

            var sfx = WorldButton.Create("SfxToggle", transform, "SOUND ON",
                new Vector3(-0.405f, 0.068f, -0.01f), Quaternion.identity,
                new Vector2(0.085f, 0.025f), new Color32(30, 40, 54, 255), new Color32(255, 204, 112, 255), 0.0065f);
            sfx.Clicked = ToggleSfx;
            _audioButtons.Add(sfx);

            // Sets the captions from the current directors' state rather than leaving the
            // defaults.
            RefreshAudioLabels();
        }

        /// <summary>
        /// When no MusicDirector instance exists, nothing toggles, and the refresh shows MUSIC OFF.
        /// </summary>
        private void ToggleMusic()
        {
            MusicDirector.Instance?.Toggle();
            RefreshAudioLabels();
        }

        private void ToggleSfx()
        {
            AudioDirector.Instance?.Toggle();
            RefreshAudioLabels();
        }

        /// <summary>
        /// A missing director reads as OFF. The count guard returns early until both audio buttons
        /// exist.
        /// </summary>
        public void RefreshAudioLabels()
        {
            if (_audioButtons.Count < 2) return;
            _audioButtons[0].SetText((MusicDirector.Instance != null && MusicDirector.Instance.Enabled)
                ? "MUSIC ON" : "MUSIC OFF");
            _audioButtons[1].SetText((AudioDirector.Instance != null && AudioDirector.Instance.Enabled)
                ? "SOUND ON" : "SOUND OFF");
        }

        /// <summary>
        /// The board text sits at z 0.208, just in front of the board's near face at 0.216. All
        /// labels share the same 180° yaw.
        /// </summary>
        private void BuildLabels()
        {
            _header = WorldLabel.Create("Header", transform,
                "SHAPEFORGE  -  50 SPATIAL GAMES", 0.026f, new Color(0.75f, 0.95f, 1f),
                new Vector3(0, 0.315f, 0.208f), Quaternion.Euler(0, 180f, 0));
            _hint = WorldLabel.Create("Hint", transform,
                "Pinch and trace a shape in the air around the Forge Orb. Release to identify it, then pinch to convert.",
                0.0125f, new Color(0.78f, 0.87f, 0.95f), new Vector3(0, 0.275f, 0.208f),
                Quaternion.Euler(0, 180f, 0));
            _shapeStatus = WorldLabel.Create("ShapeStatus", transform, "Shape: waiting for gesture", 0.012f,
                new Color(0.6f, 1f, 0.85f), new Vector3(0, 0.232f, 0.208f), Quaternion.Euler(0, 180f, 0));
            _objectStatus = WorldLabel.Create("ObjectStatus", transform, "Real object: none selected", 0.011f,
                new Color(0.7f, 0.85f, 1f), new Vector3(0, 0.208f, 0.208f), Quaternion.Euler(0, 180f, 0));
            _candidate = WorldLabel.Create("Candidate", transform, "", 0.015f,
                new Color(1f, 0.85f, 0.4f), new Vector3(0, 0.176f, 0.208f), Quaternion.Euler(0, 180f, 0));
        }

        /// <summary>
        /// A null value collapses to the overview. Only the list whose key equals the chosen family
        /// is shown; every other list is hidden.
        /// </summary>
        public void ShowFamily(GameFamily? family)
        {
            OpenFamily = family;
            bool expanded = family.HasValue;
            _gamePanel.gameObject.SetActive(expanded);
            _backButton.SetVisible(expanded);
            _familyTitle.SetVisible(expanded);
            foreach (var kv in _gameButtons)
            {
                bool show = expanded && kv.Key == family.Value;
                foreach (var b in kv.Value) b.SetVisible(show);
            }
            if (expanded)
            {
                _familyTitle.SetText(GameCatalog.FamilyTitle(family.Value).ToUpperInvariant() + "  -  PICK A GAME");
                // This skips itself while the menu is inactive in the hierarchy. SetVisible
                // replays it through PlayEntrance.
                AnimateFamilyPanel(true);
            }
            else Tweener.Cancel(_gamePanel);
        }

        /// <summary>
        /// The panel unfolds from a height of 0.001 to 0.21 and rises from y 0.286 to 0.3 over 0.36
        /// s. The title fades in after 0.08 s. The game buttons pop in 0.028 s apart (i = 9 starts
        /// at 0.05 + 0.252 = 0.302 s), and the back button starts at 0.22 s.
        /// </summary>
        private void AnimateFamilyPanel(bool opening)
        {
            // Returns early when there is no open family, because OpenFamily.Value is read below.
            if (!gameObject.activeInHierarchy || !OpenFamily.HasValue) return;

            // A running panel tween is cancelled first, so two tweens never drive its scale at
            // once when families are switched quickly.
            Tweener.Cancel(_gamePanel);
            var baseScale = new Vector3(0.76f, 0.21f, 1f);
            // The collapsed start state is applied at once, so the panel never shows at full size
            // before the tween's first step.
            _gamePanel.localScale = new Vector3(baseScale.x, 0.001f, 1f);
            _gamePanel.localPosition = new Vector3(0, 0.3f, 0.024f);
            Tweener.Play(_gamePanel, 0.36f, t =>
            {
                float e = Ease.Evaluate(EaseType.OutCubic, t);
                _gamePanel.localScale = new Vector3(baseScale.x, Mathf.Lerp(0.001f, baseScale.y, e), 1f);
                _gamePanel.localPosition = new Vector3(0, Mathf.Lerp(0.286f, 0.3f, e), 0.024f);
            });

            _familyTitle.SetAlpha(0f);
            Tweener.Play(_familyTitle, 0.45f, t => _familyTitle.SetAlpha(t), EaseType.OutCubic, 0.08f);

            if (_gameButtons.TryGetValue(OpenFamily.Value, out var games))
            {
                for (int i = 0; i < games.Count; i++)
                {
                    var b = games[i];
                    Tweener.Cancel(b);
                    b.SetScaleMultiplier(0.01f);
                    float delay = 0.05f + i * 0.028f;
                    // b is local to the iteration, so each lambda scales its own button.
                    Tweener.Play(b, 0.34f, t => b.SetScaleMultiplier(Mathf.Lerp(0.01f, 1f, Ease.Evaluate(EaseType.OutBack, t))), delay: delay);
                }
            }

            Tweener.Cancel(_backButton);
            _backButton.SetScaleMultiplier(0.01f);
            Tweener.Play(_backButton, 0.30f, t => _backButton.SetScaleMultiplier(Mathf.Lerp(0.01f, 1f, Ease.Evaluate(EaseType.OutBack, t))), delay: 0.22f);
        }

        /// <summary>
        /// The whole menu scales from 0.9 to 1 with an overshooting ease. The labels then fade in
        /// 0.045 s apart, from 0.05 s for the header to 0.32 s for the quick status.
        /// </summary>
        public void PlayEntrance()
        {
            if (!gameObject.activeInHierarchy) return;

            Tweener.Cancel(this);
            transform.localScale = Vector3.one * 0.9f;
            Tweener.Play(this, 0.48f, t => transform.localScale = Vector3.one * Mathf.Lerp(0.9f, 1f, Ease.Evaluate(EaseType.OutBack, t)));

            var labels = new[] { _header, _hint, _shapeStatus, _objectStatus, _candidate, _presetTitle, _quickStatus };
            for (int i = 0; i < labels.Length; i++)
            {
                if (labels[i] == null) continue;
                labels[i].SetAlpha(0f);
                float delay = 0.05f + i * 0.045f;
                var label = labels[i];
                Tweener.Play(label, 0.42f, t => label.SetAlpha(t), EaseType.OutCubic, delay);
            }

            // index runs across all three groups, so the stagger continues. Family buttons start
            // at 0.08–0.26 s, the audio buttons at 0.345 and 0.39 s, and the presets from 0.405 to
            // 0.545 s.
            int index = 0;
            for (int i = 0; i < _familyButtons.Count; i++)
            {
                AnimateButtonIn(_familyButtons[i], 0.08f + index++ * 0.045f);
            }
            for (int i = 0; i < _audioButtons.Count; i++)
            {
                AnimateButtonIn(_audioButtons[i], 0.12f + index++ * 0.045f);
            }
            for (int i = 0; i < _presetButtons.Count; i++)
            {
                AnimateButtonIn(_presetButtons[i], 0.16f + index++ * 0.035f);
            }

            // Reopens the grid animation when the menu reappears with a family still open.
            if (OpenFamily.HasValue) AnimateFamilyPanel(true);
        }

        /// <summary>
        /// Scale starts at 0.01 rather than 0 and eases with overshoot to 1. Any running tween on
        /// the button is cancelled first.
        /// </summary>
        private static void AnimateButtonIn(WorldButton button, float delay)
        {
            if (button == null) return;

            Tweener.Cancel(button);
            button.SetScaleMultiplier(0.01f);
            Tweener.Play(button, 0.38f, t => button.SetScaleMultiplier(Mathf.Lerp(0.01f, 1f, Ease.Evaluate(EaseType.OutBack, t))), delay: delay);
        }

        /// <summary>
        /// Pressing the open family's button closes it. Pressing any other family's button switches
        /// straight to that family.
        /// </summary>
        private void ToggleFamily(GameFamily family)
        {
            ShowFamily(OpenFamily == family ? (GameFamily?)null : family);
        }

        /// <summary>
        /// The object is activated before PlayEntrance, because PlayEntrance and AnimateFamilyPanel
        /// skip when inactive. Hiding cancels the menu and panel tweens.
        /// </summary>
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
            if (visible)
            {
                RefreshAudioLabels();
                PlayEntrance();
            }
            else
            {
                Tweener.Cancel(this);
                Tweener.Cancel(_gamePanel);
            }
        }
        public void SetHeader(string text) => _header.SetText(text);
        public void SetHint(string text) => _hint.SetText(text);
        public void SetShapeStatus(string text, Color color) { _shapeStatus.SetText(text); _shapeStatus.SetColor(color); }
        public void SetObjectStatus(string text, Color color) { _objectStatus.SetText(text); _objectStatus.SetColor(color); }
        /// <summary>
        /// A valid candidate shows in amber. Otherwise it is greyed.
        /// </summary>
        public void SetCandidate(string text, bool valid) { _candidate.SetText(text); _candidate.SetColor(valid ? new Color(1f, 0.85f, 0.4f) : new Color(0.65f, 0.7f, 0.78f)); }
        public void SetQuickStatus(string text) => _quickStatus.SetText(text);

        /// <summary>
        /// While input is blocked, hover is cleared on the family, preset, audio and back buttons,
        /// and both flags are reset.
        /// </summary>
        private void Update()
        {
            if (Hub == null) return;
            if (Hub.InputBlocked)
            {
                for (int i = 0; i < _familyButtons.Count; i++) _familyButtons[i]?.SetHover(false);
                for (int i = 0; i < _presetButtons.Count; i++) _presetButtons[i]?.SetHover(false);
                for (int i = 0; i < _audioButtons.Count; i++) _audioButtons[i]?.SetHover(false);
                if (_backButton != null) _backButton.SetHover(false);
                HasHover = false; ConsumedSelect = false;
                return;
            }

            WorldButton best = null; float bestD = float.MaxValue;

            // Family and back buttons are pickable only while active in the hierarchy. Game
            // buttons count only for the open family; when none is open, no key matches. Preset
            // and audio buttons are always included.
            _rayButtons.Clear();
            foreach (var b in _familyButtons)
            {
                if (b == null || !b.gameObject.activeInHierarchy) continue;
                _rayButtons.Add(b);
            }
            foreach (var kv in _gameButtons)
            {
                if (kv.Key != OpenFamily) continue;
                foreach (var b in kv.Value)
                {
                    if (b == null) continue;
                    _rayButtons.Add(b);
                }
            }
            foreach (var b in _presetButtons)
            {
                if (b == null) continue;
                _rayButtons.Add(b);
            }
            foreach (var b in _audioButtons)
            {
                if (b == null) continue;
                _rayButtons.Add(b);
            }
            if (_backButton != null && _backButton.gameObject.activeInHierarchy) _rayButtons.Add(_backButton);

            // Every candidate's hover is cleared first, and then only the nearest hit is
            // re-highlighted. The comparison is strict, so on a tie the button added earlier wins.
            for (int i = 0; i < _rayButtons.Count; i++)
            {
                var b = _rayButtons[i];
                b.SetHover(false);
                if (BestRay(b, out float d) && d < bestD) { bestD = d; best = b; }
            }

            HasHover = best != null;
            if (best != null) best.SetHover(true);
            ConsumedSelect = false;
            // The press fires only on a frame where select is down and the latch is clear. That
            // makes it a rising edge, and ConsumedSelect tells the hub the select went to the
            // menu.
            if (best != null && Hub.Input != null && Hub.Input.SelectDown && !_selectLatch)
            { _selectLatch = true; best.Press(); ConsumedSelect = true; }
            // The latch clears only when select is released, even if nothing is hovered.
            if (Hub.Input == null || !Hub.Input.SelectDown) _selectLatch = false;
        }

        /// <summary>
        /// The tweens keyed on the menu and the panel are cancelled, so their callbacks stop once
        /// the menu is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            Tweener.Cancel(this);
            Tweener.Cancel(_gamePanel);
        }

        /// <summary>
        /// Each hand's pointer ray is tested, and the shorter hit distance is kept. Without Input,
        /// both rays are default values. The result is false, with distance left at float.MaxValue,
        /// when neither ray hits.
        /// </summary>
        private bool BestRay(WorldButton b, out float distance)
        {
            distance = float.MaxValue; bool hit = false;
            Ray left = Hub.Input != null ? Hub.Input.Left.PointerRay : default;
            Ray right = Hub.Input != null ? Hub.Input.Right.PointerRay : default;
            if (b.Raycast(left, out float d1)) { distance = d1; hit = true; }
            if (b.Raycast(right, out float d2) && d2 < distance) { distance = d2; hit = true; }
            return hit;
        }
    }
}
