/*
 * Games group E launched through the hub, each driven through the synthetic hands and the prop:
 * one test per game sees a rule of its own folder answer and its round end by its own state
 * machine or timer.
 */
using LandeVel.App;
using UnityEngine;
using Xunit;
using C4 = DalroLin.Chapter4;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class GamesETests
    {
        static readonly Quaternion Down = Quaternion.Euler(90f, 0f, 0f);

        [Fact]
        public void TortoiseBastion_PalmHeldOnTheShellFiresTheCannonAndFireballsEndTheSiege()
        {
            using var app = App.Start();
            app.Launch("tortoise_bastion");
            var sim = app.Rig<C4.TortoiseBastion.TortoiseRig>().Simulation;
            Transform shell = app.SettledProp();
            // The palm, 4.5 cm behind a pointer aimed down, presses 2 cm into the shell's crown
            // for a second; the unturned cannon points at the first dragon.
            Vector3 crown = shell.position + Vector3.up * (shell.lossyScale.x * 0.5f - 0.02f);
            app.Hold(crown + Vector3.up * 0.2f, Down, false, 20);
            app.Hold(crown - Vector3.up * 0.045f, Down, false, 80);
            app.Hold(crown + Vector3.up * 0.2f, Down, false, 20);
            Assert.True(sim.CannonFired);
            Assert.Equal(2, sim.Dragons[0].Hp);
            app.Until(() => sim.SiegeEnded, 90f);
            Assert.Equal(0, sim.Integrity);
        }

        [Fact]
        public void TrenchRunGlobe_BallTurnedUnderTheReadHeadDivesAtThePortAndAWallCrashFailsTheSector()
        {
            using var app = App.Start();
            app.Launch("trench_run_globe");
            var rig = app.Rig<C4.TrenchRunGlobe.StationRig>();
            Transform ball = app.SettledProp();
            // Brought in along the equator, the pinching hand turns the ball about its axis with
            // the index tip resting on the trench: two laps at speed bring it centred onto the
            // exhaust port, and the dive refills the shields for the next sector.
            Vector3 at = ball.position;
            Quaternion east = Quaternion.Euler(0f, 90f, 0f);
            app.Hold(at - Vector3.right * 0.2f, east, false, 40);
            app.Hold(at, east, false, 40);
            app.Hold(at, east, true, 5);
            for (float a = 0f; rig.Director.SuccessfulDives == 0 && a < 1080f; a += 10f)
                app.Hold(at, Quaternion.AngleAxis(a, Vector3.up) * east, true);
            Assert.Equal(1, rig.Director.SuccessfulDives);
            Assert.Equal(3f, rig.Director.Shields);
            // Released, the index tip rests in the ball 20 mm above the trench: the wall scrape
            // wears the shields at one a second, whatever the frame rate.
            app.Hold(at + Vector3.up * 0.02f, east, false, 36);
            Assert.InRange(rig.Director.Shields, 2.4f, 2.6f);
            app.Until(() => rig.Director.IsSectorFailed, 3f);
        }

        [Fact]
        public void TrilobiteMarch_GallopingTapsAdvanceTheMarchAndMissedCurlsEndIt()
        {
            using var app = App.Start();
            app.Launch("trilobite_march");
            var rig = app.Rig<C4.TrilobiteMarch.TrilobiteRig>();
            Transform shell = app.SettledProp();
            // Pointers aimed down put each index tip beside the crown; a tap dips it 8 mm in for
            // three frames. Left, left, right, about 85 ms apart, is one gallop.
            Vector3 crown = shell.position + Vector3.up * (shell.lossyScale.y * 0.5f + 0.025f);
            Vector3 lift = Vector3.up * 0.015f, dip = Vector3.down * 0.008f, side = Vector3.right * 0.004f;
            app.Hand(HandSide.Left, crown - side + lift, Down);
            app.Hold(crown + side + lift, Down, false, 40);
            foreach (HandSide hand in new[] { HandSide.Left, HandSide.Left, HandSide.Right })
            {
                Vector3 at = hand == HandSide.Left ? crown - side : crown + side;
                app.Hand(hand, at + dip, Down);
                app.Step(3);
                app.Hand(hand, at + lift, Down);
                app.Step(3);
            }
            Assert.Equal(24f, rig.Gait.DistanceMm);
            // Never curled, the trilobite loses a plate to each sweep until the march ends.
            app.Until(() => rig.Director.Plates == 0, 30f);
        }

        [Fact]
        public void VortexWobbler_RimWalkInPhasePumpsTheVortexUntilDebrisBreachesTheHull()
        {
            using var app = App.Start();
            app.Launch("vortex_wobbler");
            var rig = app.Rig<C4.VortexWobbler.VortexRig>();
            Transform top = app.SettledProp();
            // The index tip, 5 mm inside the rim and aimed at the axis, walks to and fro across
            // the wobbler's unturned heading on +z.
            float r = top.lossyScale.x * 0.5f - 0.005f;
            for (int i = 0; i < 160; i++)
            {
                float a = Mathf.Abs(Mathf.Repeat(i * 2f, 160f) - 80f) - 40f;
                app.Hold(top.position + Quaternion.Euler(0f, a, 0f) * Vector3.forward * (r + 0.025f), Quaternion.Euler(0f, 180f + a, 0f));
            }
            Assert.True(rig.Rock.AmplitudeDeg > 20f);
            Assert.True(rig.Airlock.PodsDocked > 0);
            app.Until(() => rig.Airlock.HullPips == 0, 5f);
        }

        [Fact]
        public void WeebleSumo_PalmPressLungesIntoAnImpRingingItOutAndTheBoutEndsWhenNoImpIsLeft()
        {
            using var app = App.Start();
            app.Launch("weeble_sumo");
            var rig = app.Rig<C4.WeebleSumo.WeebleRig>();
            Transform sumo = app.SettledProp();
            // The palm hovers over the sumo's -x shoulder until the imp coming from +x is 55 mm
            // away, presses 15 mm in to a full charge and lifts: the lunge slides the sumo at it.
            Vector3 shoulder = sumo.position + new Vector3(-0.03f, 0.03f, 0f) - Vector3.up * 0.045f;
            app.Hold(shoulder + Vector3.up * 0.06f, Down, false, 10);
            app.Until(() => rig.Imps.Imps[0].Position.magnitude < 0.055f, 3f);
            app.Hold(shoulder, Down, false, 12);
            app.Hold(shoulder + Vector3.up * 0.06f, Down, false, 30);
            Assert.Equal(1, rig.Imps.RingOutCount);
            Assert.True(rig.Combo.TotalScore > 150);
            // The other imps push the sumo and are spent; with none left the bout ends, and the
            // next fight starts at full stability.
            app.Until(() => rig.StateMachine.CurrentState == C4.WeebleSumo.BoutState.BOUT_END, 5f);
            Assert.True(rig.Stability.Value < 100);
            app.Until(() => rig.StateMachine.CurrentBout == 2 && rig.StateMachine.CurrentState == C4.WeebleSumo.BoutState.FIGHT, 5f);
            Assert.Equal(100, rig.Stability.Value);
            // Three topples and a push on the emptied meter lose this bout alone: the third follows.
            for (int i = 0; i < 3; i++) rig.Stability.ApplyToppleLoss();
            rig.Stability.ApplyImpPush();
            app.Until(() => rig.StateMachine.CurrentBout == 3 && rig.StateMachine.CurrentState == C4.WeebleSumo.BoutState.FIGHT, 5f);
            Assert.Equal(1, rig.Stability.LossesCount);
        }

        [Fact]
        public void WorryStoneSpirit_ThumbPressedOnAFragmentWearsItBareBeforeTheTideEnds()
        {
            using var app = App.Start();
            app.Launch("worry_stone_spirit");
            var rig = app.Rig<C4.WorryStoneSpirit.StoneRig>();
            Transform stone = app.SettledProp();
            // The thumb tip rests 15% deep over the first fragment's grid cell, centred at latitude
            // 16.9 and longitude 1.9; held there it wears the fragment's patch bare.
            Vector3 dir = Quaternion.Euler(0f, -1.875f, 16.875f) * Vector3.right;
            Vector3 thumb = stone.TransformPoint(dir * 0.5f * 0.85f);
            app.Hold(thumb - new Vector3(0.022f, -0.012f, 0.012f), Quaternion.identity);
            app.Until(() => rig.Fragments.RevealedCount == 1, 20f);
            Assert.Equal(200, rig.Combo.TotalScore);
            app.Hold(thumb + Vector3.up * 0.2f, Quaternion.identity);
            app.Until(() => rig.StateMachine.CurrentState == C4.WorryStoneSpirit.TideState.TIDE_END, 40f);
            Assert.Equal(9, rig.Fragments.LostCount);
        }
    }
}
