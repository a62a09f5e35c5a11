/*
 * Keeps the list of hand sensor points that FogField.Tick reads when clearing fog. AddSensor
 * stores a normalized direction, the standoff, the curve gain and a radius of 36 mm plus the
 * standoff.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// HandShell holds the sparse hand sensor points around the orb surface.
    /// </summary>
    public class HandShell
    {
        public List<SensorPoint> Sensors { get; } = new List<SensorPoint>();

        public void ClearSensors()
        {
            Sensors.Clear();
        }

        public void AddSensor(Vector3 dir, float standoffMm, float curveGain = 1.0f)
        {
            Sensors.Add(new SensorPoint
            {
                SurfaceDir = dir.normalized,
                RadiusMm = MysticSeerConfig.OrbRadiusMm + standoffMm,
                StandoffMm = standoffMm,
                CurveGain = curveGain
            });
        }
    }
}
