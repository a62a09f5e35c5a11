/*
 * Tuning tables and enums for the chapter's mini-games, one namespace per game. Same-named types
 * such as FeedbackEvent in several namespaces are therefore distinct, and a caller picks one
 * through its using directive. Everything here is a const or an enum, with no logic. Several
 * tables pair an enter threshold with a looser release threshold to give hysteresis. A few values
 * are literals equal to sums or ratios of their neighbours, so they must be edited together.
 */
namespace DalroLin.Chapter4.AreciboReflector
{
    /// <summary>
    /// Because these values are const, they are written into every referencing assembly when that
    /// assembly is built, so a change reaches other assemblies only after they rebuild.
    /// InnerRadiusRInMm is the literal 75 − 4 = 71 and does not follow OuterRadiusMm or
    /// WallThicknessMm.
    /// </summary>
    public static class AreciboReflectorConfig
    {
        public const float OuterRadiusMm = 75f;
        public const float BowlDepthMm = 55f;
        public const float WallThicknessMm = 4f;
        public const float InnerRadiusRInMm = 71f;
        public const float ReceiverHeightMm = 450f;
        public const float ReceiverRadiusMm = 25f;
        public const int GridDim = 7;
        public const int MaxCharges = 5;
        public const float ChargeRechargeSec = 4f;
        public const float AutonomousRoverPeriodSec = 4f;
    }
}

namespace DalroLin.Chapter4.AtlasDefense
{
    public static class AtlasDefenseConfig
    {
        public const float GlobeRadiusMm = 38f;
        /// <summary>
        /// The globe radius range is 38 ± 0.2.
        /// </summary>
        public const float GlobeRadiusMinMm = 37.8f;
        public const float GlobeRadiusMaxMm = 38.2f;
        public const float SphereFitRmsMaxMm = 0.5f;
        /// <summary>
        /// Entering at 20° and releasing at 24° form a 4° hysteresis band.
        /// </summary>
        public const float LockAngleEnterDeg = 20f;
        public const float LockAngleReleaseDeg = 24f;
        public const float LockHoldDurationSec = 0.25f;
        public const float InterceptAngleCapDeg = 25f;
        public const float SaturationOmegaDegS = 720f;
        public const float PlanetOffsetClampMm = 15f;
        public const int TotalCities = 5;
        public const int MeteorsPerWave = 12;
        public const int MaxConcurrentMeteors = 4;
        public const int MaxParticleBudget = 500;
    }

    /// <summary>
    /// Telegraph is member 0, the value an uninitialised field holds.
    /// </summary>
    public enum DefenseWaveState
    {
        Telegraph,
        ActiveDefense,
        WaveClear,
        Defeat
    }
}

namespace DalroLin.Chapter4.BeyCapClash
{
    public static class BeyCapConfig
    {
        public const float OuterRadiusMm = 16f;
        public const float WallThicknessMm = 0.5f;
        public const float CapMassG = 2f;
        public const float StadiumRadiusMm = 75f;
        /// <summary>
        /// Taken as a constant deceleration, 0.44 rad/s² brings 220 rad/s down to the dead-spin 8
        /// rad/s in (220 − 8) / 0.44 ≈ 482 s.
        /// </summary>
        public const float FrictionDecelRadS2 = 0.44f;
        public const float TapImpulseMmSPerN = 30f;
        public const float RestitutionE = 0.55f;
        public const float DeadSpinThresholdRadS = 8f;
        public const float DeadSpinTimeoutSec = 0.5f;
        public const float MaxSpinRadS = 220f;
    }
}

namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public static class BioSphereConfig
    {
        public const float AppleRadiusMm = 36f;
        public const int TotalCells = 72;
        public const float MatureBiomassThreshold = 0.9f;
        public const float GrowthProductThreshold = 0.55f;
        public const float WeedFailCoverage = 0.35f;
        public const float SeasonDurationSec = 90f;
        public const float GerminationDurationSec = 4f;
        public const float HarvestCooldownSec = 2f;
    }

    /// <summary>
    /// Listed in growth order from Empty, the default, to Mature, and the numeric values follow
    /// that order.
    /// </summary>
    public enum CellState
    {
        Empty,
        Germinating,
        Growing,
        Mature
    }

    public enum FeedbackEvent
    {
        StemPinch,
        Spin,
        DayTick,
        Plant,
        Germination,
        TreeMature,
        Harvest,
        WeedSeed,
        WeedSpread,
        WeedBurned,
        SunRichWarning,
        RainRichWarning,
        Coverage25,
        Coverage35,
        SeasonWin
    }
}

