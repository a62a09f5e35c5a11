/*
 * Games group D launched through the hub, each driven through the synthetic hands and the prop:
 * one test per game sees a rule of its own folder answer and its round end by its own state
 * machine or timer.
 */
using System;
using LandeVel.App;
using UnityEngine;
using Xunit;
using C4 = DalroLin.Chapter4;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class GamesDTests
    {
        static void Until(App app, Func<bool> done, float seconds = 8f)
        {
            for (int i = 0; i < seconds / App.Frame && !done(); i++) app.Step();
            Assert.True(done());
        }

        /// <summary>The prop, once it has settled on the board.</summary>
        static Transform Prop(App app)
        {
            app.Step(30);
            return app.Host.Session.Built.Prop;
        }

        /// <summary>Holds the right hand's pointer at a pose for some frames.</summary>
        static void Hold(App app, Vector3 at, Quaternion rotation, bool pinch = false, int frames = 1)
        {
            app.Hand(HandSide.Right, at, rotation, pinch);
            app.Step(frames);
        }

        /// <summary>Pinches the prop where it rests; returns the prop's offset from the pointer.</summary>
        static Vector3 Grab(App app, Transform prop)
        {
            Hold(app, prop.position, Quaternion.identity, false, 20);
            Hold(app, prop.position, Quaternion.identity, true, 5);
            return prop.position - app.Hands.Right.PointerPosition;
        }

        [Fact]
        public void ParatrooperBasket_CapUnderATrooperCatchesAndRecoversItUntilTheDropTimerEnds()
        {
            using var app = App.Start();
            app.Launch("paratrooper_basket");
            var rig = app.Rig<C4.ParatrooperBasket.BasketRig>();
            Transform cap = Prop(app);
            Vector3 grip = Grab(app, cap);
            // A fresh trooper drops from 300 mm; the cap is carried under it with its rim 100 mm up.
            int count = rig.Troopers.Count;
            Until(app, () => rig.Troopers.Count > count, 5f);
            var trooper = rig.Troopers[count];
            Hold(app, cap.parent.TransformPoint(new Vector3(trooper.PosMm.x, 100f, trooper.PosMm.y) / 1000f) - grip, Quaternion.identity, true, 10);
            Assert.Equal(Vector3.Angle(cap.up, cap.parent.up), rig.TiltDeg, 1);
            Until(app, () => rig.TroopersRecovered == 1, 3f);
            Assert.True(rig.Score >= 100);
            Until(app, () => rig.DropTimer <= 0f, 301f);
        }
        [Fact]
        public void PhantomShellGame_GroundedShellBlocksTheFairyAndAnExposedOneIsSnatchedUntilTrustRunsOut()
        {
            using var app = App.Start();
            app.Launch("phantom_shell_game");
            var rig = app.Rig<C4.PhantomShellGame.ShellRig>();
            Transform shell = Prop(app);
            Until(app, () => rig.Score >= 100, 30f);
            Assert.Equal(3, rig.Trust);
            // Lifted 30 mm and held past the 1.2 s exposure, the shell is snatched at every strike.
            Vector3 grip = Grab(app, shell);
            Hold(app, shell.position + Vector3.up * 0.03f - grip, Quaternion.identity, true, 100);
            Assert.Equal(1, rig.Lift.PeekCount);
            Until(app, () => rig.Trust == 0, 8f);
            Assert.Equal(C4.PhantomShellGame.StrikeOutcome.Snatch, rig.LastStrike);
        }

        [Fact]
        public void PulseCoreReactor_SqueezeWidensTheShieldAndAnOpenCoreBlocksBombsUntilBeamsBreachIt()
        {
            using var app = App.Start();
            app.Launch("pulse_core_reactor");
            var rig = app.Rig<C4.PulseCoreReactor.PulseCoreReactorRig>();
            Transform core = Prop(app);
            // Both tips deep inside the core close the aperture fully.
            Hold(app, core.position, Quaternion.identity, false, 30);
            Assert.Equal(1f, rig.GripSolver.Pressure);
            Assert.Equal(160f, rig.ShieldController.RadiusMm);
            // Let go: the thin shield stops bombs and lets beams through.
            Hold(app, core.position + new Vector3(0f, 0.2f, -0.2f), Quaternion.identity, false, 30);
            Until(app, () => rig.CoreStateMachine.IsGameOver, 120f);
            Assert.True(rig.ScoreSystem.TotalScore >= 100);
            Assert.False(rig.ThreatDirector.IsActive);
        }
    }
}
