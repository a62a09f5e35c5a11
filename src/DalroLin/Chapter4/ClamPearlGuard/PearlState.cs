/*
 * Holds the pearl's charge (0–100), integrity (0–100, starting full), shield (0–1) and a score
 * with no upper bound. Each mutator clamps its value, and Reset restores the starting values.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Manages Pearl state: charge, integrity, shield, and score tracking.
    public class PearlState
    {
        private float _charge = 0f;
        private int _integrity = ClamPearlGuardConfig.InitialIntegrity;
        private float _shield = 0f;
        private int _score = 0;

        public float Charge => _charge;
        public int Integrity => _integrity;
        public float Shield => _shield;
        public int Score => _score;

        public void AddScore(int amount)
        {
            _score += amount;
        }

        public void TakeDamage(int amount)
        {
            // A negative amount heals, but never past 100; 30 damage at integrity 20 leaves 0.
            _integrity = Mathf.Clamp(_integrity - amount, 0, ClamPearlGuardConfig.InitialIntegrity);
        }

        public void AddCharge(float amount)
        {
            _charge = Mathf.Clamp(_charge + amount, 0f, ClamPearlGuardConfig.ChargeFullUnits);
        }

        public void SetShield(float amount)
        {
            _shield = Mathf.Clamp01(amount);
        }

        public void Reset()
        {
            _charge = 0f;
            _integrity = ClamPearlGuardConfig.InitialIntegrity;
            _shield = 0f;
            _score = 0;
        }
    }
}
