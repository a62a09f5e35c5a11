/*
 * Plain data for one meadow object: its kind, ground position in mm, radius, mass and whether it
 * has been captured.
 */
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    /// <summary>
    /// HarvestEntity represents a single entity in the meadow to be harvested.
    /// </summary>
    public class HarvestEntity
    {
        public int Id;
        public HarvestKind Kind;
        public Vector2 Position;
        public float RadiusMm;
        public float Mass;
        public bool Captured;
    }
}
