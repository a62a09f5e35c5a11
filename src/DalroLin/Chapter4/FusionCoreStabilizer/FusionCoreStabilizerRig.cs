/*
 * Runs the fusion-core holding game: palm positions give a separation, separation gives pressure
 * and a grace timer, and three instability meters reduce to one containment value M that drives
 * reactor power and the star's look. FusionCoreStabilizerRig.Update goes each frame in a fixed
 * order: palms, then pressure, then separation grace, then the three meters through
 * StepInstability, then pulse scoring and level progress, then reactor and star from the new M.
 * A breach, from the grace timer, a full meter or a spent reactor, ends the round.
 */
using UnityEngine;

namespace DalroLin.Chapter4.FusionCoreStabilizer
{
    /// <summary>
    /// Dual-palm containment model tracking flux/shear/wobble instabilities and grace intervals.
    /// </summary>
    public class ContainmentModel
    {
        public float Pressure { get; private set; }
        public float Coherence { get; private set; }
        public float S_flux { get; private set; }
        public float S_shear { get; private set; }
        public float S_wobble { get; private set; }
        /// <summary>
        /// Equals 1 minus the worst of the three instability meters, so it is 1 when stable and 0
        /// when any meter is full.
        /// </summary>
        public float M { get; private set; } = 1f;
        public bool InGrace { get; private set; }
        /// <summary>
        /// Counts the seconds of unbroken wide separation. Any frame under 50 mm resets it.
        /// </summary>
        public float GraceTimerSec { get; private set; }
        public bool IsBreached { get; private set; }

        /// <summary>
        /// Compression is full at 22 mm or less and zero at 30 mm or more. Example: 26 mm gives
        /// (30-26)/8 = 0.5. With one hand the value is capped at 0.35.
        /// </summary>
        public float ComputePressure(float separationMm, bool twoHanded = true)
        {
            float compression = Mathf.Clamp((FusionCoreStabilizerConfig.PalmDistMaxMm - separationMm) / FusionCoreStabilizerConfig.PalmDistRangeMm, 0f, 1f);
            if (!twoHanded)
            {
                compression = Mathf.Min(compression, FusionCoreStabilizerConfig.OneHandedPressureCap);
            }
            Pressure = compression;
            return Pressure;
        }

        /// <summary>
        /// Returns the cosine of the phase difference: 1 in phase and -1 opposite. Example: 0.5 rad
        /// against 0 gives about 0.878. With one hand it is forced to 0.
        /// </summary>
        public float ComputeCoherence(float phiLeftRad, float phiRightRad, bool twoHanded = true)
        {
            if (!twoHanded)
            {
                Coherence = 0f;
                return 0f;
            }

            float diff = phiLeftRad - phiRightRad;
            while (diff > Mathf.PI) diff -= 2 * Mathf.PI;
            while (diff < -Mathf.PI) diff += 2 * Mathf.PI;

            Coherence = Mathf.Cos(diff);
            return Coherence;
        }

        /// <summary>
        /// Each meter falls at 0.4 per second while in band and grows at 0.55 per second (wobble
        /// 0.5) times growthScale while out of band, clamped to 0–1. Example: flux starting at 0
        /// and held out of band at growthScale 1 fills in about 1.82 s and causes a breach.
        /// </summary>
        public void StepInstability(
            bool fluxInBand,
            bool shearInBand,
            bool wobbleInBand,
            float dt,
            float growthScale = 1.0f)
        {
            float fluxDelta = fluxInBand ? -FusionCoreStabilizerConfig.DecayRatePerSec * dt : FusionCoreStabilizerConfig.GrowthRatePerSec * growthScale * dt;
            float shearDelta = shearInBand ? -FusionCoreStabilizerConfig.DecayRatePerSec * dt : FusionCoreStabilizerConfig.GrowthRatePerSec * growthScale * dt;
            float wobbleDelta = wobbleInBand ? -FusionCoreStabilizerConfig.DecayRatePerSec * dt : FusionCoreStabilizerConfig.WobbleGrowthRatePerSec * growthScale * dt;

            S_flux = Mathf.Clamp01(S_flux + fluxDelta);
            S_shear = Mathf.Clamp01(S_shear + shearDelta);
            S_wobble = Mathf.Clamp01(S_wobble + wobbleDelta);

            float maxS = Mathf.Max(S_flux, Mathf.Max(S_shear, S_wobble));
            M = 1f - maxS;

            // Because the meters are clamped, this fires when any meter reaches exactly 1. The
            // breach flag stays set until Reset.
            if (maxS >= 1f)
            {
                IsBreached = true;
            }
        }

