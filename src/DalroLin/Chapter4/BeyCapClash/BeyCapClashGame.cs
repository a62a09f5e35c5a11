/*
 * Simulates the spinning-top clash. A flick sets a top's spin and drift; each frame moves it,
 * decays spin and wobble, marks ring-out past 75 mm, and marks it dead once spin stays under 8
 * rad/s for 0.5 s. Overlapping tops that approach exchange an impulse along the line between their
 * centres. Releasing the spun cap flicks the player's top and a phantom rival into the arena; CapRig
 * then steps the player's top once, then steps each phantom and resolves it against the player, so
 * phantoms never clash with each other, until a top dies, rings out or loses its HP.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.BeyCapClash
{
    // Rim fit of the 16 mm cap.
    public class PropCap
    {
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float rimPlaneTiltDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0f; rimPlaneTiltDeg = 90f;
                return false;
            }
            float sumR = 0f;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                sumR += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            R = sumR / rimPoints.Length;
            // The rim plane's normal comes from its two diagonals; points 0..3 run from the
            // cap's +X to its +Z, −X and −Z, so an upright rim gives +Y and a tilt of 0.
            rimPlaneTiltDeg = Vector3.Angle(Vector3.up, Vector3.Cross(rimPoints[1] - rimPoints[3], rimPoints[0] - rimPoints[2]));
            return Mathf.Abs(R - BeyCapConfig.OuterRadiusMm) < 0.5f && rimPlaneTiltDeg < 1.5f;
        }
    }

    // Top spin, wobble decay, and the dead and ring-out checks.
    public class TopEntity
    {
        public float OmegaRadS       = 0f;
        public float WobbleAngleDeg  = 0f;
        public Vector2 PosMm         = Vector2.zero;
        public Vector2 VelMmS        = Vector2.zero;
        public bool  IsDead          = false;
        public bool  IsRingOut       = false;
        public float DeadTimer       = 0f;
        public int   HP              = 3;

        public void ApplyFlick(float tangentialSpeedMmS)
        {
            // Spin is tangential speed divided by 16, capped at 220 rad/s, and drift is a quarter
            // of that speed along +x: 1600 mm/s gives 100 rad/s and 400 mm/s.
            OmegaRadS = Mathf.Clamp(tangentialSpeedMmS / BeyCapConfig.OuterRadiusMm, 0f, BeyCapConfig.MaxSpinRadS);
            VelMmS = new Vector2(tangentialSpeedMmS * 0.25f, 0f);
        }

        public void ApplyTapImpulse(Vector2 dir, float forceN)
        {
            // Each unit of force adds 30 mm/s along the tap direction.
            VelMmS += dir.normalized * (forceN * BeyCapConfig.TapImpulseMmSPerN);
        }

        public void Step(float dt)
        {
            PosMm += VelMmS * dt;
            if (PosMm.magnitude > BeyCapConfig.StadiumRadiusMm)
            {
                IsRingOut = true;
            }

            if (OmegaRadS > 0f)
            {
                // Spin falls linearly at 0.44 rad/s per second, so a top at 100 rad/s reaches the
                // 8 rad/s limit after about 209 s; wobble decays exponentially with a 0.8 s time
                // constant.
                OmegaRadS = Mathf.Max(0f, OmegaRadS - BeyCapConfig.FrictionDecelRadS2 * dt);
            }

            if (WobbleAngleDeg > 0f)
            {
                WobbleAngleDeg = Mathf.Max(0f, WobbleAngleDeg * Mathf.Exp(-dt / 0.8f));
            }

            if (OmegaRadS < BeyCapConfig.DeadSpinThresholdRadS)
            {
                DeadTimer += dt;
                if (DeadTimer >= BeyCapConfig.DeadSpinTimeoutSec)
                {
                    IsDead = true;
                }
            }
            else
            {
                DeadTimer = 0f;
            }
        }
    }

    // Overlap test, restitution 0.775 and spin dominance.
    public class ClashResolver
    {
        private const float COLLISION_DIST_MM = 32f; // 2 * R
        private const float RO_RESTITUTION = 0.775f;
        private const float MOMENTUM_THRESH_K = 1.25f;

        public static void ResolveClash(TopEntity a, TopEntity b)
        {
            float d = Vector2.Distance(a.PosMm, b.PosMm);
            if (d > COLLISION_DIST_MM) return; // No intersection

            // Coincident centres give a zero normal, so +x is used instead.
            Vector2 n = (b.PosMm - a.PosMm).normalized;
            if (n == Vector2.zero) n = Vector2.right;

            // Velocities are updated with e = 0.775.
            float vRelAlongN = Vector2.Dot(a.VelMmS - b.VelMmS, n);
            // Tops already separating are left alone, so a clash counts once per approach.
            if (vRelAlongN <= 0f) return;
            // The tops receive equal and opposite velocity changes of 0.775 times their relative
            // speed along the normal; a top moving at 100 mm/s into one at rest ends at 22.5 mm/s
            // and the struck top at 77.5 mm/s, after which they separate.
            float impulse = RO_RESTITUTION * vRelAlongN;
            a.VelMmS -= impulse * n;
            b.VelMmS += impulse * n;

            // Spin dominance: a top spinning more than 1.25 times faster costs the other one HP.
            if (a.OmegaRadS > MOMENTUM_THRESH_K * b.OmegaRadS)
            {
                b.HP = Mathf.Max(0, b.HP - 1);
            }
            else if (b.OmegaRadS > MOMENTUM_THRESH_K * a.OmegaRadS)
            {
                a.HP = Mathf.Max(0, a.HP - 1);
            }
        }
    }

    public class CapRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform CapTransform;
        public Transform StadiumTransform;
        public Transform ThumbTransform;

        [Header("State")]
        public TopEntity PlayerTop = new TopEntity();
        public List<TopEntity> PhantomTops = new List<TopEntity>();

        public int MatchesWon = 0;
        public int MatchesLost = 0;
        public bool IsPaused = false;
        public bool InMatch { get; private set; }

        /// <summary>
        /// The phantom rival is launched head-on from half the stadium's radius with the flick
        /// that gives 100 rad/s.
        /// </summary>
        private const float PhantomFlickMmS = 1600f;
        private Rigidbody _capBody;
        private bool _wasHeld;
        private float _flickMmS;
        private Quaternion _lastRotation = Quaternion.identity;
        private Vector3 _lastThumb;
        private bool _thumbOnCap;

        void Start()
        {
            if (CapTransform != null)
            {
                _capBody = CapTransform.GetComponent<Rigidbody>();
                _lastRotation = CapTransform.rotation;
            }
        }

        void Update()
        {
            if (IsPaused) return;
            float dt = Time.deltaTime;
            if (dt > 0f && _capBody != null)
            {
                // While the hand holds the cap its rim speed is the flick; letting go launches it.
                bool held = _capBody.isKinematic;
                if (held) _flickMmS = Quaternion.Angle(_lastRotation, CapTransform.rotation) * Mathf.Deg2Rad / dt * CapTransform.lossyScale.x * 500f;
                else if (_wasHeld && !InMatch) Launch();
                // In a match, a thumb that reaches the cap taps the top along the thumb's motion on
                // the stadium's plane, with the force that gives the top the thumb's speed.
                bool thumbOnCap = Vector3.Distance(ThumbTransform.position, CapTransform.position) <= CapTransform.lossyScale.x * 0.5f;
                Vector3 thumbMmS = (ThumbTransform.position - _lastThumb) * (1000f / dt);
                Vector2 tapMmS = new Vector2(Vector3.Dot(thumbMmS, StadiumTransform.right), Vector3.Dot(thumbMmS, StadiumTransform.forward));
                if (InMatch && thumbOnCap && !_thumbOnCap) PlayerTop.ApplyTapImpulse(tapMmS, tapMmS.magnitude / BeyCapConfig.TapImpulseMmSPerN);
                _lastRotation = CapTransform.rotation;
                _lastThumb = ThumbTransform.position;
                _wasHeld = held;
                _thumbOnCap = thumbOnCap;
            }
            if (!InMatch) return;

            PlayerTop.Step(dt);
            for (int i = 0; i < PhantomTops.Count; i++)
            {
                PhantomTops[i].Step(dt);
                ClashResolver.ResolveClash(PlayerTop, PhantomTops[i]);
            }

            TopEntity rival = PhantomTops[0];
            if (PlayerTop.IsDead || PlayerTop.IsRingOut || PlayerTop.HP == 0) { MatchesLost++; InMatch = false; }
            else if (rival.IsDead || rival.IsRingOut || rival.HP == 0) { MatchesWon++; InMatch = false; }
        }

        private void Launch()
        {
            PlayerTop = new TopEntity();
            PlayerTop.ApplyFlick(_flickMmS);
            var rival = new TopEntity { PosMm = new Vector2(BeyCapConfig.StadiumRadiusMm * 0.5f, 0f) };
            rival.ApplyFlick(PhantomFlickMmS);
            rival.VelMmS = -rival.VelMmS;
            PhantomTops.Clear();
            PhantomTops.Add(rival);
            InMatch = true;
        }
    }
}