namespace DalroLin.Chapter4.BobsledChute
{
    public static class BobsledChuteConfig
    {
        /// <summary>
        /// SemiAxisA and SemiAxisB are equal at 0.02, C is 2.1 times them, and RimLimitM 0.024
        /// exceeds A by 0.004.
        /// </summary>
        public const float SemiAxisA = 0.02f;
        public const float SemiAxisB = 0.02f;
        public const float SemiAxisC = 0.042f;
        public const float SledMassKg = 0.22f;
        public const float ChuteLengthM = 0.9f;
        public const float RimLimitM = 0.024f;
        public const float InitialSpeedMPerS = 0.55f;
        public const float FlipThresholdAccel = 6.5f;
        public const float LateralDampingClat = 6f;
        public const float IceFrictionMu = 0.02f;
        public const float DragCoeff = 0.12f;
    }

    public enum BobsledEvent
    {
        None,
        PropRegistered,
        GatePassed,
        RimScrape,
        SledFlip,
        HeatFinished,
        DescentFinished,
        GoldAchieved,
        GameOver
    }

    /// <summary>
    /// BOOT, value 0, is the default.
    /// </summary>
    public enum DescentState
    {
        BOOT,
        PRESENT,
        CALIBRATE,
        DESCENT_INTRO,
        HEAT_COUNTDOWN,
        RUN,
        CRASH,
        HEAT_END,
        DESCENT_END,
        RESULTS,
        GAME_OVER
    }
}

namespace DalroLin.Chapter4.BucklerDeflector
{
    public static class BucklerDeflectorConfig
    {
        /// <summary>
        /// InnerRadiusRInMm 56 is 4 below OuterRadiusMm 60, and MaxCaptureRadiusMm 50 stays inside
        /// it.
        /// </summary>
        public const float OuterRadiusMm = 60f;
        public const float DepthMm = 45f;
        public const float InnerRadiusRInMm = 56f;
        public const float RimRadiusMm = 42f;
        public const float FootRingRadiusMm = 27f;
        public const float MaxCaptureRadiusMm = 50f;
        public const float CaptureConeDeg = 32f;
        public const int MaxCaptives = 5;
        public const float FlingMinDeltaMm = 18f;
        public const float FlingMinSpeedMS = 0.3f;
        public const float BeamConeDeg = 5f;
        public const float BeamRangeMm = 600f;
        public const float BodyHitRadiusMm = 120f;
        public const float OverloadDisableDurationSec = 2f;
    }
}

namespace DalroLin.Chapter4.CagePinball
{
    public static class CagePinballConfig
    {
        /// <summary>
        /// These radii match BernoulliLevitatorConfig's 20, 19.75 and 20.25 but are separate
        /// constants, so editing one table leaves the other unchanged.
        /// </summary>
        public const float BallRadiusMm = 20f;
        public const float BallRadiusMinMm = 19.75f;
        public const float BallRadiusMaxMm = 20.25f;
        public const float SphereFitRmsMaxMm = 0.5f;
        public const float CageRadiusMinMm = 60f;
        public const float CageRadiusMaxMm = 110f;
        public const float BumperMinSpeedMmS = 40f;
        public const float BumperCooldownSec = 0.12f;
        public const float ComboTimeoutSec = 0.8f;
        public const float PinballAimThresholdDeg = 9.5f;
        /// <summary>
        /// EscapeThresholdMm 15 over EscapeResetMm 5 gives a 10 mm hysteresis band, and
        /// EscapeHoldTimeSec adds a 0.1 s hold on top.
        /// </summary>
        public const float EscapeThresholdMm = 15f;
        public const float EscapeResetMm = 5f;
        public const float EscapeHoldTimeSec = 0.1f;
        public const float EscapeGraceDurationSec = 1.5f;
        public const int MaxParticleBudget = 850;
    }

    /// <summary>
    /// Safe, value 0, is the default.
    /// </summary>
    public enum EscapeState
    {
        Safe,
        Hold,
        Escape
    }

