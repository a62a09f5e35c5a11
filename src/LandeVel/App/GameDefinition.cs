/*
 * One row of the game catalogue: what GameCatalog.Add fills in for each of the fifty games. It
 * holds data only; the one derived value is the nominal size in metres.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>A catalogue entry: slug, titles, family, shape, size range, rig type and look.</summary>
    public sealed class GameDefinition
    {
        public string Slug;
        public string Title;
        public string ChapterSlug;
        public GameFamily Family;
        public ShapeKind Shape;
        public float NominalSizeMm;
        public float MinSizeMm;
        public float MaxSizeMm;
        public string RigTypeName;
        public MiniGameObjective Objective;
        public string Instruction;
        public Color Primary;
        public Color Accent;
        public int Difficulty;
        public string[] RealObjectKeywords;

        /// <summary>NominalSizeMm in metres.</summary>
        public float NominalSizeMeters => NominalSizeMm / 1000f;
    }
}
