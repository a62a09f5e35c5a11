/*
 * Simulates the wok game. A spoon prop's rim and stem are checked, the pan temperature is
 * integrated from a fixed heat input minus losses above 24 °C, and each ingredient in contact
 * gains cook points in proportion to how far the temperature exceeds 60 °C. WokRig's frame loop
 * advances the cooking heat model first, then tosses and cooks every ingredient at the new
 * temperature with a zone weight of 1. Separate checks decide when an ingredient launches, when a
 * swirl counts and when a tilt near the plate serves the dish; the rig uses the first and the last.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.MicroWokToss
{
    public class PropSpoon
    {
        /// <summary>
        /// Besides a mean rim radius within 0.5 of 18, the stem tip's direction must lie within
        /// 1.5° of the negative x axis. Because Rin is R − 0.8, its check passes whenever the
        /// radius check does.
        /// </summary>
        public static bool FitGeometry(Vector3[] rimPoints, Vector3 stemTip, out float R, out float Rin, out float stemErrDeg, out float rimPlaneErrDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4) {
                R = 0f; Rin = 0f; stemErrDeg = 90f; rimPlaneErrDeg = 90f;
                return false;
            }
            float sumR = 0f;
            for (int i = 0; i < rimPoints.Length; i++) {
                sumR += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            R = sumR / rimPoints.Length;
            Rin = R - MicroWokConfig.WallThicknessMm;
            // The rim plane's normal comes from its two diagonals; points 0..3 run from the
            // wok's +X to its +Z, −X and −Z, so an upright rim gives +Y and an error of 0.
            rimPlaneErrDeg = Vector3.Angle(Vector3.up, Vector3.Cross(rimPoints[1] - rimPoints[3], rimPoints[0] - rimPoints[2]));
            stemErrDeg = Vector3.Angle(-Vector3.right, stemTip.normalized);
            return Mathf.Abs(R - MicroWokConfig.OuterRadiusMm) < 0.5f && Mathf.Abs(Rin - MicroWokConfig.InnerRadiusMm) < 0.5f && stemErrDeg < 1.5f && rimPlaneErrDeg < 1.2f;
        }
    }

    public class Ingredient
    {
        public bool  IsContact    = true;
        public float CookPoints   = 0f;
        public bool  IsAirborne   = false;
        public bool  IsBurnt      = false;
        public bool  IsPlated     = false;
        public float AirtimeSec   = 0f;
        public float LaunchSpeedMmS = 0f;

        public static float ComputeRollingAccel(float thetaDeg)
        {
            float thetaRad = (180f - thetaDeg) * Mathf.Deg2Rad;
            // sin(180° − θ) equals sin θ, and 7007.143 is 5/7 of 9810 mm/s²; θ = 30° gives about
            // 3503.6 mm/s².
            return 7007.143f * Mathf.Sin(thetaRad);
        }

        public static float ComputeNormalForceOverM(float upwardAccelMmS2)
        {
            // Return the upward contact normal acceleration
            // The result reaches zero when the pan's upward acceleration equals 9810 mm/s².
            return MicroWokConfig.GravityMmS2 - upwardAccelMmS2;
        }

        public bool CheckDetach(float upwardAccelMmS2)
        {
            // Detachment threshold: a_rad >= 2.5 m/s^2
            if (upwardAccelMmS2 >= MicroWokConfig.DetachAccelThresholdMmS2)
            {
                IsContact = false;
                IsAirborne = true;
                // Launch speed is 3.5% of the upward acceleration, clamped to 90–220 mm/s: 2500
                // gives 87.5, which is raised to 90, and 8000 gives 280, which is capped at 220.
                LaunchSpeedMmS = Mathf.Clamp(upwardAccelMmS2 * 0.035f, 90f, 220f);
                AirtimeSec = 0.22f;
                return true;
            }
            return false;
        }

        public void StepThermal(float Tb, float zone, float dt)
        {
            if (!IsContact || IsPlated) return;
            // The heat factor (T − 60)/140 is clamped to 0..1.4. At 130 °C it is 0.5, giving 11
            // points per second in zone 1, so a fresh ingredient burns after about 9.1 s.
            float span = Mathf.Clamp((Tb - 60f) / 140f, 0f, 1.4f);
            CookPoints += MicroWokConfig.CookRateConst * zone * span * dt;
            if (CookPoints >= 100f)
            {
                IsBurnt = true;
            }
        }
    }

    public class ThermalModel
    {
        public float TemperatureC = 24f;

        public void StepPreheat(float dt)
        {
            // Preheat state Q_dot+ = 34.5C/s, Q_dot- = 0.12 * (TempSurface - 24)
            float qIn = MicroWokConfig.PreheatPowerW;
            // Loss balances input at 24 + 34.5/0.12 = 311.5 °C, above the 240 cap, so preheat
            // climbs until clamped. From 24 °C it rises at 34.5/1.2 = 28.75 °C per second.
            float qOut = MicroWokConfig.HeatLossCoeff * (TemperatureC - 24f);
            float netDeltaT = ((qIn - qOut) / MicroWokConfig.HeatCapacity) * dt;
            TemperatureC += netDeltaT;
            TemperatureC = Mathf.Clamp(TemperatureC, 24f, MicroWokConfig.MaxTemperatureC);
        }

        public void StepCooking(float dt)
        {
            // Cooking state Power = 18W, Q_dot- = 0.12 * (TempSurface - 24)
            float qIn = MicroWokConfig.ChargedPowerW;
            // Cooking settles at 24 + 18/0.12 = 174 °C; starting from 240 °C the pan cools at
            // about 6.6 °C per second.
            float qOut = MicroWokConfig.HeatLossCoeff * (TemperatureC - 24f);
            float netDeltaT = ((qIn - qOut) / MicroWokConfig.HeatCapacity) * dt;
            TemperatureC += netDeltaT;
            TemperatureC = Mathf.Clamp(TemperatureC, 24f, MicroWokConfig.MaxTemperatureC);
        }
    }

    public class SwirlClassifier
    {
        public static bool EvaluateSwirl(float radiusMm, float freqHz, float durationSec)
        {
            // All bounds are inclusive, and the motion must also have lasted at least 0.4 s.
            if (radiusMm >= 8f && radiusMm <= 15f && freqHz >= 1.0f && freqHz <= 1.6f && durationSec >= 0.4f)
            {
                return true;
            }
            return false;
        }
    }

    public class PlateGate
    {
        public static bool CheckPlate(float rollDeg, float distToPlateMm)
        {
            return rollDeg >= MicroWokConfig.PlateMinRollDeg && distToPlateMm <= MicroWokConfig.PlateMaxDistanceMm;
        }
    }

    public class WokRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform BowlTransform;
        public Transform BurnerTransform;
        public Transform PlateTransform;
        public List<Ingredient> Ingredients = new List<Ingredient>();

        [Header("State")]
        public ThermalModel Thermal = new ThermalModel();
        public int DishesCompleted = 0;
        public int OverflowCount = 0;
        public bool IsPaused = false;

        static readonly Vector3[] RimLocal = { new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0f, -0.5f) };
        readonly Vector3[] _rim = new Vector3[4];
        float _lastYMm = float.NaN, _lastVyMmS;
        bool _atPlate;

        void Start()
        {
            Ingredients.Add(new Ingredient());
            if (PlateTransform != null || BowlTransform == null) return;
            // No part of the board stands for the side plate, so the rig lays one beside the wok.
            PlateTransform = GameObject.CreatePrimitive(PrimitiveType.Cylinder).transform;
            Destroy(PlateTransform.GetComponent<Collider>());
            PlateTransform.SetParent(BowlTransform.parent, false);
            float s = BowlTransform.localScale.x;
            PlateTransform.localPosition = new Vector3(-s * 1.1f, 0.004f, 0f);
            PlateTransform.localScale = new Vector3(s * 0.8f, 0.002f, s * 0.8f);
        }

        /// <summary>
        /// The wok's upward acceleration, from its own motion, tosses resting ingredients; a
        /// tossed one lands back after its airtime. A tilt over the plate serves every ingredient
        /// in the wok, counting those not burnt as dishes, and a fresh one goes in.
        /// </summary>
        void Update()
        {
            if (IsPaused) return;
            float dt = Time.deltaTime;
            Thermal.StepCooking(dt);
            float upAccel = 0f;
            if (BowlTransform != null && dt > 0f)
            {
                float y = BowlTransform.position.y * 1000f, vy = float.IsNaN(_lastYMm) ? 0f : (y - _lastYMm) / dt;
                upAccel = (vy - _lastVyMmS) / dt;
                _lastYMm = y;
                _lastVyMmS = vy;
            }
            for (int i = 0; i < Ingredients.Count; i++)
            {
                Ingredient ing = Ingredients[i];
                if (ing.IsAirborne)
                {
                    ing.AirtimeSec -= dt;
                    if (ing.AirtimeSec <= 0f) { ing.IsAirborne = false; ing.IsContact = true; }
                }
                else if (!ing.IsPlated) ing.CheckDetach(upAccel);
                ing.StepThermal(Thermal.TemperatureC, 1.0f, dt);
            }
            if (BowlTransform == null || PlateTransform == null) return;
            for (int i = 0; i < 4; i++) _rim[i] = (BowlTransform.TransformPoint(RimLocal[i]) - BowlTransform.position) * 1000f;
            PropSpoon.FitGeometry(_rim, -Vector3.right, out _, out _, out _, out float rollDeg);
            bool atPlate = PlateGate.CheckPlate(rollDeg, Vector3.Distance(BowlTransform.position, PlateTransform.position) * 1000f);
            if (atPlate && !_atPlate)
            {
                int served = 0;
                for (int i = 0; i < Ingredients.Count; i++)
                {
                    Ingredient ing = Ingredients[i];
                    if (!ing.IsContact || ing.IsPlated) continue;
                    ing.IsPlated = true;
                    served++;
                    if (!ing.IsBurnt) DishesCompleted++;
                }
                if (served > 0) Ingredients.Add(new Ingredient());
            }
            _atPlate = atPlate;
        }
    }
}
