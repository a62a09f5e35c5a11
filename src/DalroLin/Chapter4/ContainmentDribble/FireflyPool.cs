/*
 * Creates the fixed set of seven lights and tests whether the creature picks one up.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class FireflyPool
    {
        public List<Firefly> Fireflies { get; } = new List<Firefly>();

        public void InitializeFireflies()
        {
            Fireflies.Clear();
            for (int i = 0; i < 7; i++)
            {
                // Heights run from 150 to 390 mm in 40 mm steps, and lanes cycle through Lane
                // values 0, 1 and 2.
                Fireflies.Add(new Firefly
                {
                    Id = i + 1,
                    HeightMm = 150f + i * 40f,
                    Lane = (Lane)(i % 3)
                });
            }
        }

        public bool CheckCollection(Firefly f, float dragonHeightMm, Lane dragonLane)
        {
            if (f.IsCollected) return false;
            if (f.Lane != dragonLane) return false;
            // A light is taken once, only in the creature's lane, and only within 26 mm. A light
            // at 230 mm is caught from 204 to 256 mm.
            if (Mathf.Abs(dragonHeightMm - f.HeightMm) <= ContainmentDribbleConfig.FireflyCollectRadiusMm)
            {
                f.IsCollected = true;
                return true;
            }
            return false;
        }
    }
}
