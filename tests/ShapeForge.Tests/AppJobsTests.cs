/*
 * One test per job of the app itself, run through the program as it joins itself: the app booted by
 * the harness, buttons picked with the synthetic right hand's ray and selected with Return (the
 * menu's and the host's GameExit), the welcome card's ENTER clicked and strokes drawn with the
 * mouse, keys pressed through the engine. Then the rule and branch faults those jobs rest on: a
 * thrown prop that lands, the stir readout, and the host's cancelled, failed and emergency exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LandeVel.App;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ShapeForge.Tests
{
    /// <summary>
    /// The class joins the "Engine" collection, and the assembly turns off test parallelisation.
    /// Each test here runs alone against the static engine that App.Start resets.
    /// </summary>
    [Collection("Engine")]
    public sealed class AppJobsTests
    {
        /// <summary>
        /// Returns every live object of the type in no set order. The lookups below take the first
        /// match with LINQ's First, which throws InvalidOperationException when nothing matches.
        /// </summary>
        static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
        static WorldButton Button(string id) => All<WorldButton>().First(b => b.Id == id);
        static string Label(string name) => All<WorldLabel>().First(l => l.name == name).Text;
        /// <summary>
        /// Reads the first WorldLabel under the button, counting inactive children too because of
        /// the true argument.
        /// </summary>
        static string Caption(string id) => Button(id).GetComponentsInChildren<WorldLabel>(true)[0].Text;
        /// <summary>Sets a command-line flag as AppBootstrap.ParseArgs would.</summary>
        static void Flag(string name, bool on) => typeof(AppBootstrap).GetProperty(name).SetValue(null, on);

        /// <summary>Aims the synthetic right hand's ray at a point from 0.3 m on the camera's side.</summary>
        static void Aim(App app, Vector3 target)
        {
            // MoveTowards stops at the camera rather than passing it. So the ray starts 0.3 m
            // short of the target, or at the camera when the camera is nearer than that.
            Vector3 from = Vector3.MoveTowards(target, Camera.main.transform.position, 0.3f);
            app.Hand(HandSide.Right, from, Quaternion.LookRotation(target - from));
            // Steps 20 frames, about 0.28 s at 72 frames per second, after the synthetic hand is
            // placed and before any key is pressed.
            app.Step(20);
        }

        /// <summary>Picks a button with the ray once its entrance is over and selects it with Return.</summary>
        static void Click(App app, string id)
        {
            // Waits 0.8 s, which is CeilToInt(0.8 × 72) = 58 frames, before aiming at the button.
            app.Seconds(0.8f);
            Aim(app, Button(id).transform.position);
            // Return selects whatever the ray is on, so Click depends on Aim having left the
            // synthetic right hand pointing at the button.
            Engine.PressKey(KeyCode.Return);
            app.Step(2);
        }

        /// <summary>Puts the mouse on a world point: the stand-in's screen is 1920 x 1080 pixels under the camera's vertical field of view.</summary>
        static void MouseAt(Vector3 p)
        {
            Transform cam = Camera.main.transform;
            // Puts the point in camera space, so d.z is its depth along the view. The point must
            // lie in front of the camera, with d.z positive.
            Vector3 d = Quaternion.Inverse(cam.rotation) * (p - cam.position);
            float tan = Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Divides by depth and by the half-view tangent, times 16/9 for x, to get a coordinate
            // from -1 to 1 on each axis, then maps it to pixels. A point straight ahead lands at
            // (960, 540). A point whose d.y/d.z equals the tangent lands on the top row, y = (1 +
            // 1) × 540 = 1080.
            Engine.SetMousePosition((d.x / d.z / (tan * 16f / 9f) + 1f) * 960f, (d.y / d.z / tan + 1f) * 540f);
        }

        /// <summary>Traces a circle of the radius around the Forge Orb with the left mouse button held.</summary>
        static void Stroke(App app, float radius, int frames)
        {
            // Turns the synthetic hands off so the stroke is drawn with the mouse.
            app.Hands.UseSyntheticHands = false;
            Transform cam = Camera.main.transform;
            Vector3 orb = app.Hub.ForgeOrb.position;
            // For the 30 frames with i below zero, the angle stays 0, so the cursor rests on the
            // circle's start before the button goes down at i = 0. After that the angle grows 0.1
            // rad a frame. With 80 frames the stroke ends at 7.9 rad, about 1.26 turns. With 5
            // frames it ends at 0.4 rad, an arc of about 23 degrees.
            for (int i = -30; i < frames; i++)
            {
                float a = Mathf.Max(0, i) * 0.1f;
                // The circle lies in the camera's right/up plane through the orb, so on screen it
                // appears as a circle around the orb.
                MouseAt(orb + (cam.right * Mathf.Cos(a) + cam.up * Mathf.Sin(a)) * radius);
                if (i == 0) Engine.SetMouseButton(0, true);
                app.Step();
            }
            // Releases the button after the last point and steps two frames so the stroke's
            // release is handled.
            Engine.SetMouseButton(0, false);
            app.Step(2);
        }

        /// <summary>Plays the session's objective by its own rule with the synthetic right hand.</summary>
        static void Play(App app, MiniGameSession s, float seconds)
        {
            Transform prop = s.Built.Prop, root = s.Built.Root.transform;
            float size = s.Built.SizeMeters;
            Vector3 start = prop.position, hand = start;
            // Stops after the given seconds or as soon as the session is no longer playing. At one
            // frame per step, 4 s is about 288 frames.
            for (float t = 0f; t < seconds && s.IsPlaying; t += App.Frame)
            {
                Vector3 p = prop.position;
                Quaternion rot = Quaternion.identity;
                // The hand rests unpinched on the prop for the first 0.3 s and pinches from then
                // on, unless a case below overrides the pinch.
                bool pinch = t > 0.3f;
                switch (s.Game.Objective)
                {
                    // Yaws the hand on the prop at 600 degrees per second.
                    case MiniGameObjective.Spin: hand = p; rot = Quaternion.Euler(0f, t * 600f, 0f); break;
                    // Rolls the hand from 0 degrees at t = 0.3 s, where t × 200 - 60 first reaches
                    // 0, up to the 110 degree cap at t = 0.85 s.
                    case MiniGameObjective.Pour: hand = p; rot = Quaternion.Euler(0f, 0f, Mathf.Clamp(t * 200f - 60f, 0f, 110f)); break;
                    case MiniGameObjective.Collect:
                    case MiniGameObjective.Race:
                        // Carried to the first pickup or gate.
                        Transform goal = root.Find(s.Game.Objective == MiniGameObjective.Race ? "Checkpoint0" : "Pickup0");
                        // Until the pinch starts, the hand follows the prop. After that it moves
                        // toward the goal at 0.3 m/s, which is about 4.2 mm a frame.
                        hand = pinch ? Vector3.MoveTowards(hand, goal.position, 0.3f * App.Frame) : p;
                        break;
                    case MiniGameObjective.Catch:
                        // Lifted, let go, then caught on the way down and lowered.
                        if (t < 1f) hand = pinch ? start + Vector3.up * size * 1.2f : p;
                        else { hand = p + Vector3.down * 0.05f; pinch = p.y - root.position.y < size * 1.2f; }
                        break;
                    case MiniGameObjective.Stir:
                        // Circles the prop at 0.65 prop sizes, unpinched, at 7.33 rad/s. That is
                        // about 420 degrees per second, inside the 300 to 600 range the stir
                        // readout check accepts below.
                        hand = p + new Vector3(Mathf.Cos(t * 7.33f), 0f, Mathf.Sin(t * 7.33f)) * (size * 0.65f);
                        pinch = false;
                        break;
                    case MiniGameObjective.Aim:
                        // Places the hand 0.9 sizes above the prop and 1.2 sizes toward -z, turned
                        // to face AimTarget0.
                        hand = p + new Vector3(0f, size * 0.9f, -size * 1.2f);
                        rot = Quaternion.LookRotation(root.Find("AimTarget0").position - hand);
                        pinch = false;
                        break;
                    default:
                        // Balance, Defend, Steady: a still hand just above the prop.
                        hand = p + Vector3.up * (size * 0.3f);
                        pinch = false;
                        break;
                }
                app.Hand(HandSide.Right, hand, rot, pinch);
                app.Step();
            }
        }

        [Fact]
        public void NormalStart_EnterDismissesTheWelcomeAndShowsTheMenu()
        {
            using var app = App.Start(dismissWelcome: false);
            // With the welcome card left up, the hub reports its input as blocked.
            Assert.True(app.Hub.InputBlocked);
            // A click with the mouse resting on ENTER: the right hand's ray must reach the card.
            app.Seconds(0.8f);
            MouseAt(Button("WelcomeEnter").transform.position);
            app.Seconds(0.5f);
            // Holds the left button for two frames over ENTER, then releases it.
            Engine.SetMouseButton(0, true);
            app.Step(2);
            Engine.SetMouseButton(0, false);
            app.Seconds(0.5f);
            Assert.False(app.Hub.InputBlocked);
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<WelcomeOverlay>());
            Assert.True(app.Hub.Menu.gameObject.activeInHierarchy);
        }

        [Fact]
        public void CatalogueLaunch_BuildsBindsCountsDownAndExits()
        {
            using var app = App.Start();
            // Picks the family button first, then that family's game button, as a player would
            // through the menu.
            Click(app, "Family_SpherePinch");
            Click(app, "Game_socket_trackball");
            MiniGameSession s = app.Host.Session;
            Assert.True(app.Host.LastReport.Success);
            Assert.True(app.Host.LastReport.BoundTransforms > 0);
            Assert.False(app.Hub.Menu.gameObject.activeInHierarchy);
            string shown = s.Hud.Timer.Text;
            // Steps 1.1 s, more than a second of game time, so the countdown text must have
            // changed.
            app.Seconds(1.1f);
            Assert.NotEqual(shown, s.Hud.Timer.Text);
            // The HUD turns to the camera: its labels in front of its backdrop, the backdrop in front of its edge.
            Vector3 eye = Camera.main.transform.position;
            Vector3 look = s.Hud.transform.position - eye;
            // Measures depth along the line from the eye to the HUD, so a smaller value means
            // nearer the viewer.
            Func<Transform, float> depth = t => Vector3.Dot(t.position - eye, look);
            Assert.True(depth(s.Hud.Timer.transform) < depth(s.Hud.Panel));
            Assert.True(depth(s.Hud.Panel) < depth(s.Hud.transform.Find("Edge")));

            Click(app, "GameExit");
            Assert.False(app.Host.InGame);
            Assert.True(app.Hub.Menu.gameObject.activeInHierarchy);
            // Leaving through GameExit returns to the menu with this QuickStatus text.
            Assert.Equal("Session ended. Draw again.", Label("QuickStatus"));
        }

        [Fact]
        public void DrawAndConvert_CircleAroundTheOrbPreviewsConvertsAndCancels()
        {
            using var app = App.Start();
            app.Seconds(1f);
            // Draws a circle of 5 cm radius around the orb for 80 frames, which is expected to
            // read as a true sphere.
            Stroke(app, 0.05f, 80);
            Assert.Equal(ShapeKind.TrueSphere, app.Hub.PreviewShape.Kind);
            Assert.StartsWith("CONVERT TO: " + app.Hub.PreviewMatch.Game.Title, Label("Candidate"));
            // Escape drops the preview without launching anything.
            Engine.PressKey(KeyCode.Escape);
            app.Step(2);
            Assert.False(app.Hub.HasPreview);

            Stroke(app, 0.05f, 80);
            string slug = app.Hub.PreviewMatch.Game.Slug;
            // Convert launches the game the preview matched, identified by its slug.
            Click(app, "Convert");
            Assert.Equal(slug, app.Host.Session.Game.Slug);
            app.Host.Exit();

            // The 5-frame arc is too short to recognise, so no preview appears and the status asks
            // for a cleaner outline.
            Stroke(app, 0.05f, 5);
            Assert.False(app.Hub.HasPreview);
            Assert.Equal("Shape: not recognisable - try a cleaner outline", Label("ShapeStatus"));

            // A hub started without a host keeps its preview and menu when a preview or a game is confirmed.
            var lone = new GameObject("LoneHub").AddComponent<ShapeForgeHub>();
            // This hub gets the app's hands and null for its other two arguments, so nothing can
            // take its preview or menu away.
            lone.Initialize(app.Hands, null, null);
            lone.SimulatePreset(1);
            lone.ConfirmConversion();
            lone.LaunchGame(GameCatalog.BySlug("socket_trackball"));
            Assert.True(lone.HasPreview);
            Assert.True(lone.Menu.gameObject.activeSelf);
        }

        [Fact]
        public void Presets_ByKeyAndByQuickShapesButton()
        {
            using var app = App.Start();
            app.Seconds(1f);
            // Keys 1 to 5 map in order onto the five kinds. CancelPreview between presses makes
            // each preset start from no preview.
            var keys = new[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5 };
            var kinds = new[] { ShapeKind.TrueSphere, ShapeKind.ProlateSpheroid, ShapeKind.OblateSpheroid, ShapeKind.Hemisphere, ShapeKind.DomedBowl };
            for (int i = 0; i < 5; i++)
            {
                Engine.PressKey(keys[i]);
                app.Step(2);
                Assert.Equal(kinds[i], app.Hub.PreviewShape.Kind);
                app.Hub.CancelPreview();
            }
            // The Preset5 button gives the same domed bowl as key 5.
            Click(app, "Preset5");
            Assert.Equal(ShapeKind.DomedBowl, app.Hub.PreviewShape.Kind);
            // The bowl's shell is open at the top: its inner lining stays below the rim.
            Bounds shell = All<MeshRenderer>().First(r => r.name == "Shell").localBounds;
            // The top of the shell's local bounds, centre.y plus extents.y, must stay below 0.02.
            Assert.True(shell.center.y + shell.extents.y < 0.02f);
        }

        [Theory]
        [InlineData("socket_trackball")]
        [InlineData("weeble_sumo")]
        [InlineData("containment_dribble")]
        [InlineData("galaxy_cauldron")]
        [InlineData("ocular_turret")]
        [InlineData("clam_pearl_guard")]
        [InlineData("katamari_harvest")]
        [InlineData("mystic_seer")]
        [InlineData("geyser_venting")]
        [InlineData("trench_run_globe")]
        public void Objective_ScoresWhenPlayedByItsOwnRule(string slug)
        {
            using var app = App.Start();
            MiniGameSession s = app.Launch(slug);
            Play(app, s, 4f);
            Assert.True(s.Score > 0f, s.Game.Objective + " scored " + s.Score);
            if (s.Game.Objective == MiniGameObjective.Stir)
            {
                // The stir readout names the sweep in degrees per second.
                Match m = Regex.Match(s.Hud.Hint.Text, @"^STIR (\d+) deg/s$");
                Assert.True(m.Success, s.Hud.Hint.Text);
                // Requires the readout's exact form and a sweep between 300 and 600 degrees per
                // second.
                Assert.InRange(int.Parse(m.Groups[1].Value), 300, 600);
            }
        }

        [Fact]
        public void Round_PenalisesPausesWinsTimesOutRestartsAndBacksOut()
        {
            using var app = App.Start();
            MiniGameSession s = app.Launch("mystic_seer");
            // Moves the prop 0.5 m below the board's root. Two frames later it has been counted as
            // a RESET, and integrity reads 95.
            s.Built.Prop.position = s.Built.Root.transform.position + Vector3.down * 0.5f;
            app.Step(2);
            Assert.Equal("RESET", s.LastPenalty);
            Assert.Equal(95f, s.Integrity);

            // M toggles the pause. While paused, a full second passes and TimeLeft must not move.
            Engine.PressKey(KeyCode.M);
            app.Step(2);
            float left = s.TimeLeft;
            app.Seconds(1f);
            Assert.True(s.IsPaused);
            Assert.Equal(left, s.TimeLeft);
            Engine.PressKey(KeyCode.M);
            app.Step(2);
            Assert.False(s.IsPaused);

            // Plays by the objective's rule for up to 60 s, which must be enough to win.
            Play(app, s, 60f);
            Assert.True(s.IsWon);
            Assert.True(s.Score >= s.Target);
            // Moves the hand 1 m above the prop, unpinched, before Return restarts the round with
            // the score back at 0.
            app.Hand(HandSide.Right, s.Built.Prop.position + Vector3.up, Quaternion.identity);
            Engine.PressKey(KeyCode.Return);
            app.Step(2);
            Assert.True(s.IsPlaying);
            Assert.Equal(0f, s.Score);

            // Steps the engine directly in 0.25 s frames, at most 600 of them (150 s of game
            // time), until the round is lost.
            for (int i = 0; i < 600 && !s.IsLost; i++) Engine.Step(0.25f);
            Assert.Equal("TIME OUT", s.LoseReason);
            // Return restarts a lost round just as it restarts a won one.
            Engine.PressKey(KeyCode.Return);
            app.Step(2);
            Assert.True(s.IsPlaying);

            // Escape leaves the game and returns to the menu's status line.
            Engine.PressKey(KeyCode.Escape);
            app.Step(2);
            Assert.False(app.Host.InGame);
            Assert.Equal("Session ended. Draw again.", Label("QuickStatus"));
        }

        [Fact]
        public void RealObject_OnTheHandRayIsShownAndSteersTheMatch()
        {
            using var app = App.Start();
            var bowl = GameObject.CreatePrimitive(PrimitiveType.Cube);
            bowl.name = "Mixing Bowl";
            bowl.transform.position = app.Hub.transform.position + new Vector3(0.6f, 0.1f, 0.3f);
            // A 0.3 scale on the unit cube makes it 300 mm on each side, which is the size the
            // status line must show.
            bowl.transform.localScale = Vector3.one * 0.3f;
            Aim(app, bowl.transform.position);
            app.Seconds(0.5f);
            Assert.StartsWith("Real object: Mixing Bowl  300 x 300 x 300 mm", Label("ObjectStatus"));
            // Key 4 is the hemisphere preset. While the bowl sits on the ray, the match resolves
            // to the hand family with a "bowl" keyword.
            Engine.PressKey(KeyCode.Alpha4);
            app.Step(2);
            Assert.Equal(GameFamily.HemisphereHand, app.Hub.PreviewMatch.ResolvedFamily);
            Assert.Contains("bowl", app.Hub.PreviewMatch.Game.RealObjectKeywords);

            UnityEngine.Object.Destroy(bowl);
            // After the object is destroyed and 0.6 s pass, the same preset resolves to the pinch
            // family.
            app.Seconds(0.6f);
            Engine.PressKey(KeyCode.Alpha4);
            app.Step(2);
            Assert.Equal(GameFamily.HemispherePinch, app.Hub.PreviewMatch.ResolvedFamily);
        }

        [Fact]
        public void AudioToggles_FlipTheirLabelsAndPersistAcrossARestart()
        {
            using var app = App.Start();
            Click(app, "MusicToggle");
            Click(app, "SfxToggle");
            Assert.Equal("MUSIC OFF", Caption("MusicToggle"));
            Assert.Equal("SOUND OFF", Caption("SfxToggle"));

            // Reboots by hand with the same preferences folder; App.Start would make a new one.
            // The toggled settings must come back from the saved preferences.
            string prefs = Engine.PersistentDataPath;
            Engine.Reset();
            Engine.PersistentDataPath = prefs;
            Engine.Boot(typeof(AppBootstrap).Assembly);
            // The existing App still steps the rebooted program because it reaches everything
            // through the engine's statics.
            app.Step();
            Assert.Equal(0f, MusicDirector.Instance.Volume);
            Assert.Equal(0f, AudioDirector.Instance.Volume);
            Assert.Equal("MUSIC OFF", Caption("MusicToggle"));
            Assert.Equal("SOUND OFF", Caption("SfxToggle"));
        }

        [Fact]
        public void UiSmoke_LogsItsTwoLinesAndQuitsWithZero()
        {
            // The flag is a static property, so it is set before boot and cleared in finally to
            // keep it from reaching later tests.
            Flag("UiSmokeRequested", true);
            try
            {
                using var app = App.Start(dismissWelcome: false);
                var lines = new List<string>();
                // Collects only the [UI_SMOKE] lines logged from this point on.
                Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("[UI_SMOKE]")) lines.Add(text); };
                // Runs for at most 400 frames, about 5.6 s, waiting for the program to ask to
                // quit.
                for (int i = 0; i < 400 && !Engine.QuitRequested; i++) app.Step();
                Assert.True(Engine.QuitRequested);
                Assert.Equal(2, lines.Count);
                Assert.Equal("[UI_SMOKE] dismissed blocked=False menuActive=True", lines[1]);
            }
            finally { Flag("UiSmokeRequested", false); }
        }

        [Fact]
        public void SelfTest_SpawnsAndBindsAllFiftyGamesAndCaptures()
        {
            Flag("SelfTestRequested", true);
            Flag("CaptureRequested", true);
            try
            {
                using var app = App.Start(dismissWelcome: false);
                // Presses F12 with capture on. The test later expects a screenshot whose name
                // contains _manual_.
                Engine.PressKey(KeyCode.F12);
                // Gives the self-test up to 20000 frames, about 278 s, to finish and quit with
                // exit code 0.
                for (int i = 0; i < 20000 && !Engine.QuitRequested; i++) app.Step();
                Assert.True(Engine.QuitRequested);
                Assert.Equal(0, Engine.ExitCode);
                string json = File.ReadAllText(Path.Combine(Engine.PersistentDataPath, "shapeforge_selftest.json"));
                // Counts the "slug" keys in the saved report; fifty of them means all fifty games
                // were recorded.
                Assert.Equal(50, Regex.Matches(json, "\"slug\"").Count);
                string[] shots = Directory.GetFiles(Path.Combine(Engine.PersistentDataPath, "Screenshots"), "*.png");
                Assert.Contains(shots, f => f.Contains("_manual_"));
                Assert.Contains(shots, f => f.Contains("_game_socket_trackball_"));
            }
            finally
            {
                Flag("SelfTestRequested", false);
                Flag("CaptureRequested", false);
            }
        }

        [Fact]
        public void Catch_ALandedThrowIsMissed_AndAPickupOffTheFloorIsNoCatch()
        {
            using var app = App.Start();
            MiniGameSession s = app.Launch("containment_dribble");
            Transform prop = s.Built.Prop;
            Vector3 high = prop.position + Vector3.up * s.Built.SizeMeters * 1.2f;
            // The hand rests on the prop for 0.3 s before pinching, then lifts it 1.2 prop sizes
            // and lets go while staying high. The prop then falls past the hand and lands, which
            // must count as a missed catch.
            app.Hand(HandSide.Right, prop.position, Quaternion.identity);
            app.Seconds(0.3f);
            app.Hand(HandSide.Right, prop.position, Quaternion.identity, true);
            app.Step(3);
            app.Hand(HandSide.Right, high, Quaternion.identity, true);
            app.Seconds(0.6f);
            app.Hand(HandSide.Right, high, Quaternion.identity);
            app.Seconds(1.5f);
            Assert.Equal("MISSED CATCH", s.LastPenalty);

            app.Hand(HandSide.Right, prop.position, Quaternion.identity);
            app.Seconds(0.3f);
            // Pinching the prop where it lies holds it but must add nothing to the score.
            app.Hand(HandSide.Right, prop.position, Quaternion.identity, true);
            app.Step(5);
            Assert.True(prop.GetComponent<GrabInteractable>().IsHeld);
            Assert.Equal(0f, s.Score);
        }

        [Fact]
        public void Grab_ARegrabLetGoAtOnceJustAfterAThrowDropsTheProp()
        {
            using var app = App.Start();
            MiniGameSession s = app.Launch("containment_dribble");
            Transform prop = s.Built.Prop;
            Rigidbody body = prop.GetComponent<Rigidbody>();
            Vector3 at = prop.position;
            Vector3 top = at + Vector3.up * 0.3f;
            app.Hand(HandSide.Right, at, Quaternion.identity);
            app.Seconds(0.3f);
            app.Hand(HandSide.Right, at, Quaternion.identity, true);
            app.Step(3);
            // Lifts the prop 0.3 m in seven frames, about 43 mm a frame or 3.1 m/s, then lets go
            // so it flies upward.
            for (int i = 1; i <= 7; i++)
            {
                app.Hand(HandSide.Right, Vector3.Lerp(at, top, i / 7f), Quaternion.identity, true);
                app.Step();
            }
            // Thrown up; the still hand pinches it on its way back down and lets go on the next frame.
            app.Hand(HandSide.Right, top, Quaternion.identity);
            // Waits, for at most 3 s, until the prop is falling and within 10 cm of the release
            // point.
            app.Until(() => body.linearVelocity.y < 0f && Vector3.Distance(prop.position, top) < 0.1f, 3f);
            app.Hand(HandSide.Right, top, Quaternion.identity, true);
            app.Step();
            Assert.True(prop.GetComponent<GrabInteractable>().IsHeld);
            app.Hand(HandSide.Right, top, Quaternion.identity);
            app.Step();
            // After a one-frame regrab and release, the prop must leave with under 0.5 m/s, so it
            // drops rather than being flung again.
            Assert.True(body.linearVelocity.magnitude < 0.5f, body.linearVelocity.ToString());
        }

        [Fact]
        public void Race_ARestingPropOnASmallBoardPassesNoGate()
        {
            using var app = App.Start();
            // Leaves the prop untouched for a second on this game's board; no gate may be scored.
            MiniGameSession s = app.Launch("scarab_canyon");
            app.Seconds(1f);
            Assert.Equal(0f, s.Score);
        }

        [Fact]
        public void Host_CancelledFailedAndEmergencyExits()
        {
            using var app = App.Start();
            int exited = 0;
            LaunchReport report = null;
            app.Host.Exited += () => exited++;
            app.Host.Launched += r => report = r;
            // Exit with no game running raises no Exited event.
            app.Host.Exit();
            Assert.Equal(0, exited);

            // Exit in the frame of the launch cancels it; a second launch while busy is ignored.
            app.Hub.LaunchGame(GameCatalog.BySlug("socket_trackball"));
            // Straight after LaunchGame the host is converting. An Exit in that same frame cancels
            // the launch: Exited fires once and Launched never fires.
            Assert.True(app.Host.IsConverting);
            app.Host.Exit();
            app.Step(3);
            Assert.Equal(1, exited);
            Assert.Null(app.Host.Session);
            Assert.Null(report);
            app.Hub.LaunchGame(GameCatalog.BySlug("socket_trackball"));
            // A direct Launch while the hub's launch is still busy is ignored, so the first game
            // is the one that starts.
            app.Host.Launch(GameCatalog.BySlug("mystic_seer"), default, default, Vector3.zero, Quaternion.identity);
            app.Step();
            Assert.Equal("socket_trackball", app.Host.Session.Game.Slug);
            app.Host.Exit();

            // The rig type cannot be found, so Launched reports failure, the host is left idle,
            // and the reason appears in QuickStatus.
            app.Hub.LaunchGame(new GameDefinition { Slug = "no_rig", Title = "No Rig", RigTypeName = "Nowhere.NoRig", Shape = ShapeKind.TrueSphere, NominalSizeMm = 60f, MinSizeMm = 40f, MaxSizeMm = 80f });
            app.Step();
            Assert.False(report.Success);
            Assert.False(app.Host.InGame || app.Host.IsConverting);
            Assert.Equal("Rig type not found: Nowhere.NoRig", Label("QuickStatus"));

            app.Launch("socket_trackball");
            int errors = 0;
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors++; };
            // The added Exited handler throws. EmergencyCleanup must still return to the menu
            // without logging any error or exception.
            app.Host.Exited += () => throw new InvalidOperationException();
            app.Host.EmergencyCleanup();
            app.Step(2);
            Assert.False(app.Host.InGame);
            Assert.True(app.Hub.Menu.gameObject.activeInHierarchy);
            Assert.Equal(0, errors);
        }
    }
}
