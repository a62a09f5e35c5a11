/*
 * Games group D launched through the hub, each driven through the synthetic hands and the prop:
 * one test per game sees a rule of its own folder answer and its round end by its own state
 * machine or timer.
 */
using UnityEngine;
using Xunit;
using C4 = DalroLin.Chapter4;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class GamesDTests
    {
        /// <summary>Pinches the prop where it rests; returns the prop's offset from the pointer.</summary>
        static Vector3 Grab(App app, Transform prop)
        {
            app.Hold(prop.position, Quaternion.identity, false, 20);
            app.Hold(prop.position, Quaternion.identity, true, 5);
            return prop.position - app.Hands.Right.PointerPosition;
        }

        [Fact]
        public void ParatrooperBasket_CapUnderATrooperCatchesAndRecoversItUntilTheDropTimerEnds()
        {
            using var app = App.Start();
            app.Launch("paratrooper_basket");
            var rig = app.Rig<C4.ParatrooperBasket.BasketRig>();
            Transform cap = app.SettledProp();
            Vector3 grip = Grab(app, cap);
            // A fresh trooper drops from 300 mm; the cap is carried under it with its rim 100 mm up.
            int count = rig.Troopers.Count;
            app.Until(() => rig.Troopers.Count > count, 5f);
            var trooper = rig.Troopers[count];
            app.Hold(cap.parent.TransformPoint(new Vector3(trooper.PosMm.x, 100f, trooper.PosMm.y) / 1000f) - grip, Quaternion.identity, true, 10);
            Assert.Equal(Vector3.Angle(cap.up, cap.parent.up), rig.TiltDeg, 1);
            app.Until(() => rig.TroopersRecovered == 1, 3f);
            Assert.True(rig.Score >= 100);
            app.Until(() => rig.DropTimer <= 0f, 301f);
        }

        [Fact]
        public void PhantomShellGame_GroundedShellBlocksTheFairyAndAnExposedOneIsSnatchedUntilTrustRunsOut()
        {
            using var app = App.Start();
            app.Launch("phantom_shell_game");
            var rig = app.Rig<C4.PhantomShellGame.ShellRig>();
            Transform shell = app.SettledProp();
            app.Until(() => rig.Score >= 100, 30f);
            Assert.Equal(3, rig.Trust);
            // Held 2 mm up and slid 30 mm along the board, the shell is no peek, and its two decoys,
            // 55 mm to either side, follow it.
            Vector3 grip = Grab(app, shell);
            Vector3 at = shell.position - grip;
            for (int i = 1; i <= 30; i++) app.Hold(at + new Vector3(0f, 0.002f, 0.001f * i), Quaternion.identity, true);
            app.Step(40);
            Assert.Equal(0, rig.Lift.PeekCount);
            Assert.True(rig.HologramLeft.localPosition.z > 0.015f && rig.HologramRight.localPosition.z > 0.015f);
            Assert.Equal(0.11f, rig.HologramRight.localPosition.x - rig.HologramLeft.localPosition.x, 3);
            // Lifted 30 mm and held past the 1.2 s exposure, the shell is snatched at every strike.
            app.Hold(shell.position + Vector3.up * 0.03f - grip, Quaternion.identity, true, 100);
            Assert.Equal(1, rig.Lift.PeekCount);
            app.Until(() => rig.Trust == 0, 8f);
            Assert.Equal(C4.PhantomShellGame.StrikeOutcome.Snatch, rig.LastStrike);
        }

        [Fact]
        public void PulseCoreReactor_SqueezeWidensTheShieldAndAnOpenCoreBlocksBombsUntilBeamsBreachIt()
        {
            using var app = App.Start();
            app.Launch("pulse_core_reactor");
            var rig = app.Rig<C4.PulseCoreReactor.PulseCoreReactorRig>();
            Transform core = app.SettledProp();
            // A squeeze short of half pressure (pointer 56 mm over the centre) opens with no cycle;
            // after a rest, 0.26 s pressing, 0.3 s holding and 0.25 s releasing make a heartbeat.
            foreach (var (y, frames) in new[] { (0.1f, 20), (0.056f, 12), (0.1f, 72), (0.056f, 24), (0.04f, 16), (0.056f, 24), (0.1f, 4) })
                app.Hold(core.position + Vector3.up * y, Quaternion.identity, false, frames);
            Assert.Equal(1, rig.RhythmClassifier.ValidCycleCount);
            // Both tips deep inside the core close the aperture fully.
            app.Hold(core.position, Quaternion.identity, false, 30);
            Assert.Equal(1f, rig.GripSolver.Pressure);
            Assert.Equal(160f, rig.ShieldController.RadiusMm);
            // Let go: the thin shield stops bombs and lets beams through.
            app.Hold(core.position + new Vector3(0f, 0.2f, -0.2f), Quaternion.identity, false, 30);
            app.Until(() => rig.CoreStateMachine.IsGameOver, 120f);
            Assert.True(rig.ScoreSystem.TotalScore >= 100);
            Assert.False(rig.ThreatDirector.IsActive);
        }

        [Fact]
        public void ScarabCanyon_LevelPalmHoldsTheMarbleAsOrbsPassAndARolledPalmSpillsEveryLife()
        {
            using var app = App.Start();
            app.Launch("scarab_canyon");
            var rig = app.Rig<C4.ScarabCanyon.ScarabCanyonRig>();
            Transform board = app.Host.Session.Built.Root.transform;
            // The palm rests 20 mm over the board, rolled half a degree: inside the dead zone.
            Quaternion level = board.rotation * Quaternion.Euler(0f, 0f, -0.5f);
            Vector3 at = board.TransformPoint(new Vector3(0f, 0.02f, 0f)) + level * Vector3.forward * 0.045f;
            app.Hold(at, level, false, 200);
            Assert.Equal(3, rig.RunDirector.Lives);
            Assert.True(rig.RunDirector.Score >= 50);
            // Raised 30 mm more, past the 40 mm pause, the rolled palm spills nothing.
            app.Hold(at + board.up * 0.03f, level * Quaternion.Euler(0f, 0f, -5f), false, 144);
            Assert.Equal(3, rig.RunDirector.Lives);
            app.Hold(at, level * Quaternion.Euler(0f, 0f, -5f));
            app.Until(() => rig.RunDirector.Lives == 0, 5f);
        }

        [Fact]
        public void SingingBowlSanctuary_RubbingTheRimAtTheResonantLapRipplesLocustsAwayUntilThePetalsAreEaten()
        {
            using var app = App.Start();
            app.Launch("singing_bowl_sanctuary");
            var rig = app.Rig<C4.SingingBowlSanctuary.SingingBowlRig>();
            Transform bowl = app.SettledProp();
            Vector3 c = bowl.position;
            float r = bowl.lossyScale.x * 0.5f;
            // The fingertip, 2.5 cm ahead of the pointer, laps the rim once per 1.963 s.
            for (int i = 0; i < 400; i++)
            {
                float a = i * App.Frame / 1.963f * 2f * Mathf.PI;
                app.Hold(c + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r - Vector3.forward * 0.025f, Quaternion.identity);
            }
            Assert.True(rig.Resonance.AmplitudeA > 0.5f);
            Assert.True(rig.Score >= 100);
            Assert.Equal(6, rig.Petals);
            app.Hold(c + Vector3.up * 0.3f, Quaternion.identity);
            app.Until(() => rig.Petals == 0, 30f);
        }

        [Fact]
        public void SnappingTurtleBunker_PressOppositeTheBeetleRaisesTheBitingSideAndUnbittenBeetlesWearTheShellDown()
        {
            using var app = App.Start();
            app.Launch("snapping_turtle_bunker");
            var rig = app.Rig<C4.SnappingTurtleBunker.TurtleRig>();
            Transform shell = app.SettledProp();
            // The fingertip sinks 25 mm into the shell's flank, 30 degrees up, opposite the beetle.
            float a = C4.SnappingTurtleBunker.SectorClassifier.GetOppositeSector(rig.BeetleSector) * 90f * Mathf.Deg2Rad;
            Vector3 dir = new Vector3(Mathf.Sin(a) * 0.866f, 0.5f, Mathf.Cos(a) * 0.866f);
            app.Hold(shell.position + dir * (shell.lossyScale.x * 0.5f - 0.025f) - Vector3.forward * 0.025f, Quaternion.identity, false, 30);
            Assert.True(rig.Tilt.CurrentTiltDeg >= 3f);
            app.Until(() => rig.Score == 100, 8f);
            Assert.Equal(3, rig.Integrity);
            app.Hold(shell.position + Vector3.up * 0.3f, Quaternion.identity);
            app.Until(() => rig.Integrity == 0, 25f);
            Assert.Equal(2, rig.CurrentTide);
        }

        [Fact]
        public void SubSurfaceHovercraft_PushedCraftHarpoonsTheMineAheadAndTheRestSinkIt()
        {
            using var app = App.Start();
            app.Launch("sub_surface_hovercraft");
            var rig = app.Rig<C4.SubSurfaceHovercraft.HovercraftRig>();
            Transform craft = app.SettledProp();
            Assert.Equal(C4.SubSurfaceHovercraft.ChannelState.RUN, rig.StateMachine.CurrentState);
            // Reached from the side and set down 5 cm along the board's x, the craft thrusts down
            // the channel; a fingertip sliding down on it would scroll the depth band.
            app.Hold(craft.position - craft.right * 0.12f, Quaternion.identity, false, 20);
            Vector3 grip = Grab(app, craft);
            Vector3 at = craft.position - grip + craft.parent.right * 0.05f;
            app.Hold(at, Quaternion.identity, true, 20);
            app.Hold(at, Quaternion.identity, false, 10);
            // A level touch on its left half fires a harpoon along the heading at the first mine.
            app.Hold(craft.position - craft.right * 0.12f - Vector3.forward * 0.025f, Quaternion.identity, false, 20);
            app.Hold(craft.position - craft.right * 0.03f - Vector3.forward * 0.025f, Quaternion.identity, false, 20);
            Assert.Equal(0, rig.Sonar.CurrentBand);
            Assert.Equal(1, rig.Harpoons.TotalHits);
            Assert.Equal(34, rig.Combo.TotalScore);
            app.Hold(at + Vector3.up * 0.1f, Quaternion.identity);
            app.Until(() => rig.StateMachine.CurrentState == C4.SubSurfaceHovercraft.ChannelState.GAME_OVER, 40f);
            Assert.Equal(2, rig.StateMachine.CurrentChannel);
        }

        [Fact]
        public void TardigradePond_TapsBehindATardigradeRippleItOntoTheAlgaeAndTheDropletEnds()
        {
            using var app = App.Start();
            app.Launch("tardigrade_pond");
            var rig = app.Rig<C4.TardigradePond.PondRig>();
            Transform bowl = app.SettledProp();
            float water = app.Host.Session.Built.Root.transform.Find("WaterSurface").position.y;
            float mPerMm = bowl.lossyScale.x * 0.5f / C4.TardigradePond.TardigradePondConfig.OuterRadiusMm;
            var t = rig.Creatures[0];
            for (int i = 0; i < 40 && !t.IsSaved; i++)
            {
                // Each fingertip dip lands 3 mm behind the tardigrade, seen from the algae.
                Vector2 src = t.PosMm + (t.PosMm - rig.AlgaeMm).normalized * 3f;
                Vector3 at = new Vector3(bowl.position.x + src.x * mPerMm, water, bowl.position.z + src.y * mPerMm) - Vector3.forward * 0.025f;
                app.Hold(at + Vector3.up * 0.01f, Quaternion.identity, false, 8);
                app.Hold(at - Vector3.up * 0.01f, Quaternion.identity, false, 8);
            }
            Assert.True(t.IsSaved);
            Assert.True(rig.Score >= 100);
            app.Until(() => rig.DropletTimerSec <= 0f, 45f);
        }

        [Fact]
        public void TempleBell_TapsRingTheBellAndDriveTheSpiritOffUntilAStillBellLosesIt()
        {
            using var app = App.Start();
            app.Launch("temple_bell");
            var rig = app.Rig<C4.TempleBell.BellRig>();
            Transform bell = app.SettledProp();
            Vector3 crown = bell.position + Vector3.up * (bell.lossyScale.x * 0.5f) - Vector3.forward * 0.025f;
            // The fingertip presses 1 cm into the crown and lifts clear, again and again.
            for (int i = 0; i < 60 && rig.Score == 0; i++)
            {
                app.Hold(crown - Vector3.up * 0.01f, Quaternion.identity, false, 6);
                app.Hold(crown + Vector3.up * 0.03f, Quaternion.identity, false, 6);
            }
            Assert.True(rig.Score >= 100);
            // Once the rings are gone, a spirit within 30 mm holds while the rim swings 3.5 mm,
            // through its rest and back, and is lost once the swing dies below 1.5 mm.
            app.Until(() => rig.ActiveRings.Count == 0, 2f);
            rig.SpiritDistMm = 20f;
            rig.Pendulum.BetaDotRadS = 6f;
            app.Step(12);
            Assert.False(rig.SpiritLost);
            app.Until(() => rig.SpiritLost, 1f);
        }
    }
}