        /// <summary>
        /// At 50 mm or more the grace timer runs, and 1.5 s of continuous wide separation causes a
        /// breach. Example: at dt 0.02 that takes 75 frames. Closing the hands resets the timer but
        /// does not clear a breach already set.
        /// </summary>
        public void StepSeparation(float separationMm, float dt)
        {
            if (separationMm >= 50f)
            {
                InGrace = true;
                GraceTimerSec += dt;
                if (GraceTimerSec >= FusionCoreStabilizerConfig.GraceDurationSec)
                {
                    IsBreached = true;
                }
            }
            else
            {
                InGrace = false;
                GraceTimerSec = 0f;
            }
        }

        /// <summary>
        /// Sets the meters and M directly. Unlike StepInstability, it never sets IsBreached, even
        /// when a meter is 1 and M becomes 0.
        /// </summary>
        public void SetInstabilities(float flux, float shear, float wobble)
        {
            S_flux = Mathf.Clamp01(flux);
            S_shear = Mathf.Clamp01(shear);
            S_wobble = Mathf.Clamp01(wobble);
            float maxS = Mathf.Max(S_flux, Mathf.Max(S_shear, S_wobble));
            M = 1f - maxS;
        }

        /// <summary>
        /// Coherence returns to 1 here, while a new instance starts at 0.
        /// </summary>
        public void Reset()
        {
            Pressure = 0f;
            Coherence = 1f;
            S_flux = 0f;
            S_shear = 0f;
            S_wobble = 0f;
            M = 1f;
            InGrace = false;
            GraceTimerSec = 0f;
            IsBreached = false;
        }
    }

    /// <summary>
    /// Physical reactor system converting containment fidelity (M) into energy yield.
    /// </summary>
    public class ReactorModel
    {
        public float PowerOutput { get; private set; }
        public bool IsBreached { get; private set; }

        /// <summary>
        /// Power builds by 10·M per second. Example: M = 0.5 held for 2 s adds 10. An M of 0 or
        /// less sets the breach flag and zeroes power. A later positive M builds power up again
        /// from 0 while IsBreached stays true.
        /// </summary>
        public void UpdateRamp(float m, float dt)
        {
            if (m <= 0f)
            {
                IsBreached = true;
                PowerOutput = 0f;
                return;
            }

            PowerOutput += (m * 10f) * dt;
        }
    }

    /// <summary>
    /// Palm rig tracking the dual-palm positions, separation and axis.
    /// </summary>
    public class PalmRig
    {
        public Vector3 PalmAxis { get; private set; } = Vector3.up;
        public float SeparationMm { get; private set; } = 26f;
        public bool IsTwoHanded { get; private set; } = true;
        public Vector3 PalmLeftPos { get; private set; }
        public Vector3 PalmRightPos { get; private set; }

        /// <summary>
        /// Puts separation back to 26 mm and the axis back to up, and always returns true.
        /// </summary>
        public bool RegisterCore(float expectedRadiusMm = FusionCoreStabilizerConfig.CoreRadiusMm)
        {
            SeparationMm = 26f;
            PalmAxis = Vector3.up;
            return true;
        }

