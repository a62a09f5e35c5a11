/*
 * Sets body size, friction, harpoon, drift and heat timing for a hovercraft prop, and names the
 * channel, tracking, hazard and event sets plus a hand-contact record. Unlike the other games
 * here, the semi-axes are plain millimetres, not metres.
 */
using UnityEngine;

namespace DalroLin.Chapter4.SubSurfaceHovercraft
{
    /// <summary>Ch.4 #17 runtime constants for the skirted hovercraft cockpit.
    /// The skirted hovercraft's ~95g mass emerges from its ellipsoid body,
    /// belly magnets, conductive shell, and measured contact footprint.
    /// Per-ID thrust:friction ratios are replaced by body physics:
    /// magnetic adhesion, finger grip, clutch regrip, and measured restitution.
    /// </summary>
    public static class SubSurfaceHovercraftConfig
    {
        public const float SemiAxisA = 31f;
        public const float SemiAxisB = 31f;
        public const float SemiAxisC = 19f;
        public const float MotionGain = 3f;
        public const float MassKg = 0.095f;  // ~95g dual COB LED diving body; skirt drag scales with planform.
        public const float StaticFrictionBreakawayN = 0.391f; // μ_Static=0.42 × 0.095kg × 9.81
        public const float SkirtDragCoeff = 0.55f; // Closed tapered silicone rim seal; hidden weighting does not alter planform drag.
        public const float KineticFrictionCoeff = 0.42f; // Low-volt balloon skirt on the physical screen easing surface.
        /// <summary>
        /// Without drag, 800 mm/s over the 0.42 s life would cover 336 mm; HarpoonDragDecay applies
        /// on top of that.
        /// </summary>
        public const float HarpoonSpeedMmS = 800f;
        public const float HarpoonLifeSec = 0.42f;
        public const float HarpoonDragDecay = 0.4f;   // κ_DRAG — surface drag on out-of-water dart
        public const float DriftImpulseDeltaV = 0.21f;
        public const float DriftHeatCost = 26f;
        public const float DriftDurationSec = 0.45f;
        public const float OverheatLockoutSec = 3f;
        public const float ChannelDurationSec = 70f;
    }

    /// <summary>
    /// BOOT is first and so the default value of an unset ChannelState.
    /// </summary>
    public enum ChannelState
    {
        BOOT,
        PRESENT,
        CALIBRATE,
        CHANNEL_INTRO,
        RUN,
        CLUTCH,
        CHANNEL_END,
        INTERMISSION,
        RESULTS,
        GAME_OVER,
        TITLE
    }

    /// <summary>
    /// BOOT is again the default; LOST and RECOVERY are declared after TRACKING.
    /// </summary>
    public enum TrackingMode
    {
        BOOT,
        SEARCHING,
        TRACKING,
        LOST,
        RECOVERY
    }

    public enum HazardKind { Eel, Mine, Leviathan }

    /// <summary>
    /// None is first, so a default HovercraftEvent carries no event.
    /// </summary>
    public enum HovercraftEvent
    {
        None,
        PropRegistered, ThrustApplied, ClutchEngaged, ClutchReleased,
        DepthChanged, HarpoonFired, HazardHit, DepthMismatchThud,
        DriftBoost, OverheatLockout, ComboIncremented, ComboBroken,
        HullDamage, ChannelCleared, GameOver
    }

    /// <summary>Contact between a tracked hand joint and the hovercraft body.</summary>
    public struct ContactInfo
    {
        /// <summary>
        /// A default ContactInfo has IsValid false, JointName null and Age zero, so an unset
        /// contact reads as invalid.
        /// </summary>
        public string JointName;
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 RelativeVelocity;
        public float Age;
        public bool IsValid;
    }
}
