/*
 * Runs the turtle game's frame loop. While not paused, each frame first counts down the bite-chain
 * frenzy window, then reads the fingertip's press into the shell: near the apex it feeds the seal,
 * elsewhere the tilt toward its azimuth (held level while sealed). One beetle at a time crawls in
 * from 120 mm in a random sector at 20 mm/s (x0.75 in a frenzy); the bite takes it when the
 * raised sector, opposite the pressed one, faces it, for 100 points, and a beetle reaching the
 * shell costs one integrity unless the apex is sealed. Every three beetles start the next tide,
 * and the round ends with no integrity left. The turtle's head shows the shell's lean. Bites are
 * logged through ChainTracker.RegisterBite, which keeps only the last 4 seconds of timestamps and
 * opens a 2-second frenzy whenever three or more fall inside that span.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.SnappingTurtleBunker
{
    public class TurtleRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform ShellTransform;   // The shell: the player's prop, pressed by the fingertip
        public Transform HeadTransform;
        public Transform TurtleHeadTransform;
        public Transform IndexTipTransform;

        [Header("State")]
        public TiltDynamics Tilt = new TiltDynamics();
        public ApexSealDetector Apex = new ApexSealDetector();
        public ChainTracker Chain = new ChainTracker();

        public int Integrity = 3;
        public int Score = 0;
        public int CurrentTide = 1;
        public bool IsPaused = false;
        public int BeetleSector;
        public float BeetleDistMm = 120f;
        public int BeetlesThisTide;

        void Update()
        {
            if (IsPaused || Integrity <= 0) return;
            float dt = Time.deltaTime;

            // The chain tracker's frenzy counts down.
            Chain.Step(dt);

            // The fingertip's depth into the shell, scaled to the 22 mm model shell,
            // presses at 0.1 N per mm; within a quarter radius of the axis it is the apex.
            float sideForce = 0f, apexForce = 0f, azimuth = Tilt.ContactAzimuthDeg;
            if (ShellTransform != null && IndexTipTransform != null)
            {
                float r = ShellTransform.lossyScale.x * 500f;
                Vector3 d = (IndexTipTransform.position - ShellTransform.position) * 1000f;
                float force = Mathf.Max(0f, r - d.magnitude) * SnappingTurtleConfig.OuterRadiusMm / r * 0.1f;
                if (new Vector2(d.x, d.z).magnitude <= r * 0.25f) apexForce = force;
                else if (force > 0f) { sideForce = force; azimuth = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg; }
            }
            Apex.Step(apexForce, dt);
            Tilt.Step(Apex.IsSealed ? 0f : sideForce, azimuth, dt);

            // The raised sector bites the beetle; one that reaches the shell hurts.
            BeetleDistMm -= 20f * (Chain.IsFrenzy ? SnappingTurtleConfig.SnapFrenzySpeedMultiplier : 1f) * dt;
            int raised = SectorClassifier.GetOppositeSector(SectorClassifier.ClassifySector(Tilt.ContactAzimuthDeg));
            bool bitten = BiteController.EvaluateBite(Tilt.CurrentTiltDeg, raised, BeetleSector, BeetleDistMm);
            if (bitten || BeetleDistMm <= 0f)
            {
                if (bitten) { Score += 100; Chain.RegisterBite(Time.time); }
                else if (!Apex.IsSealed) Integrity--;
                BeetleSector = Random.Range(0, 4);
                BeetleDistMm = 120f;
                if (++BeetlesThisTide >= 3) { BeetlesThisTide = 0; CurrentTide++; }
            }

            // The head shows the contact tilt (the shell is the player's prop)
            if (TurtleHeadTransform != null) {
                TurtleHeadTransform.localRotation = Quaternion.Euler(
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
            biteTimes.RemoveAll(t => (timeNow - t) > 4f); // A chain spans 4 seconds
            if (biteTimes.Count >= 3) {
                IsFrenzy = true;
                FrenzyTimer = SnappingTurtleConfig.SnapFrenzyDurationSec;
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
