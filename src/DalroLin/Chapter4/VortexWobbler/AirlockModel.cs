/*
 * Tracks hull pips, heat capped at 100 and docking score. Each debris breach costs one pip,
 * floored at 0, and adds 18 heat. Each docked pod adds 100 points, and overdrive adds 6 heat per
 * second.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.VortexWobbler
{
    /// <summary>
    /// Tracks hull pips, overdrive heat, and pod docking score.
    /// </summary>
    public class AirlockModel
    {
        public int HullPips { get; private set; } = 3;
        public float Heat { get; private set; } = 0f;
        public int Score { get; private set; } = 0;
        public int PodsDocked { get; private set; } = 0;

        public event Action<int> OnHullChanged;
        public event Action<float> OnHeatChanged;
        public event Action OnPodDocked;

        public void HandleDebrisBreach()
        {
            HullPips = Mathf.Max(0, HullPips - 1);
            Heat = Mathf.Min(100f, Heat + 18f);
            OnHullChanged?.Invoke(HullPips);
            OnHeatChanged?.Invoke(Heat);
        }

        public void HandlePodDock()
        {
            Score += 100;
            PodsDocked++;
            OnPodDocked?.Invoke();
        }

        public void StepOverdriveHeat(float dt)
        {
            Heat = Mathf.Min(100f, Heat + 6f * dt);
            // The event fires on every call, even when heat is already at its cap; starting from
            // 0, one breach followed by 5 s of overdrive reaches 48.
            OnHeatChanged?.Invoke(Heat);
        }
    }
}
