/*
 * Games group A launched through the hub, each driven through the synthetic hands and the prop:
 * one test per game sees a rule of its own folder answer and its round end by its own state
 * machine or timer.
 */
using UnityEngine;
using Xunit;
using C4 = DalroLin.Chapter4;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class GamesATests
    {
        /// <summary>Pinches the prop with the pointer at its centre and turns the hand about an axis.</summary>
        static Vector3 Twist(App app, Quaternion start, Vector3 axis, float degrees, float degPerFrame)
        {
            Vector3 at = app.SettledProp().position;
            app.Hold(at, start, false, 10);
            app.Hold(at, start, true, 5);
            for (float a = 0f; a < degrees; a += degPerFrame) app.Hold(at, Quaternion.AngleAxis(a, axis) * start, true);
            return at;
        }

        [Fact]
        public void SocketTrackball_ThumbRollBanksTheShipUntilAnAsteroidEndsTheWave()
        {
            using var app = App.Start();
            app.Launch("socket_trackball");
            var rig = app.Rig<DalroLin.C4_1A.SocketTrackball.SocketTrackballRig>();
            Transform marble = app.SettledProp();
            float radius = marble.lossyScale.x * 0.5f;
            Vector3 thumb = new Vector3(0.022f, -0.012f, 0.012f);
            // Unsmoothed, the thumb is where it is put in the frame it is put there.
            app.Hands.Smoothing = 10000f;
            // A thumb held on one spot of the marble is one contact and does not register it.
            app.Hold(marble.position + Vector3.right * radius - thumb, Quaternion.identity, false, 60);
            Assert.Equal(DalroLin.C4_1A.SocketTrackball.FSMState.Register, rig.Session.State);
            // Twelve separate touches round its equator, lifting off between them, register it.
            for (int i = 0; i < 12; i++)
            {
                Vector3 spot = Quaternion.Euler(0f, i * 30f, 0f) * Vector3.right;
                app.Hold(marble.position + spot * (radius + 0.03f) - thumb, Quaternion.identity, false, 10);
                app.Hold(marble.position + spot * radius - thumb, Quaternion.identity, false, 10);
            }
            Assert.Equal(DalroLin.C4_1A.SocketTrackball.FSMState.Steer, rig.Session.State);
            Assert.InRange(rig.Tracker.Radius, radius * 1000f - 2f, radius * 1000f + 2f);
            // A hand turned over puts the thumb on the marble's crown; its roll banks the ship.
            Twist(app, Quaternion.Euler(0f, 0f, 180f), Vector3.up, 360f, 10f);
            Assert.True(rig.Ship.Bank < -30f);
            Assert.NotEqual(Quaternion.identity, rig.Tracker.Orientation);
            // The ship holds its bank, so the next asteroid, aimed at it, ends the wave before 12 s.
            app.Until(() => rig.Session.State != DalroLin.C4_1A.SocketTrackball.FSMState.Steer, 14f);
            Assert.Equal(DalroLin.C4_1A.SocketTrackball.FSMState.GameOver, rig.Session.State);
        }

        [Fact]
        public void AreciboReflector_TapInTheBowlPlacesARoverAndCastsABurst()
        {
            using var app = App.Start();
            app.Launch("arecibo_reflector");
            var rig = app.Rig<C4.AreciboReflector.AreciboRig>();
            app.SettledProp();
            Transform dish = app.PinnedProp();
            // Cell (0, 2) is tilted 18.27 degrees toward +x; the dish is rolled so that it faces up.
            float tilt = 6f + 2f * 6.133f;
            dish.rotation = Quaternion.Euler(0f, 0f, tilt);
            // From the bowl's centre the fingertip reaches its visible inner wall at that tilt off the bottom, on -x.
            Vector3 tip = dish.rotation * new Vector3(-Mathf.Sin(tilt * Mathf.Deg2Rad), -Mathf.Cos(tilt * Mathf.Deg2Rad), 0f) * (dish.lossyScale.x * 0.46f - 0.002f);
            app.Hold(dish.position + new Vector3(0f, 0.01f, -0.025f), Quaternion.identity, false, 20);
            app.Hold(dish.position + tip + new Vector3(0f, 0f, -0.025f), Quaternion.identity, false, 30);
            Assert.Equal(new C4.AreciboReflector.GridCell(0, 2), rig.Simulation.RoverA.Cell);
            Assert.True(app.Host.Session.Built.Root.transform.Find("RoverA").position.y < dish.position.y - 0.07f);
            // The burst falls straight down onto the upturned mirror and back up through the receiver's centre.
            Assert.Equal(1, rig.Simulation.SuccessfulHits);
            Assert.Equal(450, rig.Simulation.Score);
            app.Until(() => rig.Simulation.Charges == 5, 5f);
        }

        [Fact]
        public void AtlasDefense_ShieldTurnedOntoAMeteorInterceptsItAndTheWaveClears()
        {
            using var app = App.Start();
            app.Launch("atlas_defense");
            var rig = app.Rig<C4.AtlasDefense.AtlasDefenseRig>();
            Vector3 at = app.SettledProp().position;
            app.Until(() => rig.MeteorDirector.ActiveMeteors.Count > 0, 2f);
            Vector3 meteor = rig.MeteorDirector.ActiveMeteors[0].Direction;
            app.Hold(at, Quaternion.identity, false, 10);
            app.Hold(at, Quaternion.identity, true, 5);
            app.Hold(at, Quaternion.LookRotation(meteor), true, 60);
            Assert.True(rig.ScoreCombo.Score >= 100);
            app.Until(() => rig.WaveStateMachine.State == C4.AtlasDefense.DefenseWaveState.WaveClear, 20f);
        }

        [Fact]
        public void BernoulliLevitator_PinchLiftsTheOrbThroughTheRingAndLandingsDrainThePressure()
        {
            using var app = App.Start();
            app.Launch("bernoulli_levitator");
            var rig = app.Rig<C4.BernoulliLevitator.BernoulliLevitatorRig>();
            Transform root = app.Host.Session.Built.Root.transform;
            Vector3 nozzle = root.Find("Nozzle").position;
            for (int lift = 0; lift < 6 && rig.SessionFSM.State != C4.BernoulliLevitator.SessionState.Ended; lift++)
            {
                // The fingertips close round the orb on the nozzle and carry it up to the ring's
                // centre, then leave it to fall back onto the nozzle.
                for (float h = 0f; h <= 0.1f; h += 0.002f) app.Hold(nozzle + Vector3.up * h, Quaternion.identity);
                app.Hold(nozzle + Vector3.up * 0.1f, Quaternion.identity, false, 20);
                Assert.Equal(C4.BernoulliLevitator.PinchState.Pinched, rig.PinchTracker.State);
                if (lift == 0) Assert.True(Vector3.Distance(root.Find("Orb").position, root.Find("AirColumn").position) < 0.015f);
                app.Hold(nozzle + new Vector3(0.3f, 0.1f, 0f), Quaternion.identity, false, 60);
                if (lift == 0) Assert.Equal(200, rig.PressureState.Score);
                if (lift == 0) Assert.Equal(2, rig.PressureState.Pressure);
            }
            // One perfect pass per lift until the third landing empties the pressure.
            Assert.Equal(C4.BernoulliLevitator.SessionState.Ended, rig.SessionFSM.State);
            Assert.Equal(200 + 200 + 200, rig.PressureState.Score);
        }

        [Fact]
        public void BeyCapClash_ReleasingTheSpunCapLaunchesAMatchThatEnds()
        {
            using var app = App.Start();
            app.Launch("bey_cap_clash");
            var rig = app.Rig<C4.BeyCapClash.CapRig>();
            Vector3 at = Twist(app, Quaternion.identity, Vector3.up, 720f, 25f);
            app.Hold(at, Quaternion.identity, false, 2);
            Assert.True(rig.PlayerTop.OmegaRadS > 50f);
            // The thumb leaves the cap and sweeps back onto it: the tap gives the top the thumb's
            // speed, which rings it out before the rival, losing a match it would have won.
            app.Hold(at + new Vector3(0f, 0f, -0.08f), Quaternion.identity, false, 5);
            app.Hold(at, Quaternion.identity, false, 2);
            Assert.True(rig.PlayerTop.VelMmS.y > 500f);
            app.Until(() => rig.MatchesLost == 1, 5f);
            Assert.True(rig.PlayerTop.IsRingOut);
        }

        [Fact]
        public void BioSphereTerraformer_TapPlantsACellAndTheSeasonEnds()
        {
            using var app = App.Start();
            app.Launch("bio_sphere_terraformer");
            var rig = app.Rig<C4.BioSphereTerraformer.TerraformRig>();
            Transform apple = app.SettledProp();
            Vector3 front = apple.position + new Vector3(0f, 0f, -apple.lossyScale.x * 0.5f - 0.025f + 0.004f);
            app.Hold(front + new Vector3(0f, 0f, -0.2f), Quaternion.identity, false, 20);
            app.Hold(front, Quaternion.identity, false, 20);
            Assert.Equal(9, rig.Seeds.Seeds);
            Assert.Equal("audio_seed_press", rig.LastCue);
            app.Until(() => rig.Director.IsSeasonOver, 92f);
            Assert.False(rig.SeasonWon);
        }

        [Fact]
        public void BobsledChute_PalmBanksTheSledAndFiveDescentsReachTheResults()
        {
            using var app = App.Start();
            app.Launch("bobsled_chute");
            var rig = app.Rig<C4.BobsledChute.BobsledRig>();
            // The palm rolled over the egg, then slid 2 cm down the chute once the run begins.
            Vector3 palm = app.SettledProp().position + Vector3.up * 0.1f;
            app.Hold(palm, Quaternion.Euler(15f, 0f, 0f));
            app.Until(() => rig.StateMachine.CurrentState == C4.BobsledChute.DescentState.RUN, 3f);
            app.Hold(palm - rig.chuteTrack.right * 0.02f, Quaternion.Euler(15f, 0f, 0f), false, 10);
            Assert.True(Mathf.Abs(rig.Bank.BankDeg) > 10f);
            // The sled is shown on its own marker, run down the chute from its high end: it falls
            // as it goes and stays at its distance along the chute.
            float arc = rig.Sled.ArcDistanceM;
            float height = rig.sledVisual.position.y;
            app.Step(10);
            Assert.True(rig.Sled.ArcDistanceM > arc);
            Assert.True(rig.sledVisual.position.y < height);
            Assert.Equal(0.5f - rig.Sled.ArcDistanceM / 0.9f, rig.chuteTrack.InverseTransformPoint(rig.sledVisual.position).x, 3);
            app.Until(() => rig.Timer.HeatTimes.Count == 1, 5f);
            Assert.True(rig.Combo.TotalScore > 0);
            app.Until(() => rig.StateMachine.CurrentState == C4.BobsledChute.DescentState.RESULTS, 120f);
            Assert.Equal(15, rig.Timer.HeatTimes.Count);
        }

        [Fact]
        public void BucklerDeflector_OpeningTowardTheWraithsCatchesFireballsAndASwingFlingsThem()
        {
            using var app = App.Start();
            app.Launch("buckler_deflector");
            var rig = app.Rig<C4.BucklerDeflector.BucklerRig>();
            Vector3 at = Twist(app, Quaternion.identity, Vector3.right, 90f, 5f);
            Quaternion facing = Quaternion.Euler(90f, 0f, 0f);
            app.Until(() => rig.Simulation.Captives.Count >= 2, 6f);
            for (int i = 1; i <= 10; i++) app.Hold(at + new Vector3(0f, 0f, 0.01f * i), facing, true);
            Assert.True(rig.Simulation.Wraiths[0].Hp < 100f);
            app.Until(() => rig.Simulation.WaveEnded, 61f);
        }

        [Fact]
        public void CagePinball_FingertipStrikesScoreAndEscapesSpendTheLives()
        {
            using var app = App.Start();
            app.Launch("cage_pinball");
            var rig = app.Rig<C4.CagePinball.CagePinballRig>();
            Transform ball = app.SettledProp();
            app.Until(() => rig.SessionFSM.Phase == C4.CagePinball.SessionPhase.Playing, 1f);
            Vector3 at = ball.position;
            app.Hold(at + new Vector3(0f, 0f, -0.15f), Quaternion.identity, false, 20);
            app.Hold(at + new Vector3(0f, 0f, -0.03f), Quaternion.identity, false, 5);
            Assert.True(rig.ScoreService.Score > 0);
            // Carried out of the cage, the ball escapes once per grace period.
            app.Hold(ball.position, Quaternion.identity, false, 10);
            app.Hold(ball.position, Quaternion.identity, true, 5);
            app.Hold(at + new Vector3(0.2f, 0f, 0f), Quaternion.identity, true);
            app.Until(() => rig.SessionFSM.Phase == C4.CagePinball.SessionPhase.GameOver, 8f);
            Assert.Equal(0, rig.ScoreService.Lives);
        }

        [Fact]
        public void ChronoSphereScrub_TwistToTheResonanceLocksAndMissesFailTheScenario()
        {
            using var app = App.Start();
            app.Launch("chrono_sphere_scrub");
            var rig = app.Rig<C4.ChronoSphereScrub.ChronoSphereScrubRig>();
            // Twisted about the axis from thumb to index, 900 degrees scrub 2500 ms.
            Vector3 axis = new Vector3(-0.022f, 0.012f, 0.013f).normalized;
            Vector3 at = Twist(app, Quaternion.identity, axis, 900f, 5f);
            app.Hold(at, Quaternion.AngleAxis(900f, axis), true, 30);
            Assert.InRange(rig.Timeline.T, 2400f, 2600f);
            // The diorama's first fragment circles the root 50 mm out as time passes.
            Vector3 fragment = app.Host.Session.Built.Root.transform.Find("Tick0").localPosition;
            Assert.Equal(Mathf.Sin(rig.Timeline.T * 0.001f) * 0.05f, fragment.x, 4);
            app.Hold(at, Quaternion.AngleAxis(900f, axis), false, 2);
            app.Hold(at + new Vector3(0f, 0f, -0.2f), Quaternion.identity, false, 20);
            Assert.True(rig.ScenarioDirector.Score >= 500);
            Assert.Equal(2, rig.ScenarioDirector.CurrentScenario);
            // Three holds let go without a twist miss the target at time 0, each softening it by
            // 1200 ms; the third fails the scenario and opens the next, which starts again from
            // the 2500 ms target and locks there, no longer failed.
            for (int i = 0; i < 3; i++)
            {
                app.Hold(at, Quaternion.identity, false, 20);
                app.Hold(at + new Vector3(0f, 0f, -0.2f), Quaternion.identity, false, 20);
            }
            Assert.True(rig.ScenarioDirector.ScenarioFailed);
            at = Twist(app, Quaternion.identity, axis, 900f, 5f);
            app.Hold(at, Quaternion.AngleAxis(900f, axis), false, 2);
            app.Hold(at + new Vector3(0f, 0f, -0.2f), Quaternion.identity, false, 20);
            Assert.Equal(4, rig.ScenarioDirector.CurrentScenario);
            Assert.True(rig.ScenarioDirector.Score >= 1000);
            Assert.False(rig.ScenarioDirector.ScenarioFailed);
        }
    }
}