    /// <summary>
    /// Distinct from the levitator's SessionState: both have Ready and Playing, but their remaining
    /// members differ.
    /// </summary>
    public enum SessionPhase
    {
        ConfigDesk,
        Ready,
        Playing,
        EscapeGrace,
        RoundComplete,
        GameOver
    }
}

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    public static class ChronoSphereScrubConfig
    {
        public const float MarbleRadiusMm = 8f;
        /// <summary>
        /// Pinch separation spans 15–23 mm, and release sits 3 mm beyond the maximum, at 26.
        /// </summary>
        public const float PinchMinSeparationMm = 15f;
        public const float PinchMaxSeparationMm = 23f;
        public const float PinchReleaseMm = 26f;
        public const float MsPerFullTurn = 1000f;
        /// <summary>
        /// 2.7777777 is 1000 / 360, that is MsPerFullTurn spread over one degree. It is a literal,
        /// so it does not follow MsPerFullTurn, and TimelineMaxMs 5000 equals five full turns.
        /// </summary>
        public const float DegToMs = 2.7777777f;
        public const float TimelineMaxMs = 5000f;
        public const float TimelineMinMs = 0f;
        public const int PerfectBonusPoints = 300;
    }
}

namespace DalroLin.Chapter4.ClamPearlGuard
{
    public static class ClamPearlGuardConfig
    {
        public const float PearlRadiusMin = 8.38f;
        public const float PearlRadiusMax = 8.62f;
        /// <summary>
        /// The target is 8.5 within an 8.38–8.62 range, ±0.12.
        /// </summary>
        public const float PearlRadiusTarget = 8.5f;
        public const float SphereFitRmsMax = 0.35f;
        public const float OffsetStabilityLimitMm = 0.5f;
        public const float PalmPoseErrorMaxMm = 0.6f;
        public const int RenderedClamLagMaxFrames = 2;
        public const float OpennessMinCurlDeg = 20f;
        public const float OpennessMaxCurlDeg = 120f;
        /// <summary>
        /// Closing at 35 and opening at 42 leave a 7 mm band.
        /// </summary>
        public const float CageCloseThresholdMm = 35f;
        public const float CageOpenThresholdMm = 42f;
        public const float CageClosureDebounceMs = 100f;
        public const float CageClosureTimeMsMax = 120f;
        public const float SunChargeRatePerSec = 12f;
        public const float ChargeFullUnits = 100f;
        /// <summary>
        /// 8.33 is ChargeFullUnits / SunChargeRatePerSec = 100 / 12 ≈ 8.333, rounded, and is kept
        /// as a separate literal.
        /// </summary>
        public const float SunFullBloomSeconds = 8.33f;
        public const float TiltFocusNeutral = 1f;
        public const float TiltFocus10Deg = 1.17f;
        public const float TiltFocus30Deg = 0.8f;
        public const float ShiftToleranceMm = 7f;
        public const float DropThresholdMm = 12f;
        public const float DropDetectionTimeMsMax = 150f;
        /// <summary>
        /// The strike window from 620 to 740 ms is 120 ms wide.
        /// </summary>
        public const float StrikeTimeEarlyMs = 620f;
        public const float StrikeTimeLateMs = 740f;
        public const int DamageEarlyBlock = 11;
        public const int DamageBitten = 22;
        public const int InitialIntegrity = 100;
        public const int ScoreFastBonusPoints = 150;
        public const int ScoreNormalBlockPoints = 60;
        public const int ScoreEarlyBlockPoints = 150;
    }
}

namespace DalroLin.Chapter4.ContainmentDribble
{
    public static class ContainmentDribbleConfig
    {
        public const float BallRadiusMm = 32f;
        public const float MaxLaunchSpeedMS = 3.3f;
        public const float GravityMS2 = 9.81f;
        public const float RhythmWindowSec = 0.18f;
        public const float MaxTapHeightMm = 70f;
        public const float MinTapPeakPenetrationMm = 3f;
        public const float MaxTapContactDurationSec = 0.16f;
        /// <summary>
        /// The 0.05 s double-tap window is shorter than both the 0.16 s maximum tap contact and the
        /// 0.18 s rhythm window.
        /// </summary>
        public const float DoubleTapFusionWindowSec = 0.05f;
        public const float RunDurationSec = 60f;
        public const float FireflyCollectRadiusMm = 26f;
    }

    /// <summary>
    /// Separate from the other FeedbackEvent enums despite the shared name, so member values cannot
    /// be compared across them.
    /// </summary>
    public enum FeedbackEvent
    {
        SeatValid,
        Tap,
        DoubleTap,
        PerfectRhythm,
        Launch,
        Apex,
        FireflyCollect,
        LaneShift,
        SpikeWarning,
        SpikeHit,
        NoTapBounce,
        AirTap,
        ShieldLost,
        Win,
        Fail
    }

    /// <summary>
    /// Center, value 0, is the default lane.
    /// </summary>
    public enum Lane
    {
        Center,
        Left,
        Right
    }
}

