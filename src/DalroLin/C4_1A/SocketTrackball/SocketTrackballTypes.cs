/*
 * Shared data for the socket-trackball game: a contact sample struct, the game's list of states
 * and its tuning constants. Nothing here runs; the values take effect only where other code reads
 * them.
 */
using UnityEngine;

namespace DalroLin.C4_1A.SocketTrackball
{
    /// <summary>
    /// A default ContactRecord has isValid false and zero vectors and age, so empty slots read as
    /// invalid.
    /// </summary>
    public struct ContactRecord
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector3 velocity;
        public float age;
        public bool isValid;
    }

    /// <summary>
    /// Members are numbered from 0 in the order written, so Boot is the default and reordering
    /// changes any stored integer.
    /// </summary>
    public enum FSMState
    {
        Boot,
        Register,
        GripCheck,
        WaveIntro,
        Steer,
        Surge,
        Gate,
        Resolve,
        Recovery,
        Paused,
        GameOver,
        Victory
    }

    public static class SocketTrackballConfig
    {
        public const float MarbleRadiusMm = 8f;
        public const float MarbleMassKg = 0.005f;
        public const float MarbleInertia = 1.28e-07f;
        public const float SurfaceFriction = 0.3f;
        public const float OmegaMaxDegPerSec = 540f;
        public const float AlphaMaxDegPerSecSq = 7200f;
        public const float RollingResistance = 0.015f;
        public const float DeadZoneRollMmPerSec = 20f;
        public const float DeadZoneReleaseMmPerSec = 14f;
        public const float VelocitySatMmPerSec = 220f;
        public const float KBankDegPerSec = 120f;
        public const float KPitchDegPerSec = 90f;
        public const float BankMaxDeg = 55f;
        public const float PitchMaxDeg = 35f;
        public const float CrownGateDeg = 70f;
        public const float GripDampFactor = 0.2f;
        public const float ShieldCooldownMs = 1200f;
        public const float BoostCooldownMs = 4000f;
        public const float NearMissDistanceMm = 30f;
        public const float FieldDepthMm = 600f;
    }
}
