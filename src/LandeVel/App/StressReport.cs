/*
 * Defines the serializable shapes of a stress-run report: one StressGameEntry per game, and a
 * StressReport. The report holds run settings, totals, frame timing, garbage-collection counts,
 * seating and exit checks, before-and-after resource counts and a failure list. Neither type has
 * behaviour. Both are marked Serializable with public fields, so JsonUtility can write and read
 * them with the field names as keys.
 */
using System;
using System.Collections.Generic;

namespace LandeVel.App
{
    [Serializable]
    public sealed class StressGameEntry
    {
        public string slug;
        public string objective;
        public float sizeMeters;
        public bool spawned;
        public bool grabbedByAutoplay;
        public float scoreAt30s;
        public float target;
        public bool won;
        public bool lost;
        public string loseReason;
        public string lastPenalty;
        public int penalties;
        public float integrityAt30s;
        public float maxPropDistance;
        public bool propNaN;
        public float frameAvgMs;
        public float frameP99Ms;
        public float frameMaxMs;
        public float gcAllocKbPerFrame;
        public float playRadiusMeters;
        public string farthestRenderer;
        public float headDistanceMeters;
        public float angularSpanDeg;
        public float maxHandFromHeadMeters;
        public float exitClearanceMeters;
        public bool exitButtonWorked;
        public bool seatedOk;
        /// <summary>
        /// Defaults to -1, so an entry with no recorded reward time reports -1 rather than a
        /// valid-looking 0.
        /// </summary>
        public float firstRewardSeconds = -1f;
    }

    [Serializable]
    public sealed class StressReport
    {
        public string timestamp;
        public float playSecondsPerGame;
        public float timeScale;
        public int games;
        public int spawned;
        public int rewardedWithin30s;
        public int grabbedByAutoplay;
        public int wins;
        public int propNaN;
        public int churnLaunches;
        public int churnPasses;
        public int abuseCases;
        public int abuseFailures;
        public int errorLogs;
        public string[] errorSamples;
        public int hangs;

        public float frameAvgMs;
        public float frameP95Ms;
        public float frameP99Ms;
        public float frameMaxMs;
        public int framesOver16_6ms;
        public int gcCollectionsPhase1;
        public float gcPerGameSecond;

        public int busStopPass;
        public int airplaneSeatPass;
        public int exitButtonPass;
        public float worstPlayRadiusMeters;
        public float worstAngularSpanDeg;
        public int enterPresetsOk;
        public int enterPresetsTotal;
        public float enterToPlaySeconds;

        /// <summary>
        /// Baseline and after values sit in pairs, so growth in each resource is the after value
        /// minus its baseline, for example 120 meshes after against 100 at baseline is 20.
        /// </summary>
        public int totalFrames;
        public int transformsBaseline;
        public int transformsAfter;
        public int materialsBaseline;
        public int materialsAfter;
        public int meshesBaseline;
        public int meshesAfter;
        public float managedMemMbBaseline;
        public float managedMemMbAfter;
        public float nativeMemMbBaseline;
        public float nativeMemMbAfter;

        public bool passed;
        public string[] failures;
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check and an empty
        /// report still serializes an array.
        /// </summary>
        public List<StressGameEntry> entries = new List<StressGameEntry>();
    }
}
