/*
 * Counts a crystal hit when the aim is within 9.5 degrees on either side of the target, so -9.5
 * passes and 9.6 fails.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Core gameplay tracking: bumpers, crystal hits, and physical tuning.
    public class PinballSystem
    {
        public bool CheckCrystalHit(float angleOffTargetDeg)
        {
            // Crystal hit threshold: 7.5 + 2.0 = 9.5 degrees.
            return Mathf.Abs(angleOffTargetDeg) <= CagePinballConfig.PinballAimThresholdDeg;
        }
    }
}
