/*
 * Games group B launched through the hub, each driven through the synthetic hands and the prop:
 * one test per game sees a rule of its own folder answer and its round end by its own state
 * machine or timer.
 */
using LandeVel.App;
using UnityEngine;
using Xunit;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class GamesBTests
    {
        /// <summary>Puts the right index tip (the middle of the five fingertips) at a point, facing +Z.</summary>
        static void Tip(App app, Vector3 at, int frames = 20) => app.Hold(at - new Vector3(0f, 0f, 0.025f), Quaternion.identity, false, frames);

        static Transform Prop(App app) => app.Host.Session.Built.Prop;

        /// <summary>Puts a hand's palm (4.5 cm behind its pointer) at a point, facing +Z.</summary>
        static void Palm(App app, HandSide side, Vector3 at) => app.Hand(side, at + new Vector3(0f, 0f, 0.045f), Quaternion.identity);

        /// <summary>Puts the right index tip at a point, the finger pointing along a direction.</summary>
        static void Point(App app, Vector3 at, Vector3 dir) =>
            app.Hand(HandSide.Right, at - dir.normalized * 0.025f, Quaternion.LookRotation(dir));

        [Fact]
        public void ClamPearlGuard_CageAroundThePearlBlocksAndOpenHandsAreBitten()
        {
            using var app = App.Start();
            app.Launch("clam_pearl_guard");
            var rig = app.Rig<DalroLin.Chapter4.ClamPearlGuard.ClamPearlGuardRig>();
            Transform pearl = Prop(app);
            Tip(app, pearl.position + new Vector3(0f, 0.3f, 0f));

            // An open hand away from the pearl charges the sun, and the strike bites.
            app.Until(() => rig.State.Integrity < 100);
            Assert.Equal(78, rig.State.Integrity);
            Assert.True(rig.State.Charge > 0f);
            Assert.True(rig.Renderer.ShellAngle > 0f);

            // Fingertips wrapped round the pearl close the cage: the next strike is blocked.
            Tip(app, pearl.position, frames: 2);
            app.Until(() => rig.Cage.IsCageClosed);
            app.Until(() => rig.State.Score > 0, 3f);
            Assert.Equal(78, rig.State.Integrity);

            Tip(app, pearl.position + new Vector3(0f, 0.3f, 0f));
            app.Until(() => rig.Fsm.CurrentState == DalroLin.Chapter4.ClamPearlGuard.SessionFSM.State.GameOver, 10f);
            Assert.Equal(0, rig.State.Integrity);
        }

        [Fact]
        public void ContainmentDribble_PalmTapLaunchesTheDragonAndTheClockEndsTheRun()
        {
            using var app = App.Start();
            app.Launch("containment_dribble");
            var rig = app.Rig<DalroLin.Chapter4.ContainmentDribble.ShaftRig>();
            Transform ball = app.PinnedProp();
            float radius = ball.lossyScale.x * 0.5f;

            // A quick palm press into the top of the ball (the palm sits 4.5 cm behind the pointer).
            Quaternion down = Quaternion.LookRotation(Vector3.down, Vector3.forward);
            Vector3 above = ball.position + Vector3.up * (radius + 0.12f - 0.045f);
            app.Hand(HandSide.Right, above, down);
            app.Step(20);
            app.Hand(HandSide.Right, ball.position + Vector3.up * (radius - 0.03f - 0.045f), down);
            app.Step(6);
            app.Hand(HandSide.Right, above, down);
            app.Until(() => rig.Dragon.HeightMm > 30f, 2f);
            Assert.Equal("audio_rising_whoosh", rig.LastCue);

            app.Until(() => rig.Director.TimeRemainingSec <= 0f, 62f);
            Assert.Equal("audio_falling_twonote", rig.LastCue);
        }
    
        [Fact]
        public void DeepSpaceDish_AimedDishShattersSatellitesInAChainAndTheRestEscape()
        {
            using var app = App.Start();
            app.Launch("deep_space_dish");
            app.Step();
            var rig = app.Rig<DalroLin.Chapter4.DeepSpaceDish.DishRig>();
            Transform dish = app.PinnedProp();

            // Spawn3 stands 80 degrees up: the upright dish locks and shatters it.
            app.Until(() => rig.ShatteredCount == 1, 3f);
            Assert.True(rig.Satellites[3].IsShattered);
            Assert.Equal(100, rig.Score);

            // Tilted onto Spawn2, the next shatter carries the chain.
            Vector3 toSpawn2 = dish.parent.Find("Spawn2").position - dish.parent.position;
            dish.rotation = Quaternion.LookRotation(toSpawn2) * Quaternion.Euler(90f, 0f, 0f);
            app.Until(() => rig.ShatteredCount == 2, 4f);
            Assert.Equal(100 + 130, rig.Score);

            app.Until(() => rig.EscapedCount == 2, 25f);
            Assert.Equal(0, rig.Chain);
        }

        [Fact]
        public void ElectronDeflector_HeldBallTapBurstsItsSectorAndAbsorptionsDrainTheCharges()
        {
            using var app = App.Start();
            app.Launch("electron_deflector");
            var rig = app.Rig<DalroLin.Chapter4.ElectronDeflector.ElectronDeflectorRig>();
            Transform ball = app.PinnedProp();
            float r = ball.lossyScale.x * 0.5f;

            // Left thumb on the top pole holds the ball; the right fingertip comes down on the
            // equator in sector 0, where a fresh neutron sits 200 mm out along +Z.
            app.Hand(HandSide.Left, ball.position + Vector3.up * (r + 0.004f) - new Vector3(0.022f, -0.012f, 0.012f), Quaternion.identity);
            Vector3 sector0 = new Vector3(Mathf.Sin(15f * Mathf.Deg2Rad), 0f, Mathf.Cos(15f * Mathf.Deg2Rad));
            Point(app, ball.position + sector0 * (r + 0.05f), -sector0);
            app.Step(20);
            Assert.True(rig.PoleClamp.PolesHeld);
            var neutron = rig.NeutronPool.SpawnNeutron();
            Point(app, ball.position + sector0 * (r - 0.002f), -sector0);
            app.Step(20);
            Assert.True(neutron.HP <= 0);
            Assert.False(neutron.IsAbsorbed);

            app.Until(() => rig.ContainmentDirector.Charges == 0, 120f);
            int spawned = rig.NeutronPool.Neutrons.Count;
            app.Seconds(5f);
            Assert.Equal(spawned, rig.NeutronPool.Neutrons.Count);
        }

        [Fact]
        public void EllipticalOrbit_PalmNudgeLaunchesTheEggWhichCapturesDustThenStalls()
        {
            using var app = App.Start();
            app.Launch("elliptical_orbit");
            app.Step();
            var rig = app.Rig<DalroLin.Chapter4.EllipticalOrbit.CoreRig>();
            Transform core = app.PinnedProp();

            // The egg waits on the Satellite 80 mm out on +X, heading -Z: a palm sweeping slowly
            // along -Z pushes it.
            Vector3 egg = core.position + new Vector3(0.08f, 0f, 0f);
            Assert.True(Vector3.Distance(egg, rig.satelliteSphere.position) < 0.001f);
            for (int k = 0; k < 40; k++)
            {
                Palm(app, HandSide.Right, egg + new Vector3(0f, 0f, 0.05f - k * 0.002f));
                app.Step();
            }
            Assert.True(rig.IsLaunched);
            Assert.Equal(5, rig.Nudge.Tokens);
            Assert.True(rig.Roll.SpeedMmS > 0f);

            // It rolls v^2 / 2a further at 43.39 mm/s^2, over the dust at (56.6, -35.4), and stalls.
            Palm(app, HandSide.Right, egg + Vector3.up * 0.3f);
            float speed = rig.Roll.SpeedMmS;
            float travel = rig.Roll.TotalTravelMm;
            app.Until(() => rig.IsOver, 20f);
            Assert.Equal(travel + speed * speed / (2f * 43.39f), rig.Roll.TotalTravelMm, 1);
            Assert.True(rig.Dust.Particles[7].IsCaptured);
        }

        [Fact]
        public void EquatorialParticleRing_TracedEquatorFiresABoltAndTheClockEndsTheRun()
        {
            using var app = App.Start();
            app.Launch("equatorial_particle_ring");
            var rig = app.Rig<DalroLin.Chapter4.EquatorialParticleRing.EquatorialParticleRingRig>();
            Transform ball = app.PinnedProp();
            float r = ball.lossyScale.x * 0.5f;

            // A quarter turn traced along the equator, then lifted: the bolt leaves along the
            // tangent, toward the target at 180 degrees.
            Vector3 Around(float deg) => new Vector3(Mathf.Cos(deg * Mathf.Deg2Rad), 0f, Mathf.Sin(deg * Mathf.Deg2Rad));
            Point(app, ball.position + Around(0f) * r, -Around(0f));
            app.Step(20);
            for (int deg = 0; deg <= 90; deg += 5)
            {
                Point(app, ball.position + Around(deg) * r, -Around(deg));
                app.Step();
            }
            app.Step(3);
            Point(app, ball.position + Around(90f) * (r + 0.08f), -Around(90f));
            app.Step(10);
            Assert.True(rig.Scoring.HitsCount + rig.Scoring.GrazeCount >= 1);
            Assert.True(rig.Scoring.Score > 0);

            app.Until(() => rig.FSM.State != DalroLin.Chapter4.EquatorialParticleRing.RunState.Active, 125f);
            Assert.Equal(DalroLin.Chapter4.EquatorialParticleRing.RunState.GameOver, rig.FSM.State);
        }

        [Fact]
        public void FingerboardBowl_CarvedWallLaunchesTheSkaterAndMissedLandingsBail()
        {
            using var app = App.Start();
            app.Launch("fingerboard_bowl");
            app.Step();
            var rig = app.Rig<DalroLin.Chapter4.FingerboardBowl.SkateRig>();
            Transform bowl = app.PinnedProp();
            float r = bowl.lossyScale.x * 0.46f;
            Vector3 wall = bowl.position + new Vector3(Mathf.Sin(50f * Mathf.Deg2Rad), -Mathf.Cos(50f * Mathf.Deg2Rad), 0f) * r;

            // Held on the 50 degree wall the skater speeds up, launches and lands clean.
            Point(app, wall, Vector3.down);
            app.Until(() => rig.Score == 1, 3f);
            Assert.Equal("HandPlant", rig.LastTrick);
            Assert.True(Vector3.Distance(wall, rig.SkaterTransform.position) < 0.002f);

            // A fingertip off the wall, 30 cm out below the rim, when the landing is due bails;
            // the third bail ends the run.
            for (int bails = 1; bails <= 3; bails++)
            {
                Point(app, wall, Vector3.down);
                app.Until(() => rig.Skater.IsAirborne, 3f);
                Point(app, wall + Vector3.right * 0.3f, Vector3.down);
                app.Until(() => rig.BailsCount == bails, 3f);
            }
            Assert.True(rig.IsOver);
        }

        [Fact]
        public void FoghornBuoy_OppositePalmPressesSoundTheHornAndTheSwellCapsizesTheBuoy()
        {
            using var app = App.Start();
            app.Launch("foghorn_buoy");
            var rig = app.Rig<DalroLin.Chapter4.FoghornBuoy.FoghornRig>();
            Transform buoy = app.PinnedProp();

            // With no palm on the buoy the sea stays calm while the sharks close in.
            app.Seconds(8f);
            Assert.Equal(0, rig.Simulation.Capsizes);

            // Both palms sink into the dome on its south and north sides at once.
            Palm(app, HandSide.Left, buoy.position + new Vector3(0f, 0.05f, -0.2f));
            Palm(app, HandSide.Right, buoy.position + new Vector3(0f, 0.05f, 0.2f));
            app.Step(20);
            Palm(app, HandSide.Left, buoy.position + new Vector3(0f, 0.05f, -0.05f));
            Palm(app, HandSide.Right, buoy.position + new Vector3(0f, 0.05f, 0.05f));
            app.Step(20);
            Assert.Equal(1, rig.Simulation.CleanRings);
            Assert.All(rig.Simulation.Sharks, s => Assert.True(s.RadiusMm > 200f));

            Palm(app, HandSide.Left, buoy.position + new Vector3(-0.3f, 0.3f, 0f));
            Palm(app, HandSide.Right, buoy.position + new Vector3(0.3f, 0.3f, 0f));
            app.Until(() => rig.Simulation.StormFailed, 40f);
            Assert.Equal(3, rig.Simulation.Capsizes);

            // A failed storm takes no more horns.
            Palm(app, HandSide.Left, buoy.position + new Vector3(0f, 0.05f, -0.05f));
            Palm(app, HandSide.Right, buoy.position + new Vector3(0f, 0.05f, 0.05f));
            app.Step(20);
            Assert.Equal(1, rig.Simulation.CleanRings);
        }

        [Fact]
        public void FusionCoreStabilizer_PalmsAtTheCoreScoreAPulseAndPartingBreaches()
        {
            using var app = App.Start();
            app.Launch("fusion_core_stabilizer");
            var rig = app.Rig<DalroLin.Chapter4.FusionCoreStabilizer.FusionCoreStabilizerRig>();
            Transform core = app.PinnedProp();

            // Palms apart from the core leave it unregistered: the round waits for them.
            Palm(app, HandSide.Left, core.position - new Vector3(0.2f, 0f, 0f));
            Palm(app, HandSide.Right, core.position + new Vector3(0.2f, 0f, 0f));
            app.Seconds(3f);
            Assert.False(rig.IsBreached);

            // Palms 26 mm apart straight across the core register it and hold every meter in band.
            Palm(app, HandSide.Left, core.position - new Vector3(0.013f, 0f, 0f));
            Palm(app, HandSide.Right, core.position + new Vector3(0.013f, 0f, 0f));
            app.Seconds(4.2f);
            Assert.False(rig.IsBreached);
            Assert.True(rig.ContainmentModel.M > 0.5f);
            Assert.True(rig.BurnDirector.TotalScore >= 75);
            Assert.True(rig.ReactorModel.PowerOutput > 0f);

            Palm(app, HandSide.Right, core.position + new Vector3(0.1f, 0f, 0f));
            app.Until(() => rig.IsBreached, 3f);
            Assert.True(rig.ContainmentModel.GraceTimerSec >= 1.5f);
        }

        [Fact]
        public void GalaxyCauldron_StirringPalmSwirlsCloudsAndFlingsACometUntilTheTimerEnds()
        {
            using var app = App.Start();
            app.Launch("galaxy_cauldron");
            app.Step();
            var rig = app.Rig<DalroLin.Chapter4.GalaxyCauldron.CauldronRig>();
            Transform bowl = app.PinnedProp();

            // The palm circles 60 mm out, 30 mm down in the bowl, about half a turn a second.
            for (int k = 0; k < 600 && !rig.Clouds[0].IsDead; k++)
            {
                float a = k * 0.05f;
                Palm(app, HandSide.Right, bowl.position + new Vector3(Mathf.Cos(a) * 0.06f, -0.03f, Mathf.Sin(a) * 0.06f));
                app.Step();
            }
            Assert.True(rig.Stir.IsActive);
            Assert.Contains(rig.Clouds, c => c.IsDead);
            Assert.True(rig.StarsCreated > 0 || rig.Luminosity < 100);
            Assert.True(rig.Score >= 100);

            app.Until(() => rig.IsOver, 95f);
            Assert.Equal(0f, rig.GalaxyTimerSec);
        }

        [Fact]
        public void GeyserVenting_CradledOrangeHoldsPressureAFingertipSealsAVentAndOpenVentsErupt()
        {
            using var app = App.Start();
            app.Hand(HandSide.Left, new Vector3(-0.4f, 1.8f, 0f), Quaternion.identity);
            app.Hand(HandSide.Right, new Vector3(0.4f, 1.8f, 0f), Quaternion.identity);
            app.Step(20);
            app.Launch("geyser_venting");
            var rig = app.Rig<DalroLin.Chapter4.GeyserVenting.VolcanoRig>();
            Transform orange = app.PinnedProp();
            float r = orange.lossyScale.x * 0.5f;

            // Both palms come in on its flanks and cover the orange: time and pressure stand still.
            Palm(app, HandSide.Left, orange.position - new Vector3(r + 0.15f, 0f, 0f));
            Palm(app, HandSide.Right, orange.position + new Vector3(r + 0.15f, 0f, 0f));
            app.Step(20);
            Palm(app, HandSide.Left, orange.position - new Vector3(r + 0.012f, 0f, 0f));
            Palm(app, HandSide.Right, orange.position + new Vector3(r + 0.012f, 0f, 0f));
            app.Step(20);
            float left = rig.Director.TimeRemainingSec;
            app.Seconds(1f);
            Assert.True(rig.Prop.IsCovered);
            Assert.Equal(left, rig.Director.TimeRemainingSec);

            // The right fingertip comes straight down onto vent 6 and holds it until it seals.
            Vector3 vent = rig.Vents.Vents[6].Direction;
            Point(app, orange.position + Vector3.up * 0.3f, -vent);
            app.Step(20);
            Point(app, orange.position + vent * (r + 0.05f), -vent);
            app.Step(20);
            Point(app, orange.position + vent * r, -vent);
            app.Until(() => rig.Director.SealedVentsCount == 1, 2f);
            Assert.Equal("audio_thump_sinter", rig.LastCue);
            Assert.Equal(0, rig.Crust.Cracks);

            app.Hand(HandSide.Left, orange.position + Vector3.up * 0.4f, Quaternion.identity);
            app.Hand(HandSide.Right, orange.position + Vector3.up * 0.4f, Quaternion.identity);
            app.Until(() => rig.Director.State == DalroLin.Chapter4.GeyserVenting.PhaseState.RunOver, 10f);
            Assert.Equal("audio_subbass_boom", rig.LastCue);
        }

        [Fact]
        public void GyroSphereMech_SqueezedSpinDrivesTheMechATapKillsABugAndContactsWreckIt()
        {
            using var app = App.Start();
            app.Launch("gyro_sphere_mech");
            var rig = app.Rig<DalroLin.Chapter4.GyroSphereMech.DomeRig>();
            Transform orange = app.PinnedProp();
            float r = orange.lossyScale.x * 0.5f;

            // Palms squeezed 5 mm into its flanks while the orange rolls about X past 90 degrees,
            // the heading unturned.
            Palm(app, HandSide.Left, orange.position - new Vector3(r - 0.005f, 0f, 0f));
            Palm(app, HandSide.Right, orange.position + new Vector3(r - 0.005f, 0f, 0f));
            app.Step(20);
            for (int k = 1; k <= 30; k++)
            {
                orange.rotation = Quaternion.Euler(k * 4f, 0f, 0f);
                app.Step();
            }
            Assert.True(rig.Gyro.Throttle > 0.5f);
            Assert.NotEqual(Vector3.up, rig.Mech.PositionOnDome);
            Assert.InRange(rig.Mech.HeadingDeg, -0.5f, 0.5f);

            // Turned 17 degrees onto the first bug, a fingertip tap fires once it is in range.
            orange.rotation = Quaternion.Euler(0f, 17f, 0f) * orange.rotation;
            app.Until(() => rig.Bugs.Bugs[0].DistanceMm < 160f, 10f);
            Point(app, orange.position + Vector3.up * (r + 0.05f), Vector3.down);
            app.Step(20);
            Point(app, orange.position + Vector3.up * (r - 0.02f), Vector3.down);
            app.Step(4);
            Point(app, orange.position + Vector3.up * (r + 0.05f), Vector3.down);
            app.Step(6);
            Assert.False(rig.Bugs.Bugs[0].IsAlive);
            Assert.Equal(100, rig.Waves.Score);

            // Turned 160 more, the heading holds at the 150 limit until the left palm lets go: the
            // regrip lets 20 more turn the mech past the limit.
            orange.rotation = Quaternion.Euler(0f, 160f, 0f) * orange.rotation;
            Palm(app, HandSide.Left, orange.position - new Vector3(r + 0.05f, 0f, 0f));
            app.Step(20);
            orange.rotation = Quaternion.Euler(0f, 20f, 0f) * orange.rotation;
            app.Step();
            Assert.InRange(rig.Mech.HeadingDeg, 169.5f, 170.5f);

            app.Until(() => rig.IsOver, 60f);
            Assert.True(rig.Mech.IsDestroyed);
            Assert.Equal("audio_gyro_collapse", rig.LastCue);
        }
    }
}
