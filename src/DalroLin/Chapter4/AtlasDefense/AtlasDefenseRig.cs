/*
 * Holds the globe-defense systems and a ring of five cities that take damage. The rig creates
 * every system as a readonly field at construction. Each frame it passes the tracked globe's pose
 * to the prop tracker and the globe controller and plays one wave: meteors arrive from random
 * directions, the shield along the globe's axis locks and intercepts them, and the rest strike the
 * nearest city. CityGrid places the cities and maps an impact point to the nearest one, and
 * DamageCity wears that city down until it is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.AtlasDefense
{
    public class AtlasDefenseRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform globeTransform;
        [SerializeField] private Transform palmTransform;

        [Header("Core Systems")]
        public readonly PropTracker PropTracker = new PropTracker();
        public readonly ContactBus ContactBus = new ContactBus();
        public readonly RollKinematics RollKinematics = new RollKinematics();
        public readonly GlobeController GlobeController = new GlobeController();
        public readonly MeteorDirector MeteorDirector = new MeteorDirector();
        public readonly ShieldSystem ShieldSystem = new ShieldSystem();
        public readonly CityGrid CityGrid = new CityGrid();
        public readonly ScoreCombo ScoreCombo = new ScoreCombo();
        public readonly WaveStateMachine WaveStateMachine = new WaveStateMachine();
        public readonly FeedbackRouter FeedbackRouter = new FeedbackRouter();
        public readonly Compositor Compositor = new Compositor();

        /// <summary>
        /// Seconds a meteor flies before it strikes; one is launched each quarter of that while
        /// the wave has budget, so at most four fly at once. Ages are kept by meteor Id.
        /// </summary>
        private const float MeteorFlightSec = 4f;
        private readonly float[] _meteorAge = new float[AtlasDefenseConfig.MeteorsPerWave + 1];
        private float _sinceLaunch = MeteorFlightSec;
        private Quaternion _lastRotation = Quaternion.identity;

        private void Start()
        {
            WaveStateMachine.StartWave(1);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (globeTransform == null) return;
            PropTracker.SetPose(globeTransform.position, globeTransform.rotation);
            GlobeController.SetRotation(globeTransform.rotation);
            if (palmTransform != null)
            {
                // The palm rolls the globe while it touches the surface; its strokes add up the yaw.
                ContactBus.UpdateContact((Vector3.Distance(palmTransform.position, globeTransform.position) - globeTransform.lossyScale.x * 0.5f) * 1000f, dt);
                if (ContactBus.HasContact) RollKinematics.StepStroke(Mathf.DeltaAngle(_lastRotation.eulerAngles.y, globeTransform.rotation.eulerAngles.y));
            }
            _lastRotation = globeTransform.rotation;
            if (WaveStateMachine.State != DefenseWaveState.ActiveDefense) return;

            _sinceLaunch += dt;
            if (_sinceLaunch >= MeteorFlightSec / AtlasDefenseConfig.MaxConcurrentMeteors && MeteorDirector.TrySpawnMeteor(Random.onUnitSphere))
            {
                _sinceLaunch = 0f;
                _meteorAge[MeteorDirector.SpawnedThisWave] = 0f;
            }

            Vector3 axis = GlobeController.GetShieldAxis();
            for (int i = MeteorDirector.ActiveMeteors.Count - 1; i >= 0; i--)
            {
                MeteorInstance m = MeteorDirector.ActiveMeteors[i];
                float theta = Vector3.Angle(axis, m.Direction);
                ShieldSystem.UpdateLock(m, theta, dt);
                if (ShieldSystem.CheckIntercept(m, theta))
                {
                    ScoreCombo.OnIntercept(theta);
                    FeedbackRouter.PlayInterceptEffect();
                    MeteorDirector.Retire(m);
                }
                else if ((_meteorAge[m.Id] += dt) >= MeteorFlightSec)
                {
                    // The impact point is where the meteor's line meets the globe, in the globe's
                    // own millimetres.
                    CityGrid.DamageCity(CityGrid.FindNearestCity(Quaternion.Inverse(globeTransform.rotation) * m.Direction * AtlasDefenseConfig.GlobeRadiusMm));
                    ScoreCombo.OnImpact();
                    FeedbackRouter.PlayImpactEffect();
                    MeteorDirector.Retire(m);
                }
            }

            if (CityGrid.Cities.TrueForAll(c => c.IsDestroyed)) WaveStateMachine.TriggerDefeat();
            else if (MeteorDirector.SpawnedThisWave >= AtlasDefenseConfig.MeteorsPerWave && MeteorDirector.ActiveMeteors.Count == 0) WaveStateMachine.ClearWave();
        }
    }

    public class City
    {
        public int Id;
        public Vector3 PositionOnGlobe;
        /// <summary>
        /// Three points of damage destroy a city, and DamageCity never takes HP below zero.
        /// </summary>
        public int HP = 3;
        public bool IsDestroyed => HP <= 0;
    }

    public class CityGrid
    {
        public List<City> Cities { get; } = new List<City>();
        public CityGrid()
        {
            for (int i = 0; i < AtlasDefenseConfig.TotalCities; i++)
            {
                // Cities sit 72 degrees apart on a circle of radius 38 in the XY plane, so city 1
                // is near (11.7, 36.1, 0).
                float angle = i * 72f * Mathf.Deg2Rad;
                Cities.Add(new City
                {
                    Id = i,
                    PositionOnGlobe = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * AtlasDefenseConfig.GlobeRadiusMm,
                    HP = 3
                });
            }
        }

        public City FindNearestCity(Vector3 impactPointMm)
        {
            // Ties keep the earlier city, and destroyed cities are still candidates. An empty list
            // throws here.
            City nearest = Cities[0];
            float minDist = float.MaxValue;
            foreach (var c in Cities)
            {
                float d = Vector3.Distance(c.PositionOnGlobe, impactPointMm);
                if (d < minDist)
                {
                    minDist = d;
                    nearest = c;
                }
            }
            return nearest;
        }

        public void DamageCity(City c, int damage = 1)
        {
            // Null or already destroyed cities are ignored.
            if (c != null && !c.IsDestroyed)
                c.HP = Mathf.Max(0, c.HP - damage);
        }
    }

    /// <summary>
    /// Holds only the occlusion mask flag, which is on by default.
    /// </summary>
    public class Compositor
    {
        public bool IsOcclusionMaskActive { get; set; } = true;
    }
}