namespace DalroLin.Chapter4.DeepSpaceDish
{
    public static class DeepSpaceDishConfig
    {
        public const float OuterRadiusMm = 14f;
        /// <summary>
        /// InnerRadiusMm 13 equals OuterRadiusMm 14 minus WallThicknessMm 1.
        /// </summary>
        public const float InnerRadiusMm = 13f;
        public const float WallThicknessMm = 1f;
        public const float MassG = 3f;
        /// <summary>
        /// Locking at 0.55 and breaking at 0.35 form a 0.2 hysteresis band.
        /// </summary>
        public const float LockGainThreshold = 0.55f;
        public const float BreakGainThreshold = 0.35f;
        public const float BreakTimeoutSec = 0.8f;
        public const float LockRequiredSec = 1.5f;
        public const float SlewGuardDegS = 90f;
        public const float EscapeTimeoutSec = 25f;
        public const float ChainMultiplier = 1.3f;
    }
}

namespace DalroLin.Chapter4.ElectronDeflector
{
    public static class ElectronDeflectorConfig
    {
        public const float BallRadiusMm = 20f;
        public const float PoleLatitudeMaxDeg = 35f;
        /// <summary>
        /// Twelve sectors of 30° each cover exactly 360°. Both are literals and must change
        /// together.
        /// </summary>
        public const int SectorCount = 12;
        public const float SectorArcDeg = 30f;
        public const float SectorCooldownSec = 1.2f;
        public const float RingTubeRadiusMm = 15f;
        public const float CoreAbsorbRadiusMm = 26f;
        public const float SurgeDurationSec = 3f;
        public const float SurgeBoostFactor = 0.15f;
        public const int MaxParticleBudget = 420;
    }
}

namespace DalroLin.Chapter4.EllipticalOrbit
{
    public static class EllipticalOrbitConfig
    {
        public const float SemiAxisA = 0.0225f;
        public const float SemiAxisB = 0.0225f;
        public const float SemiAxisC = 0.031f;
        public const float MassKg = 0.075f;
        public const float ReffPsi0 = 0.04271f;
        /// <summary>
        /// ReffPsi90 repeats SemiAxisA's 0.0225.
        /// </summary>
        public const float ReffPsi90 = 0.0225f;
        public const float DustCaptureRadiusMm = 14f;
        public const float TailCutDistMm = 9f;
    }
}

namespace DalroLin.Chapter4.EquatorialParticleRing
{
    /// <summary>
    /// Held, value 0, is the default state.
    /// </summary>
    public enum CradleState
    {
        Held,
        Slip,
        Dropped
    }

    public static class EquatorialParticleRingConfig
    {
        public const float BallRadiusMm = 37f;
        public const float AcceleratorRingRadiusMm = 39.2f;
        public const float MinArcLengthToFireMm = 25f;
        public const float MinOmegaPeakRadS = 2.5f;
        public const float MaxHeat = 100f;
        public const float HeatPostJam = 45f;
        public const float JamDurationSec = 2f;
        public const int MaxJamsAllowed = 4;
        public const float RunDurationSec = 120f;
        public const float SingularityAngleDeg = 12f;
    }

    public enum FeedbackEvent
    {
        CradleLocked,
        TraceStart,
        ChargeRise,
        AimSteady,
        Fire,
        Hit,
        Graze,
        Bounce,
        Miss,
        HeatWarning,
        Overheat,
        Vent,
        GripSlip,
        RunClear
    }

    public enum ImpactResult
    {
        Hit,
        Graze,
        Bounce,
        Miss
    }

    /// <summary>
    /// Onboarding, value 0, is the default run state.
    /// </summary>
    public enum RunState
    {
        Onboarding,
        Active,
        RunClear,
        GameOver
    }

    /// <summary>
    /// A default TracerContact has IsValid and IsLifted false and both angles at zero.
    /// </summary>
    public struct TracerContact
    {
        public bool IsValid;
        public float LongitudeRad;
        public float LatitudeRad;
        public bool IsLifted;
    }
}

namespace DalroLin.Chapter4.FingerboardBowl
{
    public static class FingerboardConfig
    {
        public const float InnerRadiusMm = 75f;
        public const float BowlDepthMm = 55f;
        public const float WallThicknessMm = 4f;
        public const float TerminalSpeed30DegMS = 3.9f;
        public const float MinLaunchThetaDeg = 38f;
        public const float MinLaunchSpeedMS = 1.6f;
        public const float GravityEffMS2 = 2.4f;
        public const float KickflipDistMm = 8f;
        public const float HandPlantDistMm = 40f;
        public const float CleanLandingWindowMs = 180f;
        public const float MaxBails = 3f;
    }
}

