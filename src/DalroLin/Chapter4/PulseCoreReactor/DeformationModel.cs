/*
 * Converts ball compression depth into contact force with a three-halves power law.
 */
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// DeformationModel represents Hertzian contact surface surface sphere deformation compression dynamics.
    /// F = K * delta^1.5, where K = 0.5677 N/mm^1.5.
    /// </summary>
    public class DeformationModel
    {
        public const float HertzK = 0.5677f;

        public float ComputeForce(float deltaMm)
        {
            // No compression gives no force. For example, 4 mm gives 0.5677 × 8 ≈ 4.54.
            if (deltaMm <= 0f) return 0f;
            return HertzK * Mathf.Pow(deltaMm, 1.5f);
        }
    }
}
