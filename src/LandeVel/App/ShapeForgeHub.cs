/*
 * Runs the table-height hub where a pinch-traced air gesture becomes a game launch. Each frame
 * Update places the panel once, refreshes the real-object probe, then either drives the preview
 * buttons or feeds fingertip samples into the shape recognizer. On release the recognizer's
 * signature becomes the preview: a pulsing 3D shape with a size label, plus a candidate game from
 * the matchmaker, rematched every quarter second. Convert hands the game, shape and object profile
 * to the MiniGameHost and sets _converting, which freezes hub input until the host reports an exit
 * or a failed launch. Preset gestures and direct catalogue launches enter the same preview and
 * launch paths without hand tracking.
 */
using System;
using System.Linq;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// The ShapeForge Hub — a spatial control panel.
    ///
    /// It renders as a panel anchored in front of the player at table height:
    ///   * a gesture trail where the player traces a shape in the air,
    ///   * a live SHAPE status that recognises it as they draw, with measured
    ///     dimensions,
    ///   * a CANDIDATE line showing the game it maps to and why,
    ///   * a Convert button that launches that game.
    /// </summary>
    [DefaultExecutionOrder(0)]
    public sealed class ShapeForgeHub : MonoBehaviour
    {
        /// <summary>
        /// Services assigned in Initialize; Update does nothing until Input is set.
        /// </summary>
        public HandInputService Input;
        public RealObjectProbe Probe;
        public MiniGameHost Host;

        /// <summary>
        /// Created and built inside Initialize; most methods call it without a null check, so they
        /// assume Initialize has run.
        /// </summary>
        public ForgeMenu Menu;
        /// <summary>
        /// The accepted signature; HasPreview is true exactly while this reports IsUsable, which
        /// gates the preview buttons and blocks new drawing.
        /// </summary>
        public ShapeSignature PreviewShape { get; private set; }
        /// <summary>
        /// Refreshed every frame from the probe, or a "none" profile at the orb when there is no
        /// probe.
        /// </summary>
        public RealObjectProfile PreviewObject { get; private set; }
        /// <summary>
        /// Recomputed by UpdateCandidate; reset to default by CancelPreview, and the default holds
        /// no game.
        /// </summary>
        public GameMatch PreviewMatch { get; private set; }

        public bool IsDrawing { get; private set; }
        public bool HasPreview => PreviewShape.IsUsable;

        /// <summary>
        /// The anchor the gesture origin follows; when it is missing the
        /// origin is derived from the hub's own transform.
        /// </summary>
        public Transform ForgeOrb { get; private set; }

        /// <summary>
        /// While set, the hub ignores input and leaves its panel state alone.
        /// </summary>
        public bool InputBlocked { get; set; }

        /// <summary>
        /// One recognizer is reused for live strokes and synthetic presets; Begin clears it before
        /// each use.
        /// </summary>
        private readonly ShapeGestureRecognizer _recognizer = new ShapeGestureRecognizer();
        private readonly GameMatchmaker _matchmaker = new GameMatchmaker();

        // Live drawing trail
        private LineRenderer _trail;
        /// <summary>
        /// A wider, fainter copy of the trail that gets the same points, giving the stroke its
        /// halo.
        /// </summary>
        private LineRenderer _trailGlow;
        // Preview visual
        private GameObject _previewVisual;

        // Confirm / cancel buttons in the preview
        private GameObject _convertRoot;
        /// <summary>
        /// Kept for hover and ray tests; both live under _convertRoot, so toggling that root shows
        /// or hides the pair.
        /// </summary>
        private WorldButton _convertButton;
        private WorldButton _cancelButton;

        /// <summary>
        /// The hand locked in when drawing starts; later samples and the release check read only
        /// this hand.
        /// </summary>
        private HandSide _drawHand;
        /// <summary>
        /// Timestamp of the last candidate refresh, used to throttle rematching to every 0.25 s.
        /// </summary>
        private float _lastPreviewRefresh;
        /// <summary>
        /// Set when a select press is used and cleared only once select is released, so one held
        /// pinch triggers at most one action.
        /// </summary>
        private bool _selectLatch;
        /// <summary>
        /// Fixed for the session in Initialize and passed to every Match call.
        /// </summary>
        private int _seed;
        private float _previewPulse;
        /// <summary>
        /// True from a launch request until the host exits or the launch fails; while set, Update
        /// and the launch entry points return early.
        /// </summary>
        private bool _converting;
        /// <summary>
        /// False until a plausible head pose places the panel; Update keeps retrying until this is
        /// set.
        /// </summary>
        private bool _placed;
        /// <summary>
        /// Start time for the 1.5 s grace period after which placement happens even without a valid
        /// head pose.
        /// </summary>
        private float _bootTime;

        /// <summary>
        /// Must be called once before use. It places the panel, builds the menu, trail and buttons,
        /// wires host events and writes the initial status text.
        /// </summary>
        public void Initialize(HandInputService input, RealObjectProbe probe, MiniGameHost host)
        {
            Input = input;
            Probe = probe;
            Host = host;
            // TickCount makes the matchmaker seed differ from one session to the next.
            _seed = System.Environment.TickCount;
            _bootTime = Time.time;

            // Place in front of the player so it is never spawned back at the
            // world origin inside the floor.
            PlaceInFrontOfPlayer();
            // A head below 0.4 m is treated as not yet tracked, so placement is left for Update to
            // redo.
            _placed = Input != null && Input.HeadCamera != null && Input.HeadCamera.transform.position.y > 0.4f;

            var uiRoot = new GameObject("ForgeMenuUI");
            uiRoot.transform.SetParent(transform, false);
            Menu = uiRoot.AddComponent<ForgeMenu>();
            Menu.Build(this);
            // The menu's orb becomes the gesture anchor; without one, the hub's own transform is
            // used.
            ForgeOrb = Menu.Orb != null ? Menu.Orb : transform;

            // Both builders parent to this transform and start hidden, so nothing shows until a
            // stroke or a preview begins.
            BuildTrail();
            BuildPreviewButtons();

            if (Host != null)
            {
                // Event handlers are attached after the host is initialised; OnDestroy removes the
                // same two.
                Host.Initialize(input, transform, transform);
                Host.Exited += OnHostExited;
                Host.Launched += OnHostLaunched;
            }

            Menu.SetHeader("SHAPEFORGE  -  50 SPATIAL GAMES  -  READY");
            Menu.SetHint("Pinch and trace a circle / oval / arc in the air. Release to identify, pinch CONVERT to launch.");
            Menu.SetShapeStatus("Shape: waiting for a gesture", new Color(0.6f, 1f, 0.9f));
            Menu.SetObjectStatus("Real object: point at a scene anchor to convert it", new Color(0.7f, 0.85f, 1f));
            Menu.SetCandidate("", false);
            Menu.SetQuickStatus("Controller users: use QUICK SHAPES");
        }

        /// <summary>Position the menu in front of the head at desk height.</summary>
        private void PlaceInFrontOfPlayer()
        {
            // Falls back to the world forward axis and a 1.45 m eye height when no head camera is
            // known.
            Transform head = Input != null && Input.HeadCamera != null ? Input.HeadCamera.transform : null;
            Vector3 forward = head != null ? head.forward : Vector3.forward;
            // Flattening the view direction keeps the panel upright. Looking straight up or down
            // leaves almost no horizontal part, so the world forward axis is used instead.
            forward.y = 0f;
            if (forward.sqrMagnitude < 0.001f) forward = Vector3.forward;
            forward.Normalize();

            Vector3 headPos = head != null ? head.position : new Vector3(0f, 1.45f, 0f);
            // Example: a head at (0, 1.45, 0) facing +Z puts the panel at (0, 1.11, 0.62), 0.62 m
            // ahead and 0.34 m below the eyes.
            Vector3 pos = headPos + forward * 0.62f;
            pos.y = headPos.y - 0.34f; // roughly table height

            transform.position = pos;
            // The panel's local +Z points away from the player, so local -Z offsets (the orb and
            // the board) sit on the player's side.
            transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        }

        /// <summary>
        /// Triggered by the menu button; it also drops any open preview, because that preview was
        /// placed relative to the old panel position.
        /// </summary>
        public void Recenter()
        {
            PlaceInFrontOfPlayer();
            CancelPreview();
            Menu.SetHint("Recentered in front of you. Draw a shape around the Forge Orb.");
        }

        /// <summary>
        /// Builds a thin core line and a wide glow line in world space. Both stay empty until a
        /// stroke begins, because the parent object is hidden.
        /// </summary>
        private void BuildTrail()
        {
            var trailObj = new GameObject("GestureTrail");
            trailObj.transform.SetParent(transform, false);
            _trail = trailObj.AddComponent<LineRenderer>();
            _trail.useWorldSpace = true;
            _trail.positionCount = 0;
            _trail.startWidth = 0.0055f;
            _trail.endWidth = 0.002f;
            _trail.material = MaterialLibrary.Sprite(new Color(0.35f, 0.95f, 1f), false);
            _trail.startColor = new Color(0.35f, 0.95f, 1f);
            _trail.endColor = new Color(0.7f, 0.3f, 1f);
            _trail.numCapVertices = 4;
            _trail.textureMode = LineTextureMode.Stretch;

            var glow = new GameObject("GestureTrailGlow");
            glow.transform.SetParent(trailObj.transform, false);
            _trailGlow = glow.AddComponent<LineRenderer>();
            _trailGlow.useWorldSpace = true;
            _trailGlow.positionCount = 0;
            _trailGlow.startWidth = 0.015f;
            _trailGlow.endWidth = 0.006f;
            _trailGlow.material = MaterialLibrary.Sprite(new Color(0.28f, 0.72f, 1f, 0.22f), false);
            _trailGlow.startColor = new Color(0.25f, 0.8f, 1f, 0.24f);
            _trailGlow.endColor = new Color(0.6f, 0.25f, 1f, 0.03f);
            _trailGlow.numCapVertices = 4;

            trailObj.SetActive(false);
        }

        /// <summary>
        /// Both buttons hang above the panel at 0.165 m, slightly toward the player, and start
        /// hidden until ShowPreview activates their root.
        /// </summary>
        private void BuildPreviewButtons()
        {
            _convertRoot = new GameObject("PreviewActions");
            _convertRoot.transform.SetParent(transform, false);

            WorldButton convert = WorldButton.Create("Convert", _convertRoot.transform, "CONVERT",
                new Vector3(-0.075f, 0.165f, -0.02f), Quaternion.identity, new Vector2(0.15f, 0.042f),
                new Color32(36, 86, 72, 255), new Color32(96, 255, 180, 255), 0.012f);
            // A direct button click and a ray-pinch in UpdatePreviewButtons both end in
            // ConfirmConversion, which guards against running twice.
            convert.Clicked = () => ConfirmConversion();

            WorldButton cancel = WorldButton.Create("Cancel", _convertRoot.transform, "CANCEL",
                new Vector3(0.105f, 0.165f, -0.02f), Quaternion.identity, new Vector2(0.1f, 0.038f),
                new Color32(70, 46, 52, 255), new Color32(255, 128, 116, 255), 0.01f);
            cancel.Clicked = () => CancelPreview();

            _convertRoot.SetActive(false);
            _cancelButton = cancel;
            _convertButton = convert;
        }

        /// <summary>
        /// The order matters: placement first, then the early returns for a running game, handoff,
        /// block or conversion, then probe, preview, drawing and finally the latch reset.
        /// </summary>
        private void Update()
        {
            if (Input == null) return;

            // Re-place once the head pose is valid, or after a short grace period.
            if (!_placed)
            {
                // Example: a head still reported at the floor keeps _placed false until 1.5 s
                // after boot, then the panel is placed from whatever pose exists.
                if ((Input.HeadCamera != null && Input.HeadCamera.transform.position.y > 0.4f) || Time.time - _bootTime > 1.5f)
                {
                    PlaceInFrontOfPlayer();
                    _placed = true;
                }
            }

            // These guards come after placement, so the panel still finds its spot even if a game
            // starts immediately.
            if (Host != null && Host.InGame) return; // the run owns the space now
            if (Host != null && Host.IsConverting) return; // menu handed off to the board
            if (InputBlocked) return;
            if (_converting) return;

            Vector3 orb = GetOrbWorld();

            // Scan for a real anchor once per frame; the status text is
            // refreshed at a lower rate.
            if (Probe != null) Probe.Refresh(orb);
            PreviewObject = Probe != null ? Probe.Current : RealObjectProfile.None(orb);
            // Text is rewritten at most every 0.2 s, while PreviewObject itself stays current
            // every frame.
            if (Time.time - _objectStatusTimer > 0.2f)
            {
                _objectStatusTimer = Time.time;
                UpdateObjectStatus();
            }

            // Keys 1-5 take the QUICK SHAPES path while no stroke is being drawn.
            if (Input.PresetGesture > 0 && !IsDrawing) SimulatePreset(Input.PresetGesture);

            // Preview confirmation actions
            if (HasPreview)
            {
                UpdatePreview();
                UpdatePreviewButtons();
                // Returning right after a back-cancel stops the same frame from reaching the
                // drawing branch with HasPreview now false.
                if (Input.BackDown)
                {
                    CancelPreview();
                    return;
                }
            }

            // Drawing
            if (IsDrawing)
            {
                ContinueDrawing();
            }
            else if (!HasPreview)
            {
                // ConsumedSelect stops a pinch that the menu already used from also starting a
                // stroke; the latch stops a held pinch from restarting one every frame.
                if (Input.SelectDown && !Menu.ConsumedSelect && !_selectLatch)
                {
                    _selectLatch = true;
                    TryStartDrawing();
                }
            }

            // Clearing only on release means a pinch held across a cancel or confirm cannot start
            // a new stroke.
            if (!Input.SelectDown) _selectLatch = false;

            if (Input.MenuDown) Recenter();
        }

        private float _objectStatusTimer;
        /// <summary>
        /// Picks one of two status lines, depending on whether the probe found a valid anchor.
        /// </summary>
        private void UpdateObjectStatus()
        {
            if (Menu == null) return;
            if (PreviewObject.IsValid)
            {
                Menu.SetObjectStatus("Real object: " + PreviewObject.Describe(), new Color(0.55f, 1f, 0.85f));
            }
            else
            {
                Menu.SetObjectStatus("Real object: none detected (air shape only)", new Color(0.65f, 0.75f, 0.85f));
            }
        }

        // ------------------------------------------------------------------
        // Drawing
        // ------------------------------------------------------------------

        private void TryStartDrawing()
        {
            Vector3 orb = GetOrbWorld();

            // Use the hand that just started pinching, preferring the right;
            // the gesture must start within reach of the orb.
            HandSide hand = Input.Right.PinchStarted ? HandSide.Right
                          : (Input.Left.PinchStarted ? HandSide.Left
                          : (Input.Right.IsPinching ? HandSide.Right : HandSide.Left));
            // The fingertip must start within 0.85 m of the orb. A pinch farther away is rejected
            // with a hint and an error sound, and drawing never begins.
            HandState s = Input.GetHand(hand);
            float d = Vector3.Distance(s.IndexTip, orb);
            if (d > 0.85f)
            {
                Menu.SetHint("Start your pinch near the Forge Orb (within arm's reach).");
                Menu.SetShapeStatus("Shape: outside the gesture volume", new Color(1f, 0.75f, 0.45f));
                AudioDirector.Instance?.Error();
                return;
            }

            // Drawing state is set only after the reach check, so a rejected pinch leaves the
            // recognizer and trail as they were.
            _drawHand = hand;
            IsDrawing = true;
            _recognizer.Begin();
            // The first sample is the pinch point itself, and the trail is seeded with the same
            // point so the line starts where the pinch did.
            _recognizer.AddSample(s.IndexTip, Time.time);

            _trail.gameObject.SetActive(true);
            _trail.positionCount = 1;
            _trail.SetPosition(0, s.IndexTip);
            if (_trailGlow != null)
            {
                _trailGlow.positionCount = 1;
                _trailGlow.SetPosition(0, s.IndexTip);
            }

            // A new stroke removes any leftover preview mesh, but the preview state is untouched;
            // it is replaced only when the stroke finishes.
            CancelPreviewVisualOnly();
            Menu.ShowFamily(null);
            Menu.SetShapeStatus("Shape: tracing...", new Color(0.4f, 0.95f, 1f));
            Menu.SetHint("Trace the outline in the air. Release your pinch when the shape is complete.");
            AudioDirector.Instance?.Click();
        }

        private void ContinueDrawing()
        {
            // Reads only the hand locked in at the start, so pinching with the other hand does not
            // disturb the stroke.
            HandState s = Input.GetHand(_drawHand);
            float now = Time.time;
            if (s.IsTracked)
            {
                // The trail grows only when the recognizer accepts a sample, so the trail length
                // always equals PointCount and the newest point goes at count - 1.
                if (_recognizer.AddSample(s.IndexTip, now))
                {
                    int count = _recognizer.PointCount;
                    _trail.positionCount = count;
                    _trail.SetPosition(count - 1, s.IndexTip);
                    if (_trailGlow != null)
                    {
                        _trailGlow.positionCount = count;
                        _trailGlow.SetPosition(count - 1, s.IndexTip);
                    }

                    // Colour shifts along the stroke for a living trail
                    float pulse = 0.85f + 0.15f * Mathf.Sin(now * 9f);
                    // The pulse runs from 0.85 to 1.0, so the start width swings between about 4.7
                    // mm and 5.5 mm.
                    _trail.startWidth = 0.0055f * pulse;
                    // The blend factor cycles between 0 and 1 about every 2.9 s, moving the stroke
                    // head between cyan and violet.
                    Color c = Color.Lerp(new Color(0.25f, 0.95f, 1f), new Color(0.75f, 0.35f, 1f),
                        0.5f + 0.5f * Mathf.Sin(now * 2.2f));
                    _trail.startColor = c;
                    if (_trailGlow != null)
                    {
                        _trailGlow.startColor = new Color(c.r, c.g, c.b, 0.22f);
                        _trailGlow.startWidth = 0.015f * pulse;
                    }
                }
            }

            // Release ends the gesture
            if (!s.IsPinching || !s.IsTracked)
            {
                // Losing tracking is treated like a release, so the stroke is judged from the
                // samples gathered so far.
                FinishDrawing();
                return;
            }

            // Live recognition preview (cheap)
            ShapeSignature sig = _recognizer.Peek(GetOrbWorld());
            // Peek is the non-final reading; an unusable partial shape leaves the previous status
            // text in place.
            if (sig.IsUsable) Menu.SetShapeStatus("Shape: " + sig.ShortSummary(), new Color(0.55f, 1f, 0.85f));
        }

        /// <summary>
        /// The trail is hidden before recognition, so a failed stroke leaves only the status and
        /// hint text explaining the shapes.
        /// </summary>
        private void FinishDrawing()
        {
            IsDrawing = false;
            _trail.gameObject.SetActive(false);

            ShapeSignature sig = _recognizer.Complete(GetOrbWorld());
            if (!sig.IsUsable)
            {
                Menu.SetShapeStatus("Shape: not recognisable - try a cleaner outline", new Color(1f, 0.65f, 0.5f));
                Menu.SetHint("Circle = sphere, tall oval = prolate, wide oval = oblate, arc = dome/bowl.");
                AudioDirector.Instance?.Error();
                return;
            }

            ShowPreview(sig);
        }

        // ------------------------------------------------------------------
        // Preset gestures
        // ------------------------------------------------------------------

        /// <summary>
        /// Feeds a synthetic preset gesture, so the flow can be driven without
        /// any hand-tracking hardware.
        /// </summary>
        public void SimulatePreset(int preset)
        {
            // Unlike Update, this path checks neither InputBlocked nor IsDrawing, so the menu can
            // drive it at any time outside a game or conversion.
            if (Input == null) return;
            if (_converting) return;
            if (Host != null && Host.InGame) return;

            Vector3 orb = GetOrbWorld();
            Vector3 right = Input.HeadCamera != null ? Input.HeadCamera.transform.right : Vector3.right;
            Vector3 up = Input.HeadCamera != null ? Input.HeadCamera.transform.up : Vector3.up;
            right.Normalize();
            up.Normalize();

            _recognizer.Begin();
            // 70 samples, with t running from 0 to 1 inclusive, make the full-turn shapes end
            // exactly on their start point, giving a closed outline.
            int segments = 70;
            // Base radius 0.05 m. The default circle is about 100 mm across; the tall oval is 62
            // mm wide by 125 mm high, about 2:1.
            float radius = 0.05f;
            for (int i = 0; i < segments; i++)
            {
                // Example: i = 0 gives t = 0 and i = 69 gives t = 1, so cos and sin at 2π repeat
                // the first point.
                float t = (float)i / (segments - 1);
                Vector3 p;
                switch (preset)
                {
                    case 2: // tall oval (prolate)
                        p = orb + right * (Mathf.Cos(t * Mathf.PI * 2f) * radius * 0.62f)
                                  + up * (Mathf.Sin(t * Mathf.PI * 2f) * radius * 1.25f);
                        break;
                    case 3: // wide oval (oblate)
                        p = orb + right * (Mathf.Cos(t * Mathf.PI * 2f) * radius * 1.35f)
                                  + up * (Mathf.Sin(t * Mathf.PI * 2f) * radius * 0.62f);
                        break;
                    // Case 4 sweeps the upper half from the right (angle 0) to the left (angle π).
                    // Case 5 mirrors it below the orb from left to right.
                    case 4: // arc (dome / bowl)
                        p = orb + right * (Mathf.Cos(Mathf.PI - t * Mathf.PI) * radius * 1.15f)
                                  + up * (Mathf.Sin(Mathf.PI - t * Mathf.PI) * radius * 1.15f);
                        break;
                    case 5: // downward arc
                        p = orb + right * (Mathf.Cos(t * Mathf.PI) * radius * 1.15f)
                                  - up * (Mathf.Sin(t * Mathf.PI) * radius * 1.15f);
                        break;
                    default: // circle
                        p = orb + right * (Mathf.Cos(t * Mathf.PI * 2f) * radius)
                                  + up * (Mathf.Sin(t * Mathf.PI * 2f) * radius);
                        break;
                }
                // Synthetic timestamps 12 ms apart give the recognizer a stroke of about 0.83 s
                // without waiting in real time.
                _recognizer.AddSample(p, 0f + i * 0.012f);
            }

            // The preset is judged at the orb with the same Complete call as a live stroke, so an
            // unusable result gets the same rejection.
            ShapeSignature sig = _recognizer.Complete(orb);
            if (!sig.IsUsable)
            {
                Menu.SetQuickStatus("Preset unrecognised");
                return;
            }
            ShowPreview(sig);
            Menu.SetQuickStatus("Preset: " + sig.Kind.ToDisplayName());
        }

        // ------------------------------------------------------------------
        // Preview
        // ------------------------------------------------------------------

        private void ShowPreview(ShapeSignature sig)
        {
            // PreviewShape is set first so HasPreview is true when UpdateCandidate runs; otherwise
            // it would return without matching.
            PreviewShape = sig;
            // The match comes before the visual, which takes its colour from the matched game.
            UpdateCandidate(announce: true);

            // Any older preview mesh is destroyed before a new one is built, so only one
            // ShapePreview object exists at a time.
            CancelPreviewVisualOnly();
            _previewVisual = BuildPreviewVisual(sig);
            _previewPulse = 0f;

            Menu.SetShapeStatus("Shape: " + sig.ShortSummary(), new Color(0.55f, 1f, 0.85f));
            _convertRoot.SetActive(true);

            AudioDirector.Instance?.Chime();
            // The confirmation pulse always goes to the right hand, whichever hand drew the
            // stroke.
            Input.Haptic(HandSide.Right, 0.3f, 0.05f);

            // Little sparkle confirmation at the shape
            SparkleBurst.Play(transform, sig.CenterWorld,
                PreviewMatch.Game != null ? PreviewMatch.Game.Accent : new Color(0.35f, 1f, 0.9f),
                16, 0.22f, 0.6f, 0.005f);
        }

        private void UpdatePreview()
        {
            if (_previewVisual != null)
            {
                _previewPulse += Time.deltaTime;
                // Scale breathes between 0.965 and 1.035 while the shape turns 18 degrees per
                // second about world up.
                float s = 1.0f + 0.035f * Mathf.Sin(_previewPulse * 6f);
                _previewVisual.transform.localScale = Vector3.one * s;
                _previewVisual.transform.Rotate(Vector3.up, 18f * Time.deltaTime, Space.World);
            }

            // Rematches every 0.25 s because PreviewObject can change as the probe updates, which
            // may change the candidate. Hints are not rewritten on these refreshes.
            if (Time.time - _lastPreviewRefresh > 0.25f)
            {
                _lastPreviewRefresh = Time.time;
                UpdateCandidate(announce: false);
            }
        }

        private void UpdateCandidate(bool announce)
        {
            if (!HasPreview) return;

            // Matching combines the drawn shape, the current object profile and the session seed.
            PreviewMatch = _matchmaker.Match(PreviewShape, PreviewObject, _seed);
            if (!PreviewMatch.HasGame)
            {
                Menu.SetCandidate("No family matched - refine the gesture", false);
                return;
            }

            // Example line: "CONVERT TO: <title>  (<family title>)"; the reason text goes into the
            // hint only when announce is set.
            string text = "CONVERT TO: " + PreviewMatch.Game.Title + "  (" +
                          GameCatalog.FamilyTitle(PreviewMatch.ResolvedFamily) + ")";
            Menu.SetCandidate(text, true);
            if (announce) Menu.SetHint(PreviewMatch.Reason + "  -  pinch CONVERT or press the button");
        }

        private GameObject BuildPreviewVisual(ShapeSignature sig)
        {
            var root = new GameObject("ShapePreview");
            root.transform.SetParent(transform, false);
            root.transform.position = sig.CenterWorld;

            Color color = new Color(0.3f, 0.95f, 1f);
            // The visual is clamped to 20–500 mm, but the label below uses the raw diameter. A 0.8
            // m stroke shows a 0.5 m shape labelled "800 mm".
            float d = Mathf.Clamp(sig.DiameterMeters, 0.02f, 0.5f);
            if (PreviewMatch.Game != null) color = PreviewMatch.Game.Accent;

            // Each kind gets its own proportions; a kind not listed here gets only the ring and
            // label.
            switch (sig.Kind)
            {
                case ShapeKind.TrueSphere:
                    SpherePreview(root.transform, d, Vector3.one, color);
                    break;
                case ShapeKind.ProlateSpheroid:
                    SpherePreview(root.transform, d, new Vector3(0.72f, 1.15f, 0.72f), color);
                    break;
                case ShapeKind.OblateSpheroid:
                    SpherePreview(root.transform, d, new Vector3(1.15f, 0.42f, 0.92f), color);
                    break;
                case ShapeKind.Hemisphere:
                    MeshPreview(root.transform, ProceduralMesh.Dome, d, color, false, 0.55f);
                    break;
                case ShapeKind.DomedBowl:
                    MeshPreview(root.transform, ProceduralMesh.Bowl, d, color, false, 0.55f);
                    break;
            }

            // Measurement ring around the base
            var wire = new GameObject("PreviewWire");
            wire.transform.SetParent(root.transform, false);
            wire.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            wire.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(color, 2f);
            // The ring is 18% wider than the shape and tilted 12 degrees about Z.
            wire.transform.localScale = new Vector3(d * 1.18f, 1f, d * 1.18f);
            wire.transform.localRotation = Quaternion.Euler(0f, 0f, 12f);

            // Dimension readout
            WorldLabel.Create("PreviewLabel", root.transform,
                sig.Kind.ToDisplayName() + "  " + Mathf.RoundToInt(sig.DiameterMeters * 1000f) + " mm",
                Mathf.Clamp(d * 0.18f, 0.01f, 0.035f), color, new Vector3(0f, d * 0.75f, 0f))
                .SetColor(color);

            return root;
        }

        private static void SpherePreview(Transform parent, float diameter, Vector3 aspect, Color color)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "PreviewSphere";
            go.transform.SetParent(parent, false);
            // Aspect times diameter; example: prolate with d = 0.1 gives 0.072 × 0.115 × 0.072 m.
            go.transform.localScale = Vector3.Scale(aspect, Vector3.one * diameter);
            var col = go.GetComponent<Collider>();
            // The primitive's collider is removed so the preview shape has no physics collider.
            if (col != null) Destroy(col);
            go.GetComponent<Renderer>().material = MaterialLibrary.Transparent(color, 0.28f, 0.7f);
        }

        private static void MeshPreview(Transform parent, Mesh mesh, float diameter, Color color, bool closed, float yScale)
        {
            var go = new GameObject("Shell");
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().material = MaterialLibrary.Transparent(color, 0.25f, 0.7f);
            // yScale flattens the shell; 0.55 makes the dome or bowl about half as tall as it is
            // wide. The closed offset lowers the mesh by 45% of that height.
            go.transform.localScale = new Vector3(diameter, diameter * yScale, diameter);
            if (closed) go.transform.localPosition = new Vector3(0f, -diameter * yScale * 0.45f, 0f);
        }

        // ------------------------------------------------------------------
        // Preview actions
        // ------------------------------------------------------------------

        private void UpdatePreviewButtons()
        {
            // Tracks whether either button is under a pointer, so a pinch elsewhere can count as
            // confirm without firing a button as well.
            bool hover = false;

            if (_convertButton != null && _convertRoot.activeSelf)
            {
                bool h = RayHover(_convertButton);
                _convertButton.SetHover(h);
                hover |= h;
                // Convert is tested before Cancel and returns at once, so a single pinch fires at
                // most one action.
                if (h && Input.SelectDown && !Menu.ConsumedSelect && !_selectLatch && !_converting)
                {
                    _selectLatch = true;
                    ConfirmConversion();
                    return;
                }
            }
            if (_cancelButton != null && _convertRoot.activeSelf)
            {
                bool h = RayHover(_cancelButton);
                _cancelButton.SetHover(h);
                hover |= h;
                if (h && Input.SelectDown && !Menu.ConsumedSelect && !_selectLatch && !_converting)
                {
                    // Setting the latch here keeps the same held pinch from starting a stroke in
                    // Update once HasPreview turns false.
                    _selectLatch = true;
                    CancelPreview();
                    return;
                }
            }

            // A pinch that is not on either button also confirms the preview
            if (!hover && Input.SelectDown && !Menu.ConsumedSelect && !_selectLatch && !_converting && HasPreview)
            {
                _selectLatch = true;
                ConfirmConversion();
            }
        }

        /// <summary>
        /// Either hand's pointer ray counts; the hit distance is not used.
        /// </summary>
        private bool RayHover(WorldButton b)
        {
            if (b == null) return false;
            float t;
            if (b.Raycast(Input.Left.PointerRay, out t)) return true;
            if (b.Raycast(Input.Right.PointerRay, out t)) return true;
            return false;
        }

        public void ConfirmConversion()
        {
            if (!HasPreview || _converting || Host == null) return;
            // A preview can exist without a game, so matching is retried once before giving up
            // without launching.
            if (!PreviewMatch.HasGame)
            {
                UpdateCandidate(announce: true);
                if (!PreviewMatch.HasGame) return;
            }

            // From here the hub hands off: buttons and menu are hidden and input stays frozen
            // until OnHostExited or a failed OnHostLaunched clears _converting.
            _converting = true;
            _convertRoot.SetActive(false);
            Menu.SetVisible(false);
            AudioDirector.Instance?.Whoosh();

            SparkleBurst.Play(transform, GetOrbWorld(),
                PreviewMatch.Game != null ? PreviewMatch.Game.Accent : new Color(0.4f, 1f, 0.9f),
                22, 0.26f, 0.75f, 0.006f);

            // The board is placed 0.12 m toward the player from the panel origin and shares the
            // panel's rotation.
            Vector3 boardPos = transform.TransformPoint(new Vector3(0f, 0f, -0.12f));
            Quaternion boardRot = transform.rotation;

            Host.Launch(PreviewMatch.Game, PreviewShape, PreviewObject, boardPos, boardRot);
        }

        /// <summary>Launch a specific game from the catalogue using the current shape (or a default).</summary>
        public void LaunchGame(GameDefinition game)
        {
            if (game == null || _converting) return;
            if (Host == null || Host.InGame) return;

            ShapeSignature sig;
            // The drawn shape is reused only when the preview's game is this exact catalogue
            // instance; any other pick gets a synthetic signature.
            if (HasPreview && PreviewMatch.HasGame && ReferenceEquals(PreviewMatch.Game, game))
                sig = PreviewShape;
            else
                sig = DefaultSignatureFor(game);

            // Reads the probe directly rather than PreviewObject, so the profile is current even
            // if Update has not run since the last probe refresh.
            RealObjectProfile realObject = Probe != null ? Probe.Current : RealObjectProfile.None(GetOrbWorld());
            _converting = true;
            _convertRoot.SetActive(false);
            Menu.ShowFamily(null);
            Menu.SetVisible(false);
            AudioDirector.Instance?.Whoosh();

            SparkleBurst.Play(transform, GetOrbWorld(), game.Accent, 22, 0.26f, 0.75f, 0.006f);

            Vector3 boardPos = transform.TransformPoint(new Vector3(0f, 0f, -0.12f));
            Host.Launch(game, sig, realObject, boardPos, transform.rotation);
        }

        /// <summary>A sensible shape signature to seed a game that has no preview yet.</summary>
        public ShapeSignature DefaultSignatureFor(GameDefinition game)
        {
            float d = game.NominalSizeMeters;
            var sig = ShapeSignature.Unknown(GetOrbWorld());
            sig.Kind = game.Shape;
            sig.DiameterMeters = d;
            sig.SizeMeters = Vector3.one * d;
            sig.Confidence = 0.75f;
            sig.PointCount = 64;
            sig.AspectRatio = game.Shape == ShapeKind.ProlateSpheroid ? 1.5f
                            : (game.Shape == ShapeKind.OblateSpheroid ? 1.6f : 1f);
            sig.Closure = 1f;
            sig.SweepDegrees = 360f;
            sig.PrincipalAxisWorld = Vector3.up;
            sig.Basis = Quaternion.identity;
            return sig;
        }

        /// <summary>
        /// Clears the mesh, shape and match and hides the buttons. The status and hint go back to
        /// their idle text so a new stroke can start.
        /// </summary>
        public void CancelPreview()
        {
            CancelPreviewVisualOnly();
            // Resetting to an Unknown signature at the orb is what drops HasPreview and re-enables
            // drawing in Update.
            PreviewShape = ShapeSignature.Unknown(GetOrbWorld());
            PreviewMatch = default;
            if (_convertRoot != null) _convertRoot.SetActive(false);
            Menu.SetCandidate("", false);
            Menu.SetShapeStatus("Shape: waiting for a gesture", new Color(0.6f, 1f, 0.9f));
            Menu.SetHint("Pinch and trace a circle / oval / arc in the air around the Forge Orb.");
        }

        private void CancelPreviewVisualOnly()
        {
            if (_previewVisual != null)
            {
                Destroy(_previewVisual);
                _previewVisual = null;
            }
        }

        // ------------------------------------------------------------------
        // Misc
        // ------------------------------------------------------------------

        private Vector3 GetOrbWorld()
        {
            // _orbLocal is used only when ForgeOrb is unset, which means before Initialize; after
            // Initialize, ForgeOrb is either the menu orb or this transform.
            return ForgeOrb != null ? ForgeOrb.position : transform.TransformPoint(_orbLocal);
        }
        private Vector3 _orbLocal = new Vector3(0f, 0.065f, -0.16f);

        /// <summary>
        /// Called when a run ends. It clears _converting, brings the menu back and cancels the old
        /// preview so the next session starts empty.
        /// </summary>
        private void OnHostExited()
        {
            _converting = false;
            Menu.SetVisible(true);
            Menu.RefreshAudioLabels();
            MusicDirector.Instance?.PlayHub(1.1f); // bright return to hub
            Menu.SetHeader("SHAPEFORGE  -  50 SPATIAL GAMES  -  READY");
            Menu.SetHint("Pinch and trace a new shape, or pick a family to browse all 50 games.");
            Menu.SetQuickStatus("Session ended. Draw again.");
            CancelPreview();
        }

        private void OnHostLaunched(LaunchReport report)
        {
            // A successful launch keeps the menu hidden and _converting set; only a failure or a
            // null report restores the hub here.
            if (report != null && report.Success) return; // stay hidden while playing
            // Launch failed: bring the menu back
            _converting = false;
            Menu.SetVisible(true);
            Menu.RefreshAudioLabels();
            MusicDirector.Instance?.PlayHub(0.9f);
            Menu.SetHeader("SHAPEFORGE  -  LAUNCH FAILED");
            Menu.SetHint("The board could not attach its rig. Check the console for details.");
            // The host's error text is shown directly, with a fixed message when no report
            // arrived.
            Menu.SetQuickStatus(report != null ? report.Error : "Unknown launch error");
            AudioDirector.Instance?.Error();
        }

        /// <summary>
        /// Removes the two handlers added in Initialize so the host does not call back into a
        /// destroyed hub.
        /// </summary>
        private void OnDestroy()
        {
            if (Host != null)
            {
                Host.Exited -= OnHostExited;
                Host.Launched -= OnHostLaunched;
            }
        }
    }
}
