/*
 * Runs the turtle game's frame loop. While not paused, each frame first counts down the bite-chain
 * frenzy window and then poses the shell from the tilt state's current angle and contact azimuth.
 * Bites are logged through ChainTracker.RegisterBite, which keeps only the last 4 seconds of
 * timestamps and opens a 2-second frenzy whenever three or more fall inside that span.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.SnappingTurtleBunker
{
    public class TurtleRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform ShellTransform;   // 甲壳 localRotation 绕接触点倾斜
        public Transform HeadTransform;

        [Header("State")]
        public TiltDynamics Tilt = new TiltDynamics();
        public ApexSealDetector Apex = new ApexSealDetector();
        public ChainTracker Chain = new ChainTracker();

        public int Integrity = 3;
        public int Score = 0;
        public int CurrentTide = 1;
        public bool IsPaused = false;

        void Update()
        {
            if (IsPaused) return;
            float dt = Time.deltaTime;

            // Step 1: 连锁追踪器衰减
            Chain.Step(dt);

            // Step 2: 甲壳渲染接触点倾斜
            if (ShellTransform != null) {
                ShellTransform.localRotation = Quaternion.Euler(
                    Tilt.CurrentTiltDeg, Tilt.ContactAzimuthDeg, 0f);
            }
        }
    }

    public class ChainTracker
    {
        private List<float> biteTimes = new List<float>();
        public bool IsFrenzy = false;
        public float FrenzyTimer = 0f;

        public void RegisterBite(float timeNow)
        {
            biteTimes.Add(timeNow);
            // RemoveAll runs after Add, so the new bite is always counted; for example, bites at
            // 1, 3 and 4.5 s all stay within 4 s of 4.5 and trigger frenzy, and another bite
            // during frenzy restarts the 2 s timer.
            biteTimes.RemoveAll(t => (timeNow - t) > 4f); // 识别 4 秒覆盖连锁
            if (biteTimes.Count >= 3) {
                IsFrenzy = true;
                FrenzyTimer = 2.0f;
            }
        }

        public void Step(float dt)
        {
            if (IsFrenzy) {
                FrenzyTimer -= dt;
                if (FrenzyTimer <= 0f) IsFrenzy = false;
            }
        }
    }
}
