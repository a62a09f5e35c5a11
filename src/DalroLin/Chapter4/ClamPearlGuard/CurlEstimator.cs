/*
 * Turns up to five finger curl angles into a mean curl and a 0–1 openness on each update. Openness
 * stays at 1 (fully open) until the first UpdateCurls with data, and MeanCurl and Openness change
 * only when UpdateCurls runs.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Estimates finger curls [0.0 to 1.0] from raw CurlAngleDeg.
    public class CurlEstimator
    {
        // Default calibration (in degrees) for a player's fist:
        // Thumb=40, Index=40, Middle=40, Ring=40, Pinky=40.
        private float[] _fistCalib = new float[] { 40f, 40f, 40f, 40f, 40f };
        
        // Current curls (degrees).
        private float[] _curls = new float[5];
        
        private float _meanCurl = 0f;
        private float _openness = 1.0f;

        public float MeanCurl => _meanCurl;
        public float Openness => _openness;

        // Sets fist calibration values in degrees (one per finger).
        public void SetFistCalibration(float[] calib)
        {
            // A null array, or one that does not hold exactly five values, is ignored and the
            // previous calibration stays.
            if (calib != null && calib.Length == 5)
            {
                System.Array.Copy(calib, _fistCalib, 5);
            }
        }

        // Calculates openness [0.0 (fist), 1.0 (fully open)] from mean curl (degrees).
        // Linear range: 20 deg = 1.0, 120 deg = 0.0.
        public static float ComputeOpenness(float meanCurlDeg)
        {
            float r0 = ClamPearlGuardConfig.OpennessMinCurlDeg;
            float r1 = ClamPearlGuardConfig.OpennessMaxCurlDeg;
            // Example: a mean of 70 degrees gives raw 0.5 and openness 0.5; 20 degrees or less
            // clamps to 1, and 120 or more clamps to 0.
            float raw = (meanCurlDeg - r0) / (r1 - r0);
            return Mathf.Clamp01(1.0f - raw);
        }

        // Runs the update every frame.
        public void UpdateCurls(float[] rawCurls)
        {
            if (rawCurls == null || rawCurls.Length == 0) return;
            
            float sum = 0f;
            // Entries beyond five are ignored. With fewer entries the mean uses only those given,
            // so 30, 50 and 70 give 50 degrees and openness 0.7.
            int count = Mathf.Min(rawCurls.Length, 5);
            for (int i = 0; i < count; i++)
            {
                _curls[i] = rawCurls[i];
                sum += _curls[i];
            }
            _meanCurl = sum / count;
            _openness = ComputeOpenness(_meanCurl);
        }
    }
}
