/*
 * Keeps a 0 to 100 stability value that imp pushes and topples lower and that ring-outs and slow
 * regain while nearly upright raise. It also counts bout losses, and two losses mean game over.
 * Reset restores the value but keeps the loss count.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Manages stability: imp pushes, topple losses, ring-out restores,
    /// and regain while upright.
    /// </summary>
    public class StabilityMeter
    {
        public int Value { get; private set; } = 100;
        public int LossesCount { get; private set; }
        public bool IsBoutLost => Value <= 0;
        public bool IsGameOver => LossesCount >= 2;

        public event Action<int> OnStabilityChanged;
        public event Action OnBoutLost;
        public event Action OnGameOver;

        private float regainRemainder;

        public void Reset()
        {
            Value = 100;
            regainRemainder = 0f;
        }

        public void ApplyImpPush()
        {
            if (IsBoutLost) return;
            Value = Mathf.Max(0, Value - 8);
            OnStabilityChanged?.Invoke(Value);
            CheckLoss();
        }

        public void ApplyToppleLoss()
        {
            // Three topples from full take the value from 100 to 66, 32, then 0.
            if (IsBoutLost) return;
            Value = Mathf.Max(0, Value - 34);
            OnStabilityChanged?.Invoke(Value);
            CheckLoss();
        }

        public void RestoreOnRingOut()
        {
            Value = Mathf.Min(100, Value + 3);
            OnStabilityChanged?.Invoke(Value);
        }

        public void Step(float dt, float thetaDeg)
        {
            // Steady regain: +4% per second while stable
            if (Value > 0 && Mathf.Abs(thetaDeg) < 5f && Value < 100)
            {
                // The fractional carry lets short frames still add whole points: at 60 fps each
                // frame adds about 0.067, so one point lands every 15 frames.
                regainRemainder += 4f * dt;
                int gain = Mathf.FloorToInt(regainRemainder);
                regainRemainder -= gain;
                Value = Mathf.Min(100, Value + gain);
                if (gain > 0) OnStabilityChanged?.Invoke(Value);
            }
        }

        private void CheckLoss()
        {
            // A bout already lost takes no further hits, so only the hit that brings Value to 0
            // adds a loss.
            if (Value <= 0)
            {
                LossesCount++;
                OnBoutLost?.Invoke();
                if (LossesCount >= 2)
                {
                    OnGameOver?.Invoke();
                }
            }
        }
    }
}