        /// <summary>
        /// Positions are in millimetres. Separation is their distance, and the axis points from the
        /// left palm to the right. When the palms coincide, the previous axis is kept.
        /// </summary>
        public void UpdatePalms(Vector3 leftPosMm, Vector3 rightPosMm, bool twoHanded = true)
        {
            PalmLeftPos = leftPosMm;
            PalmRightPos = rightPosMm;
            IsTwoHanded = twoHanded;

            SeparationMm = Vector3.Distance(leftPosMm, rightPosMm);
            if (SeparationMm > 0.001f)
            {
                PalmAxis = (rightPosMm - leftPosMm).normalized;
            }
        }
    }

    /// <summary>
    /// Visual core star renderer representing reactor brightness.
    /// </summary>
    public class StarRig
    {
        public float Brightness { get; private set; } = 1f;
        public float VisualRadiusMm { get; private set; } = FusionCoreStabilizerConfig.CoreRadiusMm;

        /// <summary>
        /// Brightness is clamped but the radius is not. Example: m = 1 gives 14.4 mm, m = 0.5 gives
        /// 12 mm and m = 0 gives 9.6 mm.
        /// </summary>
        public void UpdateFromM(float m)
        {
            Brightness = Mathf.Clamp01(m);
            VisualRadiusMm = FusionCoreStabilizerConfig.CoreRadiusMm * (0.8f + 0.4f * m);
        }
    }

    /// <summary>
    /// Pulse scoring and perfect containment streak bonus controller.
    /// </summary>
    public class PulseDirector
    {
        public int PerfectStreak { get; private set; }
        public float BandWidthMultiplier { get; private set; } = 1f;
        public int PulsesWithWidenedBand { get; private set; }

        /// <summary>
        /// Base points are 150·mEnd, truncated. A pulse spent at least 95% in band adds 250 and
        /// counts toward the streak. Example: mEnd 0.8 at 97% gives 120 + 250 = 370. The third
        /// perfect pulse in a row sets a 1.15 band multiplier for one pulse and restarts the
        /// streak.
        /// </summary>
        public void OnPulseEnd(float inBandFraction, float mEnd, out int pointsAwarded, out bool isPerfect)
        {
            pointsAwarded = (int)(150f * mEnd);
            isPerfect = false;

            // The widened band is used up before this pulse's result is applied, so a widening
            // granted now lasts until the next call, which puts the multiplier back to 1.
            if (PulsesWithWidenedBand > 0)
            {
                PulsesWithWidenedBand--;
                if (PulsesWithWidenedBand == 0) BandWidthMultiplier = 1.0f;
            }

            if (inBandFraction >= 0.95f)
            {
                pointsAwarded += 250;
                isPerfect = true;
                PerfectStreak++;

                if (PerfectStreak >= 3)
                {
                    BandWidthMultiplier = 1.15f;
                    PulsesWithWidenedBand = 1;
                    PerfectStreak = 0;
                }
            }
            else
            {
                PerfectStreak = 0;
            }
        }
    }

    /// <summary>
    /// Holographic dashboard HUD parameter controller.
    /// </summary>
    public class ArcHUD
    {
        public bool GaugeFluxActive { get; set; } = true;
        public bool GaugeShearActive { get; set; } = true;
        public bool GaugeWobbleActive { get; set; } = true;
    }

    /// <summary>
    /// Progression and level manager tracking scores and reactor stages.
    /// </summary>
    public class BurnDirector
    {
        public int TotalScore { get; private set; }
        public int BurnLevel { get; private set; } = 1;

        public void AddScore(int amount)
        {
            TotalScore += amount;
        }

        public void AdvanceLevel()
        {
            BurnLevel++;
        }
    }

    /// <summary>
    /// Main Core Stabilizer Rig Unity controller.
    /// </summary>
    public class FusionCoreStabilizerRig : MonoBehaviour
    {
        [Header("Hand Transforms")]
        [SerializeField] private Transform leftPalmTransform;
        [SerializeField] private Transform rightPalmTransform;
        [SerializeField] private Transform coreTransform;
        [SerializeField] private float pulseSeconds = 4f;

