/*
 * Runs one mini-game at a time for the hub. Launch only records the request as a GameLaunchContext
 * and sets IsConverting; the host's next Update builds it: the board under a new root at the
 * requested pose and size, GrabInteractable and RigDrivenPropGuard on the prop, the rig bound and
 * its parts clamped, the session, a GameExit button beside the board and the game's music.
 * LastReport is set before Session, and Launched carries the report; a failed bind drops the board
 * and leaves the host idle. While a game runs Update picks the GameExit button with the hands' rays
 * as the menu does; Menu pauses and Back exits. Exit leaves the host idle and raises Exited at once;
 * the board is destroyed at the end of the frame.
 */
using System;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Builds, binds and runs the chosen mini-game, then tears it down on exit.
    /// </summary>
    [DefaultExecutionOrder(50)]
    public sealed class MiniGameHost : MonoBehaviour
    {
        /// <summary>
        /// Null until a launch has built its board; set after LastReport, so a caller polling it
        /// finds the report ready.
        /// </summary>
        public MiniGameSession Session { get; private set; }
        public LaunchReport LastReport { get; private set; }
        public bool InGame => Session != null;
        /// <summary>
        /// True from Launch until the host's next Update builds the board or Exit cancels it.
        /// </summary>
        public bool IsConverting { get; private set; }

        public event Action Exited;
        public event Action<LaunchReport> Launched;

        private HandInputService _input;
        private GameLaunchContext _pending;
        private GameObject _root;
        private WorldButton _exit;
        /// <summary>
        /// Set on press and at launch, cleared once select is released, so one pinch presses once.
        /// </summary>
        private bool _selectLatch;

        /// <summary>
        /// The hub passes its own transform for both; it hides and shows its own menu, so the host
        /// keeps only the input.
        /// </summary>
        public void Initialize(HandInputService input, Transform hub, Transform menu)
        {
            _input = input;
        }

        /// <summary>
        /// Ignored while a game runs or another launch is pending. The board's size is the shape's
        /// and the real object's blend, held within the game's size range.
        /// </summary>
        public void Launch(GameDefinition game, ShapeSignature shape, RealObjectProfile realObject, Vector3 position, Quaternion rotation)
        {
            if (IsConverting || InGame) return;
            _pending = new GameLaunchContext
            {
                Game = game,
                Shape = shape,
                Object = realObject,
                Position = position,
                Rotation = rotation,
                SizeMeters = Mathf.Clamp(GameMatchmaker.PhysicalSizeMeters(shape, realObject),
                    game.MinSizeMm / 1000f, game.MaxSizeMm / 1000f)
            };
            IsConverting = true;
        }

        private void Update()
        {
            if (IsConverting)
            {
                Build();
                return;
            }
            if (!InGame) return;

            // Either hand's pointer ray picks the exit button; a fresh select presses it.
            bool hover = _exit.Raycast(_input.Left.PointerRay, out _) || _exit.Raycast(_input.Right.PointerRay, out _);
            _exit.SetHover(hover);
            if (hover && _input.SelectDown && !_selectLatch)
            {
                _selectLatch = true;
                _exit.Press();
                return;
            }
            if (!_input.SelectDown) _selectLatch = false;
            if (_input.MenuDown) Session.TogglePause();
            if (_input.BackDown) Exit();
        }

        private void Build()
        {
            IsConverting = false;
            GameLaunchContext c = _pending;
            var report = new LaunchReport { Slug = c.Game.Slug, RigType = c.Game.RigTypeName, SizeMeters = c.SizeMeters };

            // The root stays inactive until the rig is bound, so each rig's Awake sees its bound fields.
            _root = new GameObject("MiniGame_" + c.Game.Slug);
            _root.SetActive(false);
            _root.transform.SetParent(transform, false);
            _root.transform.SetPositionAndRotation(c.Position, c.Rotation);
            BuiltMiniGame built = MiniGameVisualBuilder.Build(c.Game, _root.transform, c.SizeMeters);

            // The grab is set up before the session, which reads it back and sets its home pose.
            GameObject prop = built.Prop.gameObject;
            var body = prop.GetComponent<Rigidbody>();
            var grab = prop.AddComponent<GrabInteractable>();
            grab.Setup(_input, body);
            var guard = prop.AddComponent<RigDrivenPropGuard>();
            guard.Grab = grab;
            guard.Body = body;

            RigBindResult bind = RigBinder.Bind(_root, built, c.Game, _input);
            report.Success = bind.Success;
            report.BoundTransforms = bind.BoundTransforms;
            report.Error = bind.Error;
            if (!bind.Success)
            {
                Destroy(_root);
                _root = null;
                LastReport = report;
                Debug.LogWarning("[MiniGameHost] Launch of " + c.Game.Slug + " failed: " + report.Error);
                Launched?.Invoke(report);
                return;
            }
            _root.SetActive(true);

            // Rig parts are held inside the seated play space the stress run judges.
            _root.AddComponent<RigPartClamp>().Init(_root.transform, bind.Parts, Mathf.Max(0.32f, c.SizeMeters * 0.5f + 0.18f));
            var session = _root.AddComponent<MiniGameSession>();
            session.Setup(c.Game, built, _input);

            // Beside the board on the right, clear of the prop and its grab radius.
            _exit = WorldButton.Create("GameExit", _root.transform, "EXIT",
                new Vector3(Mathf.Max(0.2f, c.SizeMeters * 0.5f + 0.08f), 0.05f, 0f), Quaternion.identity,
                new Vector2(0.1f, 0.035f), new Color32(70, 46, 52, 255), new Color32(255, 128, 116, 255), 0.01f);
            _exit.Clicked = Exit;
            _selectLatch = true;
            MusicDirector.Instance?.PlayGame(c.Game);

            LastReport = report;
            Session = session;
            Launched?.Invoke(report);
        }

        /// <summary>
        /// The host is idle and Exited raised when this returns; the board and its session are
        /// destroyed at the end of the frame.
        /// A pending launch is cancelled; when idle this does nothing and raises nothing.
        /// </summary>
        public void Exit()
        {
            if (!IsConverting && !InGame) return;
            IsConverting = false;
            if (_root != null) Destroy(_root);
            _root = null;
            _exit = null;
            Session = null;
            Exited?.Invoke();
        }

        /// <summary>
        /// Exit for teardown paths that must not fail: a throwing Exited listener is swallowed.
        /// </summary>
        public void EmergencyCleanup()
        {
            try { Exit(); }
            catch (Exception) { }
        }
    }
}
