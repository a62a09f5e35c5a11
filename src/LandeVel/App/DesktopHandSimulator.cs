/*
 * Turns mouse and keyboard input into simulated hand-tracking state once per frame. Update runs
 * view movement first, then hand placement, then buttons, and that order matters because select
 * reads the pinch edges that HandleHands has just computed. Each frame, both HandState values are
 * rebuilt from smoothed targets and from the previous frame's state, so a pinch start or end is
 * found by comparing consecutive frames. Two small spheres mirror each hand's pointer so the hands
 * can be seen.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// A negative execution order runs this Update before scripts with the default order 0, so
    /// those scripts read this frame's hand and button values.
    /// </summary>
    [DefaultExecutionOrder(-250)]
    public sealed class DesktopHandSimulator : MonoBehaviour
    {
        public HandState Left { get; private set; }
        public HandState Right { get; private set; }

        public bool SelectDown { get; private set; }
        public bool MenuDown { get; private set; }
        public bool BackDown { get; private set; }
        /// <summary>
        /// Zero when no number key went down this frame, otherwise 1 to 5; if several keys go down
        /// together, the highest wins because later checks overwrite earlier ones.
        /// </summary>
        public int PresetGesture { get; private set; }

        public bool EnableMouseLook = true;
        public float HandDistance = 0.55f;
        /// <summary>
        /// Rate of the exponential smoothing in HandleHands: with 18 at 60 fps, exp(-0.3) is about
        /// 0.74, so roughly 26% of the remaining gap closes each frame, and the result does not
        /// depend on frame rate.
        /// </summary>
        public float HandStiffness = 18f;

        private Camera _camera;
        private Vector3 _rightTarget;
        private Vector3 _leftTarget;
        private bool _prevRightPinch;
        private bool _prevLeftPinch;
        /// <summary>
        /// Holds the camera's Euler angles, with x as pitch and y as yaw; z is ignored when the
        /// rotation is rebuilt.
        /// </summary>
        private Vector3 _camYawPitch;

        private Transform _rightVisual;
        private Transform _leftVisual;

        private void Start()
        {
            _camera = Camera.main;
            // Without a main camera, one is created and tagged so that Camera.main finds it on
            // later frames.
            if (_camera == null)
            {
                var go = new GameObject("DesktopCamera");
                _camera = go.AddComponent<Camera>();
                go.tag = "MainCamera";
                go.transform.position = new Vector3(0f, 1.45f, -0.55f);
                go.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 1.08f, 0.35f) - go.transform.position);
            }

            // Seeding from the current angles keeps the first mouse-look drag from snapping the
            // view.
            _camYawPitch = _camera.transform.eulerAngles;
            _rightTarget = _camera.transform.position + _camera.transform.forward * HandDistance;
            // Both hands start at the same point ahead of the camera, and smoothing then eases the
            // left hand out to its side position.
            _leftTarget = _rightTarget;

            _rightVisual = CreateCursor("DesktopRightHand", new Color(0.25f, 0.85f, 1f));
            _leftVisual = CreateCursor("DesktopLeftHand", new Color(1f, 0.55f, 0.85f));
        }

        private Transform CreateCursor(string name, Color color)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = name;
            go.transform.localScale = Vector3.one * 0.018f;
            var collider = go.GetComponent<Collider>();
            // Removing the collider keeps the cursor spheres out of physics contacts and queries.
            if (collider != null) Destroy(collider);
            go.GetComponent<Renderer>().material = MaterialLibrary.Get(color, 0.1f, 0.7f, color * 0.4f);
            return go.transform;
        }

        private void Update()
        {
            // Reacquires the camera if the one cached in Start has been destroyed, and skips the
            // frame if none exists.
            if (_camera == null) _camera = Camera.main;
            if (_camera == null) return;

            HandleLook();
            HandleHands();
            HandleButtons();
        }

        private void HandleLook()
        {
            if (!EnableMouseLook) return;

            // The view rotates only while the middle button is held, by 2 degrees per unit of
            // mouse axis.
            if (Input.GetMouseButton(2))
            {
                _camYawPitch.x -= Input.GetAxis("Mouse Y") * 2.0f;
                _camYawPitch.y += Input.GetAxis("Mouse X") * 2.0f;
                _camera.transform.rotation = Quaternion.Euler(_camYawPitch.x, _camYawPitch.y, 0f);
            }

            var move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move += _camera.transform.forward;
            if (Input.GetKey(KeyCode.S)) move -= _camera.transform.forward;
            if (Input.GetKey(KeyCode.D)) move += _camera.transform.right;
            if (Input.GetKey(KeyCode.A)) move -= _camera.transform.right;
            if (Input.GetKey(KeyCode.E)) move += Vector3.up;
            if (Input.GetKey(KeyCode.Q)) move -= Vector3.up;

            // Opposite keys cancel out to zero movement. Normalising keeps diagonal movement at
            // 0.5 units per second, the same as straight movement.
            if (move.sqrMagnitude > 0f)
                _camera.transform.position += move.normalized * (0.5f * Time.deltaTime);
        }

        private void HandleHands()
        {
            var ray = _camera.ScreenPointToRay(Input.mousePosition);
            bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            // Right hand follows mouse ray at hand distance from the camera
            var rightTarget = _camera.transform.position + ray.direction * HandDistance;

            // Left hand is held to the side by default, follows mouse with offset while shift is held
            var leftTarget = _camera.transform.position + _camera.transform.forward * HandDistance
                             - _camera.transform.right * 0.16f - _camera.transform.up * 0.08f;
            if (shiftHeld)
            {
                // While shift is held, the left target sits 0.12 units to the right of the right
                // hand's unsmoothed target.
                leftTarget = rightTarget + _camera.transform.right * 0.12f;
            }

            _rightTarget = Vector3.Lerp(_rightTarget, rightTarget, 1f - Mathf.Exp(-HandStiffness * Time.deltaTime));
            _leftTarget = Vector3.Lerp(_leftTarget, leftTarget, 1f - Mathf.Exp(-HandStiffness * Time.deltaTime));

            // Pinch: left click = right-hand pinch, right click = left-hand pinch
            bool rightPinch = Input.GetMouseButton(0);
            bool leftPinch = Input.GetMouseButton(1);

            // Each hand faces away from the camera, with the camera's up vector as its up, so it
            // rolls with the view.
            var rightRot = Quaternion.LookRotation((_rightTarget - _camera.transform.position).normalized, _camera.transform.up);
            var leftRot = Quaternion.LookRotation((_leftTarget - _camera.transform.position).normalized, _camera.transform.up);

            // The previous states are captured before they are overwritten, because MakeState
            // needs them to detect pinch edges.
            var prevRight = Right;
            var prevLeft = Left;
            Right = MakeState(_rightTarget, rightRot, rightPinch, prevRight);
            Left = MakeState(_leftTarget, leftRot, leftPinch, prevLeft);

            if (_rightVisual != null)
            {
                _rightVisual.position = Right.PointerPosition;
                _rightVisual.rotation = Right.PointerRotation;
                // The sphere shrinks from 0.018 to 0.012 while pinching as visual feedback.
                _rightVisual.localScale = Vector3.one * (Right.IsPinching ? 0.012f : 0.018f);
            }
            if (_leftVisual != null)
            {
                _leftVisual.position = Left.PointerPosition;
                _leftVisual.rotation = Left.PointerRotation;
                _leftVisual.localScale = Vector3.one * (Left.IsPinching ? 0.012f : 0.018f);
            }
        }

        /// <summary>
        /// All hand points are derived from the pointer position along the hand's own forward axis.
        /// The palm is 0.04 behind, the index tip 0.02 ahead and the wrist 0.1 behind, and the
        /// thumb tip is offset 0.02 right and 0.01 forward. Pinch strength is only ever 0 or 1.
        /// PinchStarted is true for exactly one frame, the one where pinching becomes true after a
        /// frame without it.
        /// </summary>
        private HandState MakeState(Vector3 pos, Quaternion rot, bool pinching, HandState previous)
        {
            var fwd = rot * Vector3.forward;
            return new HandState
            {
                IsTracked = true,
                IsController = false,
                IsPinching = pinching,
                PinchStarted = pinching && !previous.IsPinching,
                PinchEnded = !pinching && previous.IsPinching,
                PinchStrength = pinching ? 1f : 0f,
                HandScale = 1f,
                PointerPosition = pos,
                PointerForward = fwd,
                PointerRotation = rot,
                PalmPosition = pos - fwd * 0.04f,
                PalmNormal = rot * Vector3.up,
                PalmRotation = rot,
                IndexTip = pos + fwd * 0.02f,
                ThumbTip = pos + rot * new Vector3(0.02f, 0f, 0.01f),
                Wrist = pos - fwd * 0.1f,
                LastUpdateTime = Time.time
            };
        }

        private void HandleButtons()
        {
            // These flags hold only for the frame in which the key went down. A pinch start on
            // either hand also counts as select.
            SelectDown = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)
                         || Right.PinchStarted || Left.PinchStarted;
            MenuDown = Input.GetKeyDown(KeyCode.M) || Input.GetKeyDown(KeyCode.Tab);
            BackDown = Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace);

            PresetGesture = 0;
            if (Input.GetKeyDown(KeyCode.Alpha1)) PresetGesture = 1;
            if (Input.GetKeyDown(KeyCode.Alpha2)) PresetGesture = 2;
            if (Input.GetKeyDown(KeyCode.Alpha3)) PresetGesture = 3;
            if (Input.GetKeyDown(KeyCode.Alpha4)) PresetGesture = 4;
            if (Input.GetKeyDown(KeyCode.Alpha5)) PresetGesture = 5;
        }

        /// <summary>
        /// Externally driven state.
        /// </summary>
        public void ForceStates(HandState left, HandState right)
        {
            // Forced values last only until the next Update, when HandleHands rebuilds both hands
            // from the mouse. They still act as the previous state for that frame, so a forced
            // pinch with no mouse button held produces PinchEnded.
            Left = left;
            Right = right;
        }
    }
}
