/*
 * Scarab Buckler launched through the host: a volley met face-on by the wrist-aimed carapace
 * scores, one met by the back of the shield hurts, and rim scatters heat the shield into a lockout
 * that lets volleys through until it vents.
 */
using DalroLin.Chapter4.ScarabBuckler;
using LandeVel.App;
using UnityEngine;
using Xunit;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class ScarabBucklerTests
    {
        [Fact]
        public void VolleysScoreHurtAndOverheatTheShield()
        {
            using var app = App.Start();
            var at = new Vector3(0f, 1.3f, 0.3f);
            app.Hand(HandSide.Right, at, Quaternion.identity);
            app.Launch("scarab_buckler");
            var rig = app.Rig<BucklerRig>();
            Transform prop = app.PinnedProp();
            Quaternion board = prop.parent.rotation;

            // A 10 degree wrist turn aims 28 degrees further, so the prop faces 28 degrees short of
            // the shooter and the volley goes straight back to it.
            app.Until(() => rig.State == WaveState.INBOUND && rig.Volleys.Announced);
            Vector3 shooter = board * CarapaceFace.FanTarget(rig.Volleys.SourceIndex);
            app.Hand(HandSide.Right, at, Quaternion.AngleAxis(10f, Vector3.up));
            prop.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(-28f, Vector3.up) * shooter) * Quaternion.Euler(90f, 0f, 0f);
            app.Until(() => rig.Volleys.Fired == 1);
            Assert.Equal(0f, Vector3.Angle(rig.bucklerRimTransform.up, shooter), 1);
            Assert.Equal(1, rig.TargetHits);
            Assert.Equal(BucklerRig.FanTargetScore, rig.Score);

            prop.rotation = board * Quaternion.Euler(180f, 0f, 0f);
            app.Until(() => rig.Volleys.Fired == 2);
            Assert.Equal(1, rig.TorsoHits);
            Assert.Contains(BucklerEvent.TorsoDamage, rig.Feedback.Events);

            // Lying flat, the face meets the raised volleys past its rim tilt: each scatters and heats.
            prop.rotation = board;
            app.Until(() => rig.Heat.Locked, 12f);
            Assert.Contains(BucklerEvent.RimScatter, rig.Feedback.Events);
            Assert.Contains(BucklerEvent.OverheatLockout, rig.Feedback.Events);
            app.Until(() => !rig.Heat.Locked);
            Assert.Contains(BucklerEvent.HeatVented, rig.Feedback.Events);
            Assert.True(rig.Heat.Heat < 0.01f);
            Assert.Equal(WaveState.GAME_OVER, rig.State);
        }
    }
}
