/*
 * Maps a 0–1 hand openness to a shell angle from 0 to 45 degrees. SetShellOpenness applies it at
 * once, while UpdateShell moves toward it at a limited rate; the occlusion flag is stored
 * separately.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Renders the double-clam shell animations with maximum 45-degree opening angle.
    public class ClamRenderer
    {
        private float _shellAngle = 0.0f;
        private bool _isOccluded = false;

        public float ShellAngle => _shellAngle;
        public bool IsOccluded => _isOccluded;

        public void SetShellOpenness(float openness)
        {
            _shellAngle = Mathf.Lerp(0f, 45f, Mathf.Clamp01(openness));
        }

        public void SetOcclusion(bool occluded)
        {
            _isOccluded = occluded;
        }

        public void UpdateShell(float openness, float deltaTime)
        {
            float targetAngle = Mathf.Lerp(0f, 45f, Mathf.Clamp01(openness));
            // The shell turns at most 90 degrees per second, so a full swing from 0 to 45 degrees
            // takes 0.5 s; a negative deltaTime counts as zero.
            _shellAngle = Mathf.MoveTowards(_shellAngle, targetAngle, 90.0f * Mathf.Max(0f, deltaTime));
        }
    }
}
