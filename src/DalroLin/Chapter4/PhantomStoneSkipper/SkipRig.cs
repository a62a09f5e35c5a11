/*
 * Skips a phantom stone across the water. The thumb and index tips take the flat stone while both
 * sit within the config's arm window of its surface, and let it go once either parts past the
 * release separation; the stone's own motion at that moment flicks a phantom stone along the
 * "Water" part. The phantom falls to the water's height, and every contact starts a hop of
 * HopDurationSec and opens a tap window. An index-tip tap on the water inside the window rates
 * Perfect or Good, scores and keeps it skipping; a tap outside it, an untapped window or leaving
 * the water sinks it and ends the run. SkipRig builds its models in Awake and steps them in Update,
 * in millimetres from the water's surface centre along the board's axes.
 */
using UnityEngine;

namespace DalroLin.Chapter4.PhantomStoneSkipper
{
    public enum SkipState { Ready, Gripped, Skipping, Sunk }

    public class SkipRig : MonoBehaviour
    {
        /// <summary>Slowest flick across the water that starts a run [mm/s].</summary>
        public const float MinFlickSpeedMmS = 200f;
        public const int PerfectPoints = 2;
        public const int GoodPoints = 1;
        /// <summary>Time a sunk stone stays down before the next grip [s].</summary>
        public const float SinkSec = 1f;

        public Transform stone;
        public Transform water;
        public Transform thumbTip;
        public Transform indexTip;

        public GripModel Grip;
        public SkipModel Skip;
        public TapJudge Judge;

        public SkipState State = SkipState.Ready;
        public int Score;
        public int HopCount;
        public int BestHops;
        /// <summary>Null until a window is rated, as Perfect is TapRating's default.</summary>
        public TapRating? LastRating;

        private GameObject _phantom;
        private Vector3 _lastStoneMm;
        private Vector3 _stoneVelocityMmS;
        private bool _wasTouching;
        private float _sinkTimer;

        private void Awake()
        {
            Grip = new GripModel();
            Skip = new SkipModel();
            Judge = new TapJudge();
        }

        private void Start()
        {
            if (stone == null || water == null) return;
            _lastStoneMm = OnWaterMm(stone.position);

            // The phantom has the config's stone size and no collider, so the real stone never
            // meets it.
            _phantom = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _phantom.name = "PhantomStone";
            Destroy(_phantom.GetComponent<Collider>());
            _phantom.transform.SetParent(water.parent, false);
            _phantom.transform.localScale = 2f * new Vector3(PhantomStoneSkipperConfig.SemiAxisA,
                PhantomStoneSkipperConfig.SemiAxisC, PhantomStoneSkipperConfig.SemiAxisB);
            _phantom.SetActive(false);
        }

        private void Update()
        {
            if (_phantom == null || stone == null || water == null || thumbTip == null || indexTip == null) return;
            float dt = Time.deltaTime;

            // The stone's motion is low-passed as GrabInteractable does for its throw, since
            // physics moves it only on frames that hold a fixed step.
            Vector3 stoneMm = OnWaterMm(stone.position);
            _stoneVelocityMmS = Vector3.Lerp(_stoneVelocityMmS, (stoneMm - _lastStoneMm) / Mathf.Max(0.0001f, dt), 0.35f);
            _lastStoneMm = stoneMm;

            // A tap is the frame the index tip comes down to the water's surface over the water.
            Vector3 indexMm = OnWaterMm(indexTip.position);
            bool touching = indexMm.y <= 0f && OnWater(indexMm);
            bool tap = touching && !_wasTouching;
            _wasTouching = touching;

            switch (State)
            {
                case SkipState.Ready:
                    if (Grip.Update(SurfaceGapMm(thumbTip.position), SurfaceGapMm(indexTip.position)))
                        State = SkipState.Gripped;
                    break;
                case SkipState.Gripped:
                    if (!Grip.Update(SurfaceGapMm(thumbTip.position), SurfaceGapMm(indexTip.position)))
                        Flick();
                    break;
                case SkipState.Skipping:
                    if (Skip.Step(dt)) Judge.Open();
                    if (tap) Rate(Judge.Rate());
                    else if (Judge.Step(dt)) Rate(TapRating.Miss);
                    if (State != SkipState.Skipping) break;
                    if (!OnWater(Skip.PositionMm)) Sink();
                    else _phantom.transform.localPosition = WaterTop() + Skip.PositionMm * 0.001f;
                    break;
                case SkipState.Sunk:
                    _sinkTimer -= dt;
                    if (_sinkTimer <= 0f) State = SkipState.Ready;
                    break;
            }
        }

        /// <summary>
        /// A release slower than MinFlickSpeedMmS across the water drops the stone back to Ready
        /// without a run.
        /// </summary>
        private void Flick()
        {
            Vector3 v = _stoneVelocityMmS;
            if (new Vector3(v.x, 0f, v.z).magnitude < MinFlickSpeedMmS)
            {
                State = SkipState.Ready;
                return;
            }
            Skip.Launch(_lastStoneMm, v);
            Judge.Close();
            HopCount = 0;
            LastRating = null;
            State = SkipState.Skipping;
            _phantom.transform.localPosition = WaterTop() + Skip.PositionMm * 0.001f;
            _phantom.SetActive(true);
        }

