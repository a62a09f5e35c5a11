/*
 * Sizes an ellipsoid prop in metres and sets stride, sink delay, checkpoint spacing and plate
 * count.
 */
using UnityEngine;

namespace DalroLin.Chapter4.TrilobiteMarch
{
    /// <summary>
    /// Chapter 4 · Game #14: Trilobite March
    /// An ellipsoid body (32 × 24 × 14 mm semi-axes) marching through a fossil dig site.
    /// Spherical-joint closed chain remains the roll sensor.
    /// Slip segments remain stratigraphic zebra textures.
    /// Three plate stacks.
    /// </summary>
    public static class TrilobiteMarchConfig
    {
        // Ellipsoid semi-axes: 32 mm, 24 mm, 14 mm.
        public const float SemiAxisA = 0.032f;
        public const float SemiAxisB = 0.024f;
        public const float SemiAxisC = 0.014f;

        public const float StrideAdvanceMm = 24f;
        public const float SinkStartDelaySec = 1.6f;
        /// <summary>
        /// A checkpoint every 800 mm is about 33.3 strides of 24 mm.
        /// </summary>
        public const float CheckpointDistMm = 800f;
        public const int MaxPlates = 3;
    }
}