namespace DalroLin.Chapter4.FoghornBuoy
{
    public enum CardinalSector
    {
        North,
        South,
        East,
        West
    }

    public static class FoghornBuoyConfig
    {
        public const float RimRadiusMm = 80f;
        public const float CavityDepthMm = 60f;
        public const float FootRingRadiusMm = 36f;
        public const float MassKg = 0.4f;
        public const float DComM = 0.026f;
        public const float EffectiveInertia = 0.0021f;
        public const float DampingCp = 0.02f;
        public const float RockFrequencyHz = 0.55f;
        /// <summary>
        /// The warning at 20°, capsize at 28° and cap at 35° rise in that order.
        /// </summary>
        public const float WarningTiltDeg = 20f;
        public const float CapsizeTiltDeg = 28f;
        public const float MaxTiltCapDeg = 35f;
        public const float AirMax = 100f;
        public const float FoghornAirCost = 15f;
        public const float AirRegenPerSec = 8f;
        public const float SharkDangerRadiusMm = 40f;
        public const float FoghornRepelRadiusMm = 200f;
        public const float FoghornRepelDistanceMm = 120f;
    }
}

namespace DalroLin.Chapter4.FusionCoreStabilizer
{
    public static class FusionCoreStabilizerConfig
    {
        public const float CoreRadiusMm = 12f;
        public const float PalmDistMaxMm = 30f;
        public const float PalmDistMinMm = 22f;
        /// <summary>
        /// PalmDistRangeMm 8 is PalmDistMaxMm 30 minus PalmDistMinMm 22, kept as a separate
        /// literal.
        /// </summary>
        public const float PalmDistRangeMm = 8f;
        public const float GrowthRatePerSec = 0.55f;
        public const float DecayRatePerSec = 0.4f;
        public const float WobbleGrowthRatePerSec = 0.5f;
        public const float GraceDurationSec = 1.5f;
        public const float OneHandedPressureCap = 0.35f;
        public const float BandWidenFactor = 0.15f;
    }
}

namespace DalroLin.Chapter4.GalaxyCauldron
{
    public static class GalaxyCauldronConfig
    {
        public const float InnerRadiusMm = 75f;
        /// <summary>
        /// OuterRadiusMm 79 is InnerRadiusMm 75 plus WallThicknessMm 4.
        /// </summary>
        public const float OuterRadiusMm = 79f;
        public const float WallThicknessMm = 4f;
        public const float BowlDepthMm = 55f;
        public const float InnerRimRadiusMm = 72.28f;
        public const float RimTruncationAngleDeg = 74.53f;
        public const float RimGeodesicDistMm = 97.58f;
        /// <summary>
        /// The stir speeds run from 12 (hysteresis) up to 18 (minimum) and 19 (active).
        /// </summary>
        public const float MinStirSpeedMmS = 18f;
        public const float ActiveStirSpeedMmS = 19f;
        public const float HysteresisStirSpeedMmS = 12f;
        public const float GalaxyDurationSec = 90f;
    }
}

namespace DalroLin.Chapter4.GeyserVenting
{
    /// <summary>
    /// This FeedbackEvent is also its own type; members are numbered from 0 in this order, so
    /// inserting one shifts the rest.
    /// </summary>
    public enum FeedbackEvent
    {
        CradleValid,
        Spin,
        VentBloom,
        VentAt90,
        PressStart,
        CapComplete,
        PreCap,
        WrongPress,
        Crack2Of3,
        Pressure70,
        Pressure85,
        Pressure95,
        Eruption,
        PhaseClear,
        Drop
    }

    public static class GeyserVentingConfig
    {
        public const float OrangeRadiusMm = 38f;
        public const float SingleHoldDurationSec = 0.3f;
        /// <summary>
        /// The two-effector hold of 0.167 s is a little over half the single hold of 0.3 s.
        /// </summary>
        public const float TwoEffectorHoldDurationSec = 0.167f;
        public const float VentDecayRate = 4f;
        public const float LeakRate = 1.2f;
        public const float BaseFluxF0 = 2.4f;
        public const float VentAngleRefDeg = 18f;
        public const float SealPressureDrop = 4f;
        public const float CrackPressureRise = 2f;
        public const float MaxPressure = 100f;
        public const int MaxCracks = 3;
        public const float PhaseDurationSec = 40f;
        public const float TimeoutPenaltyPerVent = 18f;
        public const float ReachableCapAngleDeg = 78f;
    }
}
