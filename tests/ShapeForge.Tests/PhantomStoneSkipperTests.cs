/*
 * phantom_stone_skipper through the host: the synthetic right hand takes the stone between its thumb
 * and index tips, lifts it, flicks it along the water and opens, then taps the water in the first
 * contact's window (a skip that scores) and lets the second window pass (the stone sinks).
 */
using DalroLin.Chapter4.PhantomStoneSkipper;
using LandeVel.App;
using UnityEngine;
using Xunit;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class PhantomStoneSkipperTests
    {
        // Rolled so that the thumb tip sits level with the index tip, 25 mm across and 13 mm back.
        static readonly Quaternion Level = Quaternion.Euler(0f, 0f, 28.6f);

        [Fact]
        public void FlickSkipsOnATapAndSinksOnAMiss()
        {
            using var app = App.Start();
            app.Launch("phantom_stone_skipper");
            var rig = app.Rig<SkipRig>();
            app.Seconds(1f);

            // Both tips 12 mm over the stone's top, either side of its centre.
            Vector3 hand = rig.stone.position + new Vector3(-0.0125f, rig.stone.lossyScale.y * 0.5f + 0.012f, -0.0185f);
            app.Hand(HandSide.Right, hand, Level);
            app.Seconds(0.4f);
            Assert.Equal(SkipState.Gripped, rig.State);

            // Pinch, carry it up and to the water's -x end, flick it along +x, then open upwards.
            Move(app, ref hand, Vector3.zero, 3);
            Move(app, ref hand, new Vector3(-0.2f, 0.2f, 0f), 72);
            Move(app, ref hand, Vector3.zero, 20);
            Move(app, ref hand, new Vector3(0.075f, 0f, 0f), 18);
            app.Hand(HandSide.Right, hand + Vector3.up * 0.1f, Level);
            app.Step();
            Assert.Equal(SkipState.Skipping, rig.State);

            // The index tip waits 5 mm over the water, beside the run, and dips in once a window opens.
            float top = rig.water.position.y + rig.water.lossyScale.y * 0.5f;
            Vector3 ready = new Vector3(rig.water.position.x, top + 0.005f, rig.water.position.z + 0.035f);
            app.Hand(HandSide.Right, ready, Level);
            for (int i = 0; i < 60 && rig.Judge.WindowAgeSec < 0f; i++) app.Step();
            Assert.Null(rig.LastRating);
            app.Hand(HandSide.Right, ready + Vector3.down * 0.025f, Level);
            for (int i = 0; i < 14 && rig.LastRating == null; i++) app.Step();
            Assert.Equal(1, rig.HopCount);
            Assert.Equal(SkipRig.PerfectPoints, rig.Score);

            app.Hand(HandSide.Right, ready + Vector3.up * 0.03f, Level);
            for (int i = 0; i < 72 && rig.State == SkipState.Skipping; i++) app.Step();
            Assert.Equal(SkipState.Sunk, rig.State);
            Assert.Equal(TapRating.Miss, rig.LastRating);
            Assert.Equal(1, rig.BestHops);
        }

        /// <summary>Moves the pinching hand by delta over the given frames, one even step a frame.</summary>
        static void Move(App app, ref Vector3 hand, Vector3 delta, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                hand += delta / frames;
                app.Hold(hand, Level, true);
            }
        }
    }
}