        private void Rate(TapRating rating)
        {
            LastRating = rating;
            if (rating == TapRating.Miss)
            {
                Sink();
                return;
            }
            HopCount++;
            BestHops = Mathf.Max(BestHops, HopCount);
            Score += rating == TapRating.Perfect ? PerfectPoints : GoodPoints;
        }

        private void Sink()
        {
            State = SkipState.Sunk;
            _sinkTimer = SinkSec;
            _phantom.SetActive(false);
        }

        /// <summary>
        /// The water box is a unit cube scaled, and not turned, under the board root, so its top
        /// face centre is its position raised by half its height.
        /// </summary>
        private Vector3 WaterTop()
        {
            return water.localPosition + new Vector3(0f, water.localScale.y * 0.5f, 0f);
        }

        /// <summary>
        /// A world point in millimetres from the water's top face centre: y is the height above
        /// the surface.
        /// </summary>
        private Vector3 OnWaterMm(Vector3 world)
        {
            return (water.parent.InverseTransformPoint(world) - WaterTop()) * 1000f;
        }

        private bool OnWater(Vector3 mm)
        {
            return Mathf.Abs(mm.x) <= water.localScale.x * 500f && Mathf.Abs(mm.z) <= water.localScale.z * 500f;
        }

        /// <summary>
        /// Millimetres from p to the stone's surface along the line to its centre, negative inside.
        /// The stone is the unit sphere primitive (radius 0.5) scaled into a spheroid, so a point
        /// at local radius r lies (1 - 0.5 / r) of its distance from the centre beyond the surface.
        /// </summary>
        private float SurfaceGapMm(Vector3 p)
        {
            float r = stone.InverseTransformPoint(p).magnitude;
            return (p - stone.position).magnitude * (1f - 0.5f / Mathf.Max(0.0001f, r)) * 1000f;
        }
    }

    public class GripModel
    {
        public bool Held = false;

        /// <summary>
        /// Arms are each tip's distance to the stone's surface in millimetres. A free stone is
        /// taken when both arms lie in 11..15; a held one stays held until either passes 18, so
        /// arms of 16 keep a held stone but never take a free one.
        /// </summary>
        public bool Update(float thumbArmMm, float indexArmMm)
        {
            if (!Held)
                Held = InArmWindow(thumbArmMm) && InArmWindow(indexArmMm);
            else
                Held = thumbArmMm <= PhantomStoneSkipperConfig.ReleaseSeparationMm
                    && indexArmMm <= PhantomStoneSkipperConfig.ReleaseSeparationMm;
            return Held;
        }

        private static bool InArmWindow(float armMm)
        {
            return armMm >= PhantomStoneSkipperConfig.MinPinchArmMm && armMm <= PhantomStoneSkipperConfig.MaxPinchArmMm;
        }
    }

    public class SkipModel
    {
        public const float GravityMmS2 = 9810f;

        /// <summary>x and z from the water's centre, y the height above its surface [mm].</summary>
        public Vector3 PositionMm = Vector3.zero;
        public Vector3 VelocityMmS = Vector3.zero;

        public void Launch(Vector3 positionMm, Vector3 velocityMmS)
        {
            PositionMm = positionMm;
            VelocityMmS = velocityMmS;
        }

        /// <summary>
        /// Flies under gravity at a steady speed across the water. Reaching the surface returns
        /// true and rebounds at the rise speed that lands it again after HopDurationSec: 9810 x
        /// 0.42 / 2 = 2060 mm/s.
        /// </summary>
        public bool Step(float dt)
        {
            VelocityMmS.y -= GravityMmS2 * dt;
            PositionMm += VelocityMmS * dt;
            if (PositionMm.y > 0f) return false;
            PositionMm.y = 0f;
            VelocityMmS.y = GravityMmS2 * PhantomStoneSkipperConfig.HopDurationSec * 0.5f;
            return true;
        }
    }

    public class TapJudge
    {
        /// <summary>Tap window after each water contact [s]; its first half rates Perfect.</summary>
        public const float TapWindowSec = 0.2f;

        /// <summary>Seconds since the contact that opened the window; below zero while closed.</summary>
        public float WindowAgeSec = -1f;

        public void Open() => WindowAgeSec = 0f;

        public void Close() => WindowAgeSec = -1f;

        /// <summary>
        /// A tap closes the window: Perfect up to 0.1 s after the contact, Good up to 0.2 s, and
        /// Miss when no window is open.
        /// </summary>
        public TapRating Rate()
        {
            float age = WindowAgeSec;
            Close();
            if (age < 0f) return TapRating.Miss;
            return age <= TapWindowSec * 0.5f ? TapRating.Perfect : TapRating.Good;
        }

        /// <summary>Ages an open window; true on the frame it closes untapped.</summary>
        public bool Step(float dt)
        {
            if (WindowAgeSec < 0f) return false;
            WindowAgeSec += dt;
            if (WindowAgeSec <= TapWindowSec) return false;
            Close();
            return true;
        }
    }
}
