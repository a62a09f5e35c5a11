/*
 * Games group C launched through the hub, each driven through the synthetic hands and the prop:
 * one test per game sees a rule of its own folder answer and, where the folder has one, its round
 * end by its own state machine or timer. Props are made kinematic so the test's poses hold.
 */
using LandeVel.App;
using UnityEngine;
using Xunit;
using Kraken = DalroLin.Chapter4.KrakenBroth;
using Katamari = DalroLin.Chapter4.KatamariHarvest;
using Limpet = DalroLin.Chapter4.LimpetSuction;
using Medusa = DalroLin.Chapter4.MedusaJellyfish;
using Mortar = DalroLin.Chapter4.MicroMortarAlchemist;
using Scanner = DalroLin.Chapter4.MicroPlanetScanner;
using Wok = DalroLin.Chapter4.MicroWokToss;
using Seer = DalroLin.Chapter4.MysticSeer;
using Dome = DalroLin.Chapter4.ObservatoryDome;
using Turret = DalroLin.Chapter4.OcularTurret;
using Pod = DalroLin.Chapter4.PaddlewheelPod;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class GamesCTests
    {
        /// <summary>Launches a game and makes its prop kinematic.</summary>
        static Transform Pinned(App app, string slug)
        {
            app.Launch(slug);
            return app.PinnedProp();
        }

        /// <summary>Puts a hand's palm (4.5 cm behind its pointer) at a point, the hand facing along dir.</summary>
        static void Palm(App app, HandSide side, Vector3 at, Vector3 dir, int frames = 15)
        {
            app.Hand(side, at + dir.normalized * 0.045f, Quaternion.LookRotation(dir));
            app.Step(frames);
        }

        /// <summary>Presses both palms a depth into the medusa's bell from either side.</summary>
        static void Squeeze(App app, Transform bell, float depth)
        {
            float r = bell.lossyScale.x * 0.5f;
            Palm(app, HandSide.Left, bell.position - Vector3.right * (r - depth), Vector3.up, 0);
            Palm(app, HandSide.Right, bell.position + Vector3.right * (r - depth), Vector3.up);
        }

        /// <summary>Puts the right index tip (2.5 cm ahead of its pointer) at a point, the finger along dir.</summary>
        static void Tip(App app, Vector3 at, Vector3 dir, int frames = 20) =>
            app.Hold(at - dir.normalized * 0.025f, Quaternion.LookRotation(dir), false, frames);

        [Fact]
        public void KatamariHarvest_BallOnTheBoardCapturesSheepLiftingItPausesAndTheSeasonEnds()
        {
            using var app = App.Start();
            Transform ball = Pinned(app, "katamari_harvest");
            var rig = app.Rig<Katamari.KatamariHarvestRig>();
            Transform board = rig.transform;
            float y = board.InverseTransformPoint(ball.position).y;

            // Rolled along the sheep row 20 mm in front of the board's centre, the ball gathers them.
            for (int i = 0; i <= 20; i++)
            {
                ball.position = board.TransformPoint(new Vector3(i * 0.005f, y, 0.02f));
                app.Step(2);
            }
            Assert.True(rig.Resolver.Score >= 100f);
            Assert.True(rig.Sphere.Mass > 200f);

            // Lifted off the tray, the season clock stops.
            ball.position += Vector3.up * 0.3f;
            app.Step();
            float left = rig.FSM.TimeRemainingSec;
            app.Step(30);
            Assert.True(rig.FSM.IsOffTray);
            Assert.Equal(left, rig.FSM.TimeRemainingSec);

            ball.position -= Vector3.up * 0.3f;
            app.Until(() => rig.FSM.State != Katamari.SeasonState.InSeason, 95f);
            Assert.Equal(Katamari.SeasonState.Failed, rig.FSM.State);
            Assert.Equal("audio_wind_down", rig.LastCue);
        }

        [Fact]
        public void KrakenBroth_PalmStrikesArmAQuadrantWhoseSlamSinksAShipAndTheTimerEndsTheBroth()
        {
            using var app = App.Start();
            Transform bowl = Pinned(app, "kraken_broth");
            var rig = app.Rig<Kraken.KrakenRig>();
            app.Step();
            // A ship 20° short of the front quadrant's bisector (0°, the player's side, −Z).
            Kraken.Ship ship = rig.Simulation.Fleet[0];
            ship.LambdaDeg = 340f;
            Vector3 dir = -Vector3.forward, band = Vector3.down * 0.03f;
            float rim = bowl.lossyScale.x * 0.5f;

            // Six palm swings into the belly band fill that quadrant; it arms and slams.
            Palm(app, HandSide.Right, bowl.position + dir * 0.4f, Vector3.up);
            for (int i = 0; i < 6; i++)
            {
                Palm(app, HandSide.Right, bowl.position + dir * (rim * 1.6f) + band, Vector3.up);
                Palm(app, HandSide.Right, bowl.position + dir * (rim * 0.7f) + band, Vector3.up);
            }
            app.Until(() => rig.Simulation.ShipsDestroyed > 0, 2f);
            Assert.False(ship.IsAlive);
            Assert.True(rig.Simulation.Score >= 120);

            app.Until(() => rig.Simulation.BrothTimer <= 0f, 56f);
            int score = rig.Simulation.Score;
            app.Seconds(1f);
            Assert.Equal(0f, rig.Simulation.BrothTimer);
            Assert.Equal(score, rig.Simulation.Score);
        }

        [Fact]
        public void LimpetSuction_APalmPressSealsAgainstTheWavesAndOverpressesWearIntegrityOut()
        {
            using var app = App.Start();
            Transform shell = Pinned(app, "limpet_suction");
            var rig = app.Rig<Limpet.LimpetRig>();
            float r = shell.lossyScale.x * 0.5f;
            Vector3 top = shell.position + Vector3.up * r, away = top + Vector3.up * 0.2f;

            // 8 mm into the shell's top: 8 N, level, no gap; the seal holds through a wave.
            Palm(app, HandSide.Right, top + Vector3.down * 0.008f, Vector3.forward, 30);
            Assert.True(rig.Seal.IsSealed);
            app.Seconds(5f);
            Assert.Equal(0, rig.DislodgedCount);

            // Without the palm the seal breaks and the next wave dislodges the shell.
            Palm(app, HandSide.Right, away, Vector3.forward);
            Assert.False(rig.Seal.IsSealed);
            app.Until(() => rig.DislodgedCount == 1, 6f);

            // Each press past 12 N costs one integrity; at none the round is over.
            for (int i = 0; i < 3; i++)
            {
                Palm(app, HandSide.Right, top + Vector3.down * 0.015f, Vector3.forward);
                Palm(app, HandSide.Right, away, Vector3.forward);
            }
            Assert.Equal(0, rig.Integrity);
            app.Seconds(6f);
            Assert.Equal(1, rig.DislodgedCount);
        }

        [Fact]
        public void MedusaJellyfish_ReleasedSqueezesJetTheBellPastMinesItsTrailingRopeStrikesAndTheThirdEndsTheGame()
        {
            using var app = App.Start();
            Transform bell = Pinned(app, "medusa_jellyfish");
            var rig = app.Rig<Medusa.JellyRig>();
            void Jet()
            {
                Squeeze(app, bell, 0.006f);
                Squeeze(app, bell, -0.1f);
            }

            // Both palms 6 mm into the bell give the full 8 N; letting go fires one full jet.
            Squeeze(app, bell, 0.006f);
            Assert.Equal(8f, rig.LeftPalmForceN + rig.RightPalmForceN, 2);
            Squeeze(app, bell, -0.1f);
            Assert.True(rig.Simulation.Jet.DepthMm < 440f);
            Assert.Equal(98f, rig.Simulation.Oxygen.CurrentOxygen, 0);
            Assert.Equal(Medusa.GameState.Drift, rig.Simulation.State);

            // Two more lift the bell past the mine at 375 mm and the rope trailing below strikes it:
            // 18 oxygen besides the jets' 6 and the drift, and a stun in which a release fires no jet.
            Jet();
            Jet();
            Assert.Equal(1, rig.Simulation.MineStrikes);
            Assert.True(rig.Simulation.Jet.DepthMm < 375f);
            Assert.InRange(rig.Simulation.Oxygen.CurrentOxygen, 75f, 76f);
            float depth = rig.Simulation.Jet.DepthMm;
            Jet();
            Assert.True(rig.Simulation.Jet.DepthMm > depth);

            // Jetting on, the rope strikes the other two mines and the third strike ends the game
            // short of the surface.
            for (int i = 0; i < 12 && rig.Simulation.State != Medusa.GameState.Score; i++) Jet();
            Assert.Equal(3, rig.Simulation.MineStrikes);
            Assert.Equal(Medusa.GameState.Score, rig.Simulation.State);
            Assert.Equal(0, rig.Simulation.DivesCleared);
        }

        [Fact]
        public void MedusaJellyfish_ARolledBellDriftsSidewaysAndItsRopeRisesPastTheMine()
        {
            using var app = App.Start();
            Transform bell = Pinned(app, "medusa_jellyfish");
            var rig = app.Rig<Medusa.JellyRig>();
            // Rolled 20 degrees, the bell drifts sideways at 120 sin 20 mm/s; three jets lift its
            // rope, off the corridor's line, past the mine at 375 mm without striking it.
            bell.rotation = Quaternion.Euler(0f, 0f, -20f);
            app.Seconds(1f);
            for (int i = 0; i < 3; i++)
            {
                Squeeze(app, bell, 0.006f);
                Squeeze(app, bell, -0.1f);
            }
            Assert.True(rig.Simulation.Jet.DepthMm < 375f);
            Assert.True(rig.Simulation.Tentacles.Segments[0].Position.x > 40f);
            Assert.Equal(0, rig.Simulation.MineStrikes);
        }

        [Fact]
        public void MicroMortarAlchemist_StrokesOnTheBeatGrindEssenceAndAFullPourBrewsAnElixir()
        {
            using var app = App.Start();
            Transform mortar = Pinned(app, "micro_mortar_alchemist");
            var rig = app.Rig<Mortar.MortarRig>();
            Vector3 bottom = mortar.position + Vector3.down * (mortar.lossyScale.x * 0.5f + 0.003f), up = mortar.position + Vector3.up * 0.05f;

            // Four strokes 3 mm into the bottom, one every 40 frames: all on the beat.
            Tip(app, up, Vector3.down);
            for (int i = 0; i < 4; i++)
            {
                Tip(app, bottom, Vector3.down);
                Tip(app, up, Vector3.down);
            }
            Assert.Equal(4 * 8.4f, rig.CurrentShard.Essence, 1);
            Assert.Equal(0f, rig.CurrentShard.Impurity);
            // A stroke at twice the interval is off the beat.
            app.Step(40);
            Tip(app, bottom, Vector3.down);
            Tip(app, up, Vector3.down);
            Assert.Equal(3f, rig.CurrentShard.Impurity);

            // Tipped on its side for 11 s the mortar pours 9.9 g; set upright, the dose passes.
            mortar.rotation = Quaternion.Euler(0f, 0f, 90f);
            app.Seconds(11f);
            mortar.rotation = Quaternion.identity;
            app.Step();
            Assert.Equal(1, rig.ElixirsBrewed);
            Assert.Equal(0f, rig.TotalDosePoured);
        }

        [Fact]
        public void MicroPlanetScanner_AFingertipAtTheSurfacePurgesWormsThroughFiveWaves()
        {
            using var app = App.Start();
            Transform marble = Pinned(app, "micro_planet_scanner");
            var rig = app.Rig<Scanner.MicroPlanetScannerRig>();
            Tip(app, marble.position + Vector3.up * (marble.lossyScale.x * 0.5f + 0.004f), Vector3.down, 2);

            // Every 0.4 s of lock purges a worm; three clear the first wave.
            app.Until(() => rig.WaveDirector.CurrentWave == 2, 3f);
            Assert.Equal(3 * 200 + 50 + 100, rig.MoonState.Score);
            Assert.Equal(3 + 4, rig.WormField.ActiveWorms.Count);

            app.Until(() => rig.SessionFSM.CurrentPhase == Scanner.SessionPhase.Completed, 15f);
            Assert.Equal(0, rig.MoonState.Corruption);
        }

        [Fact]
        public void MicroWokToss_AJoltTossesTheBeadWhichLandsAndATiltOverThePlateServesIt()
        {
            using var app = App.Start();
            Transform wok = Pinned(app, "micro_wok_toss");
            var rig = app.Rig<Wok.WokRig>();
            app.Step(5);
            Wok.Ingredient bead = rig.Ingredients[0];

            // 20 mm up in one frame is far past 2.5 m/s²: the bead leaves the pan for 0.22 s.
            wok.position += Vector3.up * 0.02f;
            app.Step();
            Assert.True(bead.IsAirborne);
            float cooked = bead.CookPoints;
            app.Step(10);
            Assert.Equal(cooked, bead.CookPoints);
            app.Step(10);
            Assert.True(bead.IsContact && !bead.IsAirborne);

            // Rolled 30° just over the plate, the wok serves the bead and takes a fresh one.
            wok.SetPositionAndRotation(rig.PlateTransform.position + Vector3.up * 0.03f, Quaternion.Euler(0f, 0f, 30f));
            app.Step(2);
            Assert.Equal(1, rig.DishesCompleted);
            Assert.True(bead.IsPlated);
            Assert.Equal(2, rig.Ingredients.Count);
        }

        [Fact]
        public void MysticSeer_APalmRevealsAThiefAFingertipTapBanishesItAndTheRoundTimesOut()
        {
            using var app = App.Start();
            Transform orb = Pinned(app, "mystic_seer");
            var rig = app.Rig<Seer.MysticSeerRig>();
            float r = orb.lossyScale.x * 0.5f;
            app.Step();
            Seer.Thief thief = rig.ThiefDirector.Thieves[0];
            Vector3 dir = thief.Direction;

            // A palm 10 mm off the orb over the thief clears the fog there and reveals it; the hand
            // comes in along that direction, so its fingertip stays clear of the orb.
            Palm(app, HandSide.Right, orb.position + dir * 0.4f, dir);
            Palm(app, HandSide.Right, orb.position + dir * (r + 0.01f), dir);
            app.Until(() => thief.State == Seer.ThiefState.Revealed, 2f);
            Assert.Equal("audio_whisper_sting", rig.LastCue);

            // A fingertip touching the orb there taps it: banished, scored.
            Tip(app, orb.position + dir * (r + 0.05f), -dir);
            Tip(app, orb.position + dir * (r + 0.002f), -dir);
            Assert.Equal(Seer.ThiefState.Banished, thief.State);
            Assert.True(rig.Scoring.Score >= 100);
            Assert.Equal("audio_bell_reverb", rig.LastCue);

            // Left alone, later thieves stay hidden in the fog and escape when the 75 s run out.
            Palm(app, HandSide.Right, orb.position + Vector3.up * 0.4f, Vector3.up);
            app.Until(() => rig.FSM.State != Seer.RoundState.Active, 80f);
            Assert.Equal(Seer.RoundState.GameOver, rig.FSM.State);
            Assert.Equal(0f, rig.FSM.TimeRemainingSec);
        }

        [Fact]
        public void ObservatoryDome_TurningTheDomeOntoATargetCapturesItAndOneLeftOutsideEscapes()
        {
            using var app = App.Start();
            Transform dome = Pinned(app, "observatory_dome");
            var rig = app.Rig<Dome.ObservatoryRig>();
            Palm(app, HandSide.Right, dome.position + new Vector3(0.2f, 0.2f, -0.2f), Vector3.forward);
            Dome.Target target = rig.Targets[0];

            // Thumb and index 28 mm apart open a 37.6° slit; turned onto the target it locks in 1.2 s.
            Assert.Equal(37.6f, rig.SlitWidthDeg, 1);
            dome.rotation = Quaternion.Euler(0f, target.AlphaDeg, 0f);
            app.Until(() => rig.TargetsCaptured == 1, 2f);
            Assert.Equal(100, rig.Score);
            Assert.Equal(0f, Vector3.Angle(dome.right, rig.ShutterLeft.right), 1);

            // The next target, left behind the dome, escapes after 12 s outside the slit.
            app.Step();
            dome.rotation = Quaternion.Euler(0f, rig.Targets[1].AlphaDeg + 180f, 0f);
            app.Until(() => rig.TargetsLost == 1, 13f);
            Assert.Equal(1, rig.TargetsCaptured);
        }

        [Fact]
        public void OcularTurret_TheGazePetrifiesGargoylesRollingAimsItTheVigilEndsAndAPalmBlinks()
        {
            using var app = App.Start();
            Transform eye = Pinned(app, "ocular_turret");
            var rig = app.Rig<Turret.OcularTurretRig>();

            // The gaze starts on gargoyle 0: 0.4 s of beam petrifies it and another wakes elsewhere.
            app.Until(() => rig.VigilDirector.RemainingGargoyles == 11, 1f);
            Assert.True(rig.GazeModel.Heat > 0f);

            // Rolled 4 mm along x, the eye turns about 29° and the beam follows the gaze.
            eye.position += Vector3.right * 0.004f;
            app.Step();
            Assert.Equal(28.6f, Vector3.Angle(Vector3.forward, rig.GazeModel.GazeDirection), 0);
            Assert.Equal(0f, Vector3.Angle(rig.GazeModel.GazeDirection, app.Host.Session.Built.Root.transform.Find("Beam").up), 1);

            // With one gargoyle left in the vigil, rolling the gaze onto it ends the vigil: the beam
            // stops heating.
            while (rig.VigilDirector.RemainingGargoyles > 1) rig.VigilDirector.DefeatGargoyle();
            Vector3 g = rig.GargoylePool.Gargoyles[1].Position;
            for (int i = 0; i < 200 && rig.VigilDirector.RemainingGargoyles > 0; i++)
            {
                Vector3 gaze = rig.GazeModel.GazeDirection;
                float turn = Mathf.DeltaAngle(Mathf.Atan2(gaze.x, gaze.z) * Mathf.Rad2Deg, Mathf.Atan2(g.x, g.z) * Mathf.Rad2Deg);
                eye.position += Vector3.right * (Mathf.Clamp(turn / 7.162f, -4f, 4f) * 0.001f);
                app.Step();
            }
            float heat = rig.GazeModel.Heat;
            app.Step(10);
            Assert.Equal(0, rig.VigilDirector.RemainingGargoyles);
            Assert.Equal(heat, rig.GazeModel.Heat);

            // A palm closing over the eye blinks it, taking 20 heat off at once.
            Palm(app, HandSide.Right, eye.position, Vector3.forward, 10);
            Assert.True(rig.GazeModel.IsBlinking);
            Assert.True(rig.GazeModel.Heat < heat - 15f);
        }

        [Fact]
        public void PaddlewheelPod_PalmStrokesAcrossTheEggSpinTheWheelsAndThePodClimbsOnSteam()
        {
            using var app = App.Start();
            Transform egg = Pinned(app, "paddlewheel_pod");
            var rig = app.Rig<Pod.PodRig>();
            float r = egg.lossyScale.x * 0.5f;
            Assert.Equal(300f, rig.Pod.DepthMm);

            // Two palm passes across the egg's equator spin the wheels up.
            for (int i = 0; i < 2; i++)
            {
                Palm(app, HandSide.Right, egg.position - Vector3.right * (r * 1.5f), Vector3.up);
                Palm(app, HandSide.Right, egg.position + Vector3.right * (r * 1.5f), Vector3.up);
            }
            Assert.True(rig.Spin.OmegaS > 2f);
            Vector3 wheel = rig.wheelLTransform.localPosition;
            float depth = rig.Pod.DepthMm;
            app.Seconds(1f);
            Assert.True(rig.Pod.DepthMm < 290f);
            Assert.True(rig.Pod.Steam < 100f);
            // The wheels show the climb and, below, the steering.
            Assert.Equal(wheel.y + (depth - rig.Pod.DepthMm) * 0.001f, rig.wheelLTransform.localPosition.y, 4);

            // Rolled 20° the egg steers the pod sideways.
            egg.rotation = Quaternion.Euler(0f, 0f, -20f);
            app.Seconds(1f);
            Assert.True(rig.Steer.LateralPosMm > 50f);
            Assert.Equal(wheel.x + rig.Steer.LateralPosMm * 0.001f, rig.wheelLTransform.localPosition.x, 4);
        }
    }
}
