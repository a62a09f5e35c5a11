/*
 * Each frame, Update picks one input source (synthetic poses from SetSyntheticHand, the desktop
 * simulator, or OVR hand tracking with a Touch controller behind it) and swaps any untracked hand
 * for a neutral pose in front of the head. Tracked poses feed per-hand ring buffers that yield
 * velocities, are exponentially smoothed, and are copied onto child proxy transforms that other
 * code can read. Pinch starts and button presses become the one-frame SelectDown, MenuDown,
 * BackDown and PresetGesture flags, and keyboard keys can always raise them. Initialize chooses
 * the backend and builds the proxies, and Start calls it with the first rig found when no other
 * code has done so.
 */
using System;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>Single owner of hand and controller input; consumers read the per-frame snapshots.</summary>
    [DefaultExecutionOrder(-200)]
    public sealed class HandInputService : MonoBehaviour
    {
        /// <summary>
        /// Initialize overwrites Rig with its argument, while the hands and Desktop are only looked
        /// up or created when they are left null.
        /// </summary>
        [Header("Runtime references (auto-resolved when empty)")]
        public OVRCameraRig Rig;
        public OVRHand LeftHand;
        public OVRHand RightHand;
        public DesktopHandSimulator Desktop;
        [Header("Behaviour")]
        public bool ForceDesktopInput;
        /// <summary>
        /// Takes precedence over both desktop and XR sampling in Update; a side with no tracked
        /// synthetic pose gets the neutral fallback.
        /// </summary>
        public bool UseSyntheticHands;
        /// <summary>
        /// Only decides at BuildProxies whether pointer spheres are created; F2 later can only hide
        /// or show spheres that already exist.
        /// </summary>
        public bool ShowHandCursors = true;
        /// <summary>
        /// Hysteresis pair: an OVR hand starts pinching above the down threshold and keeps pinching
        /// while strength stays above the up threshold, so a strength of 0.6 keeps whatever state
        /// the previous frame had.
        /// </summary>
        public float PinchDownThreshold = 0.72f;
        public float PinchUpThreshold = 0.44f;
        /// <summary>
        /// Rate per second for the exponential pose filter; with 26 at 72 fps (dt about 0.0139)
        /// each frame moves about 30% of the way toward the raw pose.
        /// </summary>
        public float Smoothing = 26f;

        /// <summary>
        /// Written only by SetSyntheticHand; they stay default (untracked) until it is called for
        /// that side.
        /// </summary>
        public HandState SyntheticLeft { get; private set; }
        public HandState SyntheticRight { get; private set; }

        /// <summary>
        /// Children of the HandProxies object, created in BuildProxies and moved every frame by
        /// UpdateProxies; null until Initialize runs.
        /// </summary>
        private Transform _leftPointer, _rightPointer, _leftPalm, _rightPalm;
        private Transform _leftIndex, _rightIndex, _leftThumb, _rightThumb;
        private Transform _leftWrist, _rightWrist;
        private Transform[] _leftFingers = new Transform[5];
        private Transform[] _rightFingers = new Transform[5];
        /// <summary>
        /// Filter state for Smooth; the init flags are cleared when a hand stops tracking, so the
        /// next tracked frame snaps to the raw pose instead of easing from a stale one.
        /// </summary>
        private Vector3 _leftSmoothPos, _rightSmoothPos;
        private Quaternion _leftSmoothRot = Quaternion.identity, _rightSmoothRot = Quaternion.identity;
        private bool _leftSmoothInit, _rightSmoothInit;
        /// <summary>
        /// Velocity buffers, fed only with raw tracked poses.
        /// </summary>
        private readonly HandHistory _leftHistory = new HandHistory();
        private readonly HandHistory _rightHistory = new HandHistory();
        private bool _initialized;
        private GameObject _cursorRoot;

        /// <summary>
        /// Smoothed snapshots published once per Update; the next frame also uses them as the
        /// previous state for pinch hysteresis and edges.
        /// </summary>
        public HandState Left { get; private set; }
        public HandState Right { get; private set; }
        /// <summary>
        /// These flags are true only on the frame the action fired, because UpdateButtons rewrites
        /// them every Update.
        /// </summary>
        public bool SelectDown { get; private set; }
        public bool MenuDown { get; private set; }
        public bool BackDown { get; private set; }
        /// <summary>
        /// 0 when no preset was triggered this frame, otherwise 1 to 5.
        /// </summary>
        public int PresetGesture { get; private set; }
        public bool IsXRActive { get; private set; }
        public Camera HeadCamera { get; private set; }
        public Transform LeftPointer => _leftPointer;
        public Transform RightPointer => _rightPointer;
        public Transform LeftPalm => _leftPalm;
        public Transform RightPalm => _rightPalm;
        public Transform LeftIndexTip => _leftIndex;
        public Transform RightIndexTip => _rightIndex;
        public Transform LeftThumbTip => _leftThumb;
        public Transform RightThumbTip => _rightThumb;
        public Transform LeftWrist => _leftWrist;
        public Transform RightWrist => _rightWrist;
        /// <summary>
        /// Returns the internal array itself, whose five entries UpdateProxies spreads in a line
        /// across the index tip.
        /// </summary>
        public Transform[] LeftFingerTips => _leftFingers;
        public Transform[] RightFingerTips => _rightFingers;

        void Awake()
        {
            // With vSyncCount 0, Unity paces frames by targetFrameRate, capping the application at
            // 72 frames per second.
            Application.targetFrameRate = 72;
            QualitySettings.vSyncCount = 0;
        }

        /// <summary>
        /// XR needs a non-null rig and a present HMD, and even then ForceDesktopInput routes to the
        /// desktop simulator; each call builds a new proxy hierarchy through BuildProxies.
        /// </summary>
        public void Initialize(OVRCameraRig rig)
        {
            Rig = rig;
            _initialized = true;
            IsXRActive = rig != null && OVRManager.isHmdPresent;
            if (IsXRActive && !ForceDesktopInput)
            {
                // Camera.main is used only when the anchor is missing; an anchor without a Camera
                // leaves HeadCamera null, and Fallback then uses a fixed head position.
                HeadCamera = rig.centerEyeAnchor != null ? rig.centerEyeAnchor.GetComponent<Camera>() : Camera.main;
                EnsureHands();
            }
            else
            {
                EnsureDesktop();
            }
            BuildProxies();
        }

        /// <summary>
        /// Start runs after every Awake, so another component can call Initialize first with its
        /// own rig; otherwise the first OVRCameraRig in the scene is used, even if none exists and
        /// it is null.
        /// </summary>
        private void Start()
        {
            if (!_initialized)
            {
                Initialize(UnityEngine.Object.FindFirstObjectByType<OVRCameraRig>());
            }
        }

        /// <summary>
        /// Reuses a simulator already in the scene before adding one to this object, and creates a
        /// camera that looks slightly downward and ahead when none exists.
        /// </summary>
        private void EnsureDesktop()
        {
            if (Desktop == null) Desktop = UnityEngine.Object.FindFirstObjectByType<DesktopHandSimulator>();
            if (Desktop == null) Desktop = gameObject.AddComponent<DesktopHandSimulator>();
            if (HeadCamera == null) HeadCamera = Camera.main;
            if (HeadCamera == null)
            {
                var cam = new GameObject("DesktopCamera");
                // The tag lets later Camera.main lookups find this camera.
                cam.tag = "MainCamera";
                HeadCamera = cam.AddComponent<Camera>();
                cam.transform.position = new Vector3(0f, 1.45f, -0.55f);
                cam.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 1.08f, 0.35f) - cam.transform.position);
            }
        }

        private void EnsureHands()
        {
            if (LeftHand == null) LeftHand = CreateHandTracker(HandSide.Left);
            if (RightHand == null) RightHand = CreateHandTracker(HandSide.Right);
        }

        /// <summary>
        /// HandType is set by field name through reflection, so access level doesn't matter; if
        /// that throws, a warning is logged and the tracker keeps its default hand type.
        /// </summary>
        private OVRHand CreateHandTracker(HandSide side)
        {
            var go = new GameObject(side + "HandTracker");
            go.transform.SetParent(transform, false);
            var hand = go.AddComponent<OVRHand>();
            try
            {
                var field = typeof(OVRHand).GetField("HandType",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance);
                if (field != null) field.SetValue(hand, side == HandSide.Left ? OVRHand.Hand.HandLeft : OVRHand.Hand.HandRight);
            }
            catch (Exception e) { Debug.LogWarning("[HandInputService] Unable to set OVRHand.HandType: " + e.Message); }
            try
            {
                // Parenting the pointer pose under tracking space lets SampleOVR skip its own
                // tracking-space conversion; any exception here is ignored.
                if (Rig != null && Rig.trackingSpace != null && hand.PointerPose != null) hand.PointerPose.SetParent(Rig.trackingSpace, false);
            }
            catch (Exception) { }
            return hand;
        }

        /// <summary>
        /// Every proxy is an empty transform under one HandProxies root parented to this object,
        /// and only the two pointers get visible spheres.
        /// </summary>
        private void BuildProxies()
        {
            _cursorRoot = new GameObject("HandProxies");
            _cursorRoot.transform.SetParent(transform, false);
            _leftPointer = New("LeftPointer", _cursorRoot.transform);
            _rightPointer = New("RightPointer", _cursorRoot.transform);
            _leftPalm = New("LeftPalm", _cursorRoot.transform);
            _rightPalm = New("RightPalm", _cursorRoot.transform);
            _leftIndex = New("LeftIndexTip", _cursorRoot.transform);
            _rightIndex = New("RightIndexTip", _cursorRoot.transform);
            _leftThumb = New("LeftThumbTip", _cursorRoot.transform);
            _rightThumb = New("RightThumbTip", _cursorRoot.transform);
            _leftWrist = New("LeftWrist", _cursorRoot.transform);
            _rightWrist = New("RightWrist", _cursorRoot.transform);
            for (int i = 0; i < 5; i++)
            {
                _leftFingers[i] = New("LeftFinger" + i, _cursorRoot.transform);
                _rightFingers[i] = New("RightFinger" + i, _cursorRoot.transform);
            }
            if (ShowHandCursors)
            {
                CreateCursorVisual(_leftPointer, new Color(1f, 0.55f, 0.85f));
                CreateCursorVisual(_rightPointer, new Color(0.25f, 0.85f, 1f));
            }
        }

        /// <summary>
        /// Passing false to SetParent places the new object at the parent's local origin, not at
        /// the world origin.
        /// </summary>
        private static Transform New(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        /// <summary>
        /// A default sphere is 1 unit across, so the 0.012 scale gives a 1.2 cm marker; its
        /// collider is destroyed so physics queries don't hit it.
        /// </summary>
        private void CreateCursorVisual(Transform target, Color color)
        {
            var v = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            v.name = target.name + "_Visual";
            v.transform.SetParent(target, false);
            v.transform.localScale = Vector3.one * 0.012f;
            var col = v.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            v.GetComponent<Renderer>().material = MaterialLibrary.Get(color, 0.1f, 0.8f, color * 0.35f);
        }

        void Update()
        {
            // Keeps dt positive when Time.deltaTime is zero, as it is when timeScale is 0.
            float dt = Mathf.Max(0.0001f, Time.deltaTime);
            // Desktop mode applies when forced, when Initialize found no XR, or when the rig is
            // missing or no HMD is present this frame; the desktop branch creates the simulator if
            // Desktop is still null.
            bool desktop = Desktop != null && (ForceDesktopInput || !IsXRActive);
            desktop |= Rig == null || !OVRManager.isHmdPresent;

            HandState rawLeft, rawRight;
            // Synthetic states carry no pinch edges of their own, so WithEdges derives them from
            // last frame's published state.
            if (UseSyntheticHands)
            {
                rawLeft = WithEdges(SyntheticLeft.IsTracked ? SyntheticLeft : Fallback(HandSide.Left, Left), Left);
                rawRight = WithEdges(SyntheticRight.IsTracked ? SyntheticRight : Fallback(HandSide.Right, Right), Right);
            }
            else if (desktop)
            {
                if (Desktop == null) EnsureDesktop();
                // The simulator's states are used as they are, including their own pinch edges.
                rawLeft = Desktop.Left;
                rawRight = Desktop.Right;
            }
            else
            {
                // Recreates trackers when none exist, for example when Initialize chose desktop
                // because of ForceDesktopInput and F1 later switched back to XR.
                if (LeftHand == null || RightHand == null) EnsureHands();
                rawLeft = SampleOVR(HandSide.Left, LeftHand, _leftController, Left, dt);
                rawRight = SampleOVR(HandSide.Right, RightHand, _rightController, Right, dt);
            }
            // Any source can return an untracked hand, which is replaced by the neutral pose; its
            // PinchEnded comes from the last published state's IsPinching.
            if (!rawLeft.IsTracked) rawLeft = Fallback(HandSide.Left, Left);
            if (!rawRight.IsTracked) rawRight = Fallback(HandSide.Right, Right);

            // The history is pushed before velocity is read, so the estimate includes this frame's
            // raw, unsmoothed pose.
            UpdateHistory(rawLeft, rawRight, dt);
            if (_leftHistory.TryVelocity(Time.time, out var lv, out var lav)) { rawLeft.Velocity = lv; rawLeft.AngularVelocityDeg = lav; }
            if (_rightHistory.TryVelocity(Time.time, out var rv, out var rav)) { rawRight.Velocity = rv; rawRight.AngularVelocityDeg = rav; }

            // Smoothing runs after the velocity step, so Velocity reflects raw motion, while the
            // published pose and its derived points come from the filtered pointer.
            Left = Smooth(rawLeft, ref _leftSmoothPos, ref _leftSmoothRot, ref _leftSmoothInit, dt);
            Right = Smooth(rawRight, ref _rightSmoothPos, ref _rightSmoothRot, ref _rightSmoothInit, dt);

            // Proxies and buttons read the Left and Right just published, so they must run after
            // smoothing.
            UpdateProxies();
            UpdateButtons(desktop);
            UpdateDebugToggles();
        }

        /// <summary>
        /// Order of preference: optical hand tracking, then the same side's Touch controller, then
        /// the neutral fallback; previous is the last published state for that side.
        /// </summary>
        private HandState SampleOVR(HandSide side, OVRHand hand, OVRInput.Controller controller, HandState previous, float dt)
        {
            if (hand != null && hand.IsTracked && hand.IsDataValid)
            {
                var pointer = hand.PointerPose;
                if (pointer != null)
                {
                    Vector3 p = pointer.position;
                    Quaternion q = pointer.rotation;
                    // Position and rotation go through tracking space unless the pointer is
                    // already a child of it.
                    if (Rig != null && Rig.trackingSpace != null && pointer.parent != Rig.trackingSpace)
                    {
                        p = Rig.trackingSpace.TransformPoint(p);
                        q = Rig.trackingSpace.rotation * q;
                    }
                    float pinch = hand.GetFingerPinchStrength(OVRHand.HandFinger.Index);
                    // A reported pinch lifts strength to at least 1, so it passes both thresholds.
                    if (hand.GetFingerIsPinching(OVRHand.HandFinger.Index)) pinch = Mathf.Max(pinch, 1f);
                    // Example: when not pinching, 0.70 stays off and 0.80 turns on; while
                    // pinching, 0.50 stays on and 0.40 turns off, setting PinchEnded.
                    bool isPinching = previous.IsPinching ? pinch > PinchUpThreshold : pinch > PinchDownThreshold;
                    Vector3 f = q * Vector3.forward;
                    // Palm, tips and wrist are fixed offsets from the pointer pose (palm 4.5 cm
                    // back, index tip 2.5 cm ahead, wrist 9 cm back), and a HandScale of zero or
                    // less becomes 1.
                    return new HandState
                    {
                        IsTracked = true, IsController = false, IsPinching = isPinching,
                        PinchStarted = isPinching && !previous.IsPinching,
                        PinchEnded = !isPinching && previous.IsPinching,
                        PinchStrength = pinch, HandScale = hand.HandScale <= 0f ? 1f : hand.HandScale,
                        PointerPosition = p, PointerForward = f, PointerRotation = q,
                        PalmPosition = p - f * 0.045f, PalmNormal = q * Vector3.up, PalmRotation = q,
                        IndexTip = p + f * 0.025f, ThumbTip = p + q * new Vector3(0.022f, -0.012f, 0.012f),
                        Wrist = p - f * 0.09f, LastUpdateTime = Time.time
                    };
                }
            }
            // Runs only when hand tracking gave no usable pose for this side.
            if (OVRInput.IsControllerConnected(controller))
            {
                var p0 = OVRInput.GetLocalControllerPosition(controller);
                var q0 = OVRInput.GetLocalControllerRotation(controller);
                Vector3 p = p0; Quaternion q = q0;
                if (Rig != null && Rig.trackingSpace != null)
                {
                    p = Rig.trackingSpace.TransformPoint(p0);
                    q = Rig.trackingSpace.rotation * q0;
                }
                float trigger = OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, controller);
                float grip = OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, controller);
                // Either axis above 0.62 starts a pinch, which then holds while either axis stays
                // above 0.30.
                bool pinch = previous.IsPinching ? (grip > 0.30f || trigger > 0.30f) : (grip > 0.62f || trigger > 0.62f);
                Vector3 f = q * Vector3.forward;
                return new HandState
                {
                    IsTracked = true, IsController = true, IsPinching = pinch,
                    PinchStarted = pinch && !previous.IsPinching,
                    PinchEnded = !pinch && previous.IsPinching,
                    PinchStrength = Mathf.Max(grip, trigger), HandScale = 1f,
                    PointerPosition = p, PointerForward = f, PointerRotation = q,
                    PalmPosition = p, PalmNormal = q * Vector3.up, PalmRotation = q,
                    IndexTip = p + f * 0.022f, ThumbTip = p + q * new Vector3(0.018f, -0.012f, 0.010f),
                    Wrist = p - f * 0.07f, LastUpdateTime = Time.time
                };
            }
            return Fallback(side, previous);
        }

        /// <summary>
        /// The neutral pose sits 45 cm ahead, 18 cm below and 16 cm to the side of the head in head
        /// space; with no camera the head is at (0, 1.45, 0) facing +Z, which puts the right hand
        /// at (0.16, 1.27, 0.45).
        /// </summary>
        private HandState Fallback(HandSide side, HandState previous)
        {
            Vector3 head = HeadCamera != null ? HeadCamera.transform.position : new Vector3(0f, 1.45f, 0f);
            Quaternion hq = HeadCamera != null ? HeadCamera.transform.rotation : Quaternion.identity;
            Vector3 offset = (side == HandSide.Left ? -1f : 1f) * 0.16f * (hq * Vector3.right);
            var neutral = HandState.Neutral(head + hq * (Vector3.forward * 0.45f + Vector3.down * 0.18f) + offset, hq);
            neutral.PinchStarted = false;
            // A hand whose passed state was pinching still reports the release on the frame it is
            // lost.
            neutral.PinchEnded = previous.IsPinching;
            return neutral;
        }

        /// <summary>Supplies a deterministic hand frame, used while UseSyntheticHands is set.</summary>
        public void SetSyntheticHand(HandSide side, Vector3 position, Quaternion rotation, bool pinching)
        {
            // Uses the same offsets as the hand path; PinchStarted and PinchEnded stay false here
            // because Update fills them, and the pose stays in effect until the next call for that
            // side.
            Vector3 f = rotation * Vector3.forward;
            var s = new HandState
            {
                IsTracked = true, IsController = false, IsPinching = pinching,
                PinchStrength = pinching ? 1f : 0f, HandScale = 1f,
                PointerPosition = position, PointerForward = f, PointerRotation = rotation,
                PalmPosition = position - f * 0.045f, PalmNormal = rotation * Vector3.up, PalmRotation = rotation,
                IndexTip = position + f * 0.025f, ThumbTip = position + rotation * new Vector3(0.022f, -0.012f, 0.012f),
                Wrist = position - f * 0.09f, LastUpdateTime = Time.time
            };
            if (side == HandSide.Left) SyntheticLeft = s; else SyntheticRight = s;
        }

        /// <summary>
        /// Only synthetic input goes through this; an edge is set when IsPinching differs from the
        /// previous published state.
        /// </summary>
        private static HandState WithEdges(HandState raw, HandState previous)
        {
            raw.PinchStarted = raw.IsPinching && !previous.IsPinching;
            raw.PinchEnded = !raw.IsPinching && previous.IsPinching;
            return raw;
        }

        /// <summary>
        /// Only tracked poses enter the history, so fallback poses never affect the velocity
        /// estimate.
        /// </summary>
        private void UpdateHistory(HandState left, HandState right, float dt)
        {
            if (left.IsTracked) _leftHistory.Push(left.PointerPosition, left.PointerRotation);
            if (right.IsTracked) _rightHistory.Push(right.PointerPosition, right.PointerRotation);
        }

        /// <summary>
        /// The first tracked frame snaps to the raw pose; later frames blend by t = 1 -
        /// e^(-Smoothing·dt), which gives the same settling per second at any frame rate.
        /// </summary>
        private HandState Smooth(HandState raw, ref Vector3 pos, ref Quaternion rot, ref bool init, float dt)
        {
            if (!raw.IsTracked) { init = false; return raw; }
            float t = 1f - Mathf.Exp(-Smoothing * dt);
            if (!init) { pos = raw.PointerPosition; rot = raw.PointerRotation; init = true; }
            else { pos = Vector3.Lerp(pos, raw.PointerPosition, t); rot = Quaternion.Slerp(rot, raw.PointerRotation, t); }
            // Every point derived from the pointer is rebuilt from the filtered pose, so palm,
            // tips and wrist stay rigidly attached to it.
            raw.PointerPosition = pos; raw.PointerRotation = rot; raw.PointerForward = rot * Vector3.forward;
            raw.PalmPosition = pos - raw.PointerForward * 0.045f; raw.PalmRotation = rot; raw.PalmNormal = rot * Vector3.up;
            raw.IndexTip = pos + raw.PointerForward * 0.025f; raw.ThumbTip = pos + rot * new Vector3(0.022f, -0.012f, 0.012f);
            raw.Wrist = pos - raw.PointerForward * 0.09f;
            return raw;
        }

        private void UpdateProxies()
        {
            Apply(_leftPointer, Left, Left.PointerPosition, Left.PointerRotation);
            Apply(_rightPointer, Right, Right.PointerPosition, Right.PointerRotation);
            Apply(_leftPalm, Left, Left.PalmPosition, Left.PalmRotation);
            Apply(_rightPalm, Right, Right.PalmPosition, Right.PalmRotation);
            Apply(_leftIndex, Left, Left.IndexTip, Left.PointerRotation);
            Apply(_rightIndex, Right, Right.IndexTip, Right.PointerRotation);
            Apply(_leftThumb, Left, Left.ThumbTip, Left.PointerRotation);
            Apply(_rightThumb, Right, Right.ThumbTip, Right.PointerRotation);
            Apply(_leftWrist, Left, Left.Wrist, Left.PointerRotation);
            Apply(_rightWrist, Right, Right.Wrist, Right.PointerRotation);
            for (int i = 0; i < 5; i++)
            {
                // Finger i sits (i - 2) × 1.2 cm sideways of the index tip (-2.4, -1.2, 0, 1.2 and
                // 2.4 cm), and finger 0 is also raised 5 mm.
                float offset = (i - 2) * 0.012f;
                Vector3 lp = Left.IndexTip + Left.PointerRotation * new Vector3(offset, i == 0 ? 0.005f : 0f, 0f);
                Vector3 rp = Right.IndexTip + Right.PointerRotation * new Vector3(offset, i == 0 ? 0.005f : 0f, 0f);
                Apply(_leftFingers[i], Left, lp, Left.PointerRotation);
                Apply(_rightFingers[i], Right, rp, Right.PointerRotation);
            }
        }

        /// <summary>
        /// Skips null targets, as happens before BuildProxies has run.
        /// </summary>
        private static void Apply(Transform t, HandState s, Vector3 pos, Quaternion rot)
        {
            if (t == null) return;
            t.position = pos;
            t.rotation = rot;
        }

        /// <summary>
        /// The base flags come from the simulator in desktop mode, otherwise from pinch starts and
        /// OVR presses on the active controller; keyboard keys are then added on top of either.
        /// </summary>
        private void UpdateButtons(bool desktop)
        {
            bool select = false, menu = false, back = false;
            int preset = 0;
            if (desktop && Desktop != null)
            {
                select = Desktop.SelectDown; menu = Desktop.MenuDown; back = Desktop.BackDown; preset = Desktop.PresetGesture;
            }
            else
            {
                select = Left.PinchStarted || Right.PinchStarted || OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active) || OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.Active);
                menu = OVRInput.GetDown(OVRInput.Button.Start, OVRInput.Controller.Active);
                back = OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.Active);
            }
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)) select = true;
            if (Input.GetKeyDown(KeyCode.M) || Input.GetKeyDown(KeyCode.Tab)) menu = true;
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace)) back = true;
            // A later check overrides an earlier one, so pressing 2 and 5 in the same frame yields
            // 5.
            if (Input.GetKeyDown(KeyCode.Alpha1)) preset = 1;
            if (Input.GetKeyDown(KeyCode.Alpha2)) preset = 2;
            if (Input.GetKeyDown(KeyCode.Alpha3)) preset = 3;
            if (Input.GetKeyDown(KeyCode.Alpha4)) preset = 4;
            if (Input.GetKeyDown(KeyCode.Alpha5)) preset = 5;
            SelectDown = select; MenuDown = menu; BackDown = back; PresetGesture = preset;
            if (Input.GetKeyDown(KeyCode.F12)) Screenshot.Capture("manual");
        }

        private void UpdateDebugToggles()
        {
            // F1 enters desktop mode only while XR is active and leaves it only when forced; with
            // XR inactive, Update stays in desktop mode either way.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                if (!ForceDesktopInput && IsXRActive) { ForceDesktopInput = true; EnsureDesktop(); Debug.Log("[HandInputService] Input backend: desktop simulation"); }
                else if (ForceDesktopInput) { ForceDesktopInput = false; Debug.Log("[HandInputService] Input backend: XR (or fallback)"); }
            }
            if (Input.GetKeyDown(KeyCode.F2)) { ShowHandCursors = !ShowHandCursors; SetCursorVisuals(ShowHandCursors); }
        }

        /// <summary>
        /// Finds the spheres by the name CreateCursorVisual gave them; when ShowHandCursors was off
        /// at BuildProxies no sphere exists, and F2 only flips the flag.
        /// </summary>
        private void SetCursorVisuals(bool visible)
        {
            if (_leftPointer != null) { var v = _leftPointer.Find(_leftPointer.name + "_Visual"); if (v != null) v.gameObject.SetActive(visible); }
            if (_rightPointer != null) { var v = _rightPointer.Find(_rightPointer.name + "_Visual"); if (v != null) v.gameObject.SetActive(visible); }
        }

        /// <summary>
        /// Does nothing without XR or a connected Touch controller; the clamped amplitude is passed
        /// for both the frequency and the amplitude argument.
        /// </summary>
        public void Haptic(HandSide side, float amplitude, float seconds)
        {
            if (!IsXRActive) return;
            var c = side == HandSide.Left ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch;
            if (OVRInput.IsControllerConnected(c)) OVRInput.SetControllerVibration(Mathf.Clamp01(amplitude), Mathf.Clamp01(amplitude), c);
        }

        /// <summary>Right hand is the primary UI ray; left falls back when only it tracks.</summary>
        public Ray PreferredRay()
        {
            // Falls from the right hand to the left, then to a ray along the head camera's
            // forward, or from the origin along +Z when there is no camera.
            if (Right.IsTracked && Right.PinchStrength >= 0f) return Right.PointerRay;
            if (Left.IsTracked) return Left.PointerRay;
            return new Ray(HeadCamera != null ? HeadCamera.transform.position : Vector3.zero,
                           HeadCamera != null ? HeadCamera.transform.forward : Vector3.forward);
        }

        public HandState GetHand(HandSide side) => side == HandSide.Left ? Left : Right;
        /// <summary>
        /// Controllers SampleOVR falls back to when hand tracking has no pose.
        /// </summary>
        private readonly OVRInput.Controller _leftController = OVRInput.Controller.LTouch;
        private readonly OVRInput.Controller _rightController = OVRInput.Controller.RTouch;
    }

    /// <summary>Per-frame hand pose and pinch state read by UI code.</summary>
    public struct HandState
    {
        public bool IsTracked;
        public bool IsController;
        public bool IsPinching;
        public bool PinchStarted;
        public bool PinchEnded;
        public float PinchStrength;
        public float HandScale;
        public Vector3 PointerPosition;
        public Vector3 PointerForward;
        public Quaternion PointerRotation;
        public Vector3 PalmPosition;
        public Vector3 PalmNormal;
        public Quaternion PalmRotation;
        public Vector3 IndexTip;
        public Vector3 ThumbTip;
        public Vector3 Wrist;
        public float LastUpdateTime;
        /// <summary>
        /// Rejects a default-constructed state, whose all-zero quaternion fails both the x and w
        /// checks.
        /// </summary>
        public bool IsValid => IsTracked && (PointerRotation.x != 0f || PointerRotation.w != 0f);
        /// <summary>
        /// Uses +Z when forward is near zero, as it is in a default state.
        /// </summary>
        public Ray PointerRay => new Ray(PointerPosition, PointerForward.sqrMagnitude > 1e-6f ? PointerForward.normalized : Vector3.forward);
        /// <summary>
        /// Update fills this from HandHistory; it stays zero until that side has two tracked
        /// samples.
        /// </summary>
        public Vector3 Velocity { get; set; }
        public Vector3 AngularVelocityDeg { get; set; }

        /// <summary>
        /// Untracked placeholder with every point at the given position and no pinch edges set.
        /// </summary>
        public static HandState Neutral(Vector3 position, Quaternion rotation)
        {
            return new HandState
            {
                IsTracked = false, IsController = false, IsPinching = false, PinchStrength = 0f, HandScale = 1f,
                PointerPosition = position, PointerForward = rotation * Vector3.forward, PointerRotation = rotation,
                PalmPosition = position, PalmNormal = rotation * Vector3.up, PalmRotation = rotation,
                IndexTip = position, ThumbTip = position, Wrist = position, LastUpdateTime = Time.time
            };
        }
    }
}