        [Header("Core Systems")]
        public readonly PalmRig PalmRig = new PalmRig();
        public readonly ContainmentModel ContainmentModel = new ContainmentModel();
        public readonly PulseDirector PulseDirector = new PulseDirector();
        public readonly ReactorModel ReactorModel = new ReactorModel();
        public readonly StarRig StarRig = new StarRig();
        public readonly ArcHUD ArcHUD = new ArcHUD();
        public readonly BurnDirector BurnDirector = new BurnDirector();

        public bool IsBreached => ContainmentModel.IsBreached || ReactorModel.IsBreached;

        private float _pulseTimer, _pulseInBandSec;
        private bool _coreRegistered;

        /// <summary>
        /// Multiplies world positions by 1000 to get the millimetre units the models use, and
        /// always reports two hands. If either palm transform is unassigned, pressure, grace and
        /// instability are skipped, but reactor and star still update from the current M. Flux is
        /// in band while the separation keeps some compression short of full (22 to 30 mm, widened
        /// about 26 by the pulse band multiplier), shear while the palms face each other across
        /// the core (their bearings round it coherent to 0.9), wobble while the core sits within
        /// its radius of the palms' midpoint. The round starts when the palms first hold all three
        /// in band, which registers the core. Every pulseSeconds a pulse ends and scores; the
        /// round ends at a breach.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            if (IsBreached) return;

            if (leftPalmTransform != null && rightPalmTransform != null)
            {
                PalmRig.UpdatePalms(leftPalmTransform.position * 1000f, rightPalmTransform.position * 1000f, true);
                ContainmentModel.ComputePressure(PalmRig.SeparationMm, PalmRig.IsTwoHanded);

                bool flux = Mathf.Abs(PalmRig.SeparationMm - 26f) < 4f * PulseDirector.BandWidthMultiplier;
                bool shear = false, wobble = false;
                if (coreTransform != null)
                {
                    Vector3 core = coreTransform.position * 1000f;
                    Vector3 l = PalmRig.PalmLeftPos - core, r = PalmRig.PalmRightPos - core;
                    ContainmentModel.ComputeCoherence(Mathf.Atan2(l.z, l.x) + Mathf.PI, Mathf.Atan2(r.z, r.x), PalmRig.IsTwoHanded);
                    shear = ContainmentModel.Coherence >= 0.9f;
                    wobble = Vector3.Distance((PalmRig.PalmLeftPos + PalmRig.PalmRightPos) * 0.5f, core) <= coreTransform.lossyScale.x * 500f;
                }
                if (!_coreRegistered && flux && shear && wobble) _coreRegistered = PalmRig.RegisterCore();
                if (!_coreRegistered) return;
                ContainmentModel.StepSeparation(PalmRig.SeparationMm, dt);
                ContainmentModel.StepInstability(flux, shear, wobble, dt);
                ArcHUD.GaugeFluxActive = !flux;
                ArcHUD.GaugeShearActive = !shear;
                ArcHUD.GaugeWobbleActive = !wobble;
                if (flux && shear && wobble) _pulseInBandSec += dt;
            }

            _pulseTimer += dt;
            if (_pulseTimer >= pulseSeconds)
            {
                PulseDirector.OnPulseEnd(_pulseInBandSec / _pulseTimer, ContainmentModel.M, out int points, out bool perfect);
                BurnDirector.AddScore(points);
                // The third perfect pulse in a row widens the band and raises the burn level.
                if (perfect && PulseDirector.PerfectStreak == 0) BurnDirector.AdvanceLevel();
                _pulseTimer = 0f;
                _pulseInBandSec = 0f;
            }

            ReactorModel.UpdateRamp(ContainmentModel.M, dt);
            StarRig.UpdateFromM(ContainmentModel.M);
        }
    }
}
