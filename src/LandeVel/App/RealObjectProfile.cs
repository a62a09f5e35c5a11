/*
 * Describes a detected real-world object by label, size, pose, origin and confidence, and derives
 * the size and shape hints the game matcher reads. IsValid and MaxDimension gate every use of the
 * object in family resolution and size blending, and InferShape supplies a shape when the trace is
 * unrecognised.
 */
using UnityEngine;

namespace LandeVel.App
{
    public struct RealObjectProfile
    {
        public bool HasObject;
        public string Label;
        public Vector3 SizeMeters;
        public Vector3 PositionWorld;
        public Quaternion RotationWorld;
        public Vector3 SurfaceNormalWorld;
        public RealObjectSource Source;
        public string AnchorUuid;
        public float Confidence;

        /// <summary>
        /// Largest axis in metres; this is the value compared with the family boundaries and
        /// blended into the physical size.
        /// </summary>
        public float MaxDimension => Mathf.Max(SizeMeters.x, Mathf.Max(SizeMeters.y, SizeMeters.z));
        public float MinDimension => Mathf.Min(SizeMeters.x, Mathf.Min(SizeMeters.y, SizeMeters.z));
        public float VolumeM3 => Mathf.Max(0f, SizeMeters.x * SizeMeters.y * SizeMeters.z);

        /// <summary>
        /// The object must have HasObject set and a largest side between 1 cm and 4 m; otherwise
        /// matching treats the profile as absent.
        /// </summary>
        public bool IsValid => HasObject && MaxDimension >= 0.01f && MaxDimension <= 4f;

        /// <summary>
        /// The 0.1 m cube and the label exist for display only, since HasObject is false and so
        /// IsValid is false.
        /// </summary>
        public static RealObjectProfile None(Vector3 fallbackPosition)
        {
            return new RealObjectProfile
            {
                HasObject = false,
                Label = "Open space",
                SizeMeters = new Vector3(0.1f, 0.1f, 0.1f),
                PositionWorld = fallbackPosition,
                RotationWorld = Quaternion.identity,
                SurfaceNormalWorld = Vector3.up,
                Source = RealObjectSource.None,
                AnchorUuid = string.Empty,
                Confidence = 0f
            };
        }

        /// <summary>
        /// Infers the most appropriate shape from the real object's label and geometry.
        /// Label keywords come first; otherwise a tall object → ProlateSpheroid,
        /// a flat or narrow object → OblateSpheroid, anything else → TrueSphere.
        /// </summary>
        public ShapeKind InferShape()
        {
            // Without an object this returns Unknown, which leaves the family at None when the
            // trace is also Unknown.
            if (!HasObject) return ShapeKind.Unknown;

            // The keyword checks are case-insensitive substring tests taken in order, so a label
            // containing words from several groups takes the earliest group.
            string norm = (Label ?? string.Empty).ToLowerInvariant();

            // Semantic hints beat aspect ratio
            if (norm.Contains("bowl") || norm.Contains("vase") || norm.Contains("cup") || norm.Contains("pot") || norm.Contains("sink") || norm.Contains("basin"))
                return ShapeKind.DomedBowl;
            if (norm.Contains("ball") || norm.Contains("sphere") || norm.Contains("orb"))
                return ShapeKind.TrueSphere;
            if (norm.Contains("bottle") || norm.Contains("can") || norm.Contains("cylinder"))
                return ShapeKind.ProlateSpheroid;
            if (norm.Contains("table") || norm.Contains("desk") || norm.Contains("shelf") ||
                norm.Contains("floor") || norm.Contains("rug") || norm.Contains("bed"))
                return ShapeKind.DomedBowl;
            if (norm.Contains("couch") || norm.Contains("sofa") || norm.Contains("chair"))
                return ShapeKind.OblateSpheroid;

            // Geometric fallback on aspect ratios
            float w = Mathf.Max(0.001f, Mathf.Max(SizeMeters.x, SizeMeters.z));
            // Height is the y axis, and width is the larger of x and z floored at 1 mm. Example:
            // 0.3 × 0.1 × 0.3 m gives aspect 0.33, so Oblate; 0.1 × 0.2 × 0.1 gives 2.0, so
            // Prolate; 0.3 × 0.25 × 0.1 gives aspect 0.83 but lateral 0.33, so Oblate.
            float h = SizeMeters.y;
            float aspect = h / w;
            float lateral = Mathf.Min(SizeMeters.x, SizeMeters.z) / Mathf.Max(0.001f, Mathf.Max(SizeMeters.x, SizeMeters.z));

            if (aspect < 0.42f) return ShapeKind.OblateSpheroid;
            if (aspect > 1.32f) return ShapeKind.ProlateSpheroid;
            if (lateral < 0.55f) return ShapeKind.OblateSpheroid;
            return ShapeKind.TrueSphere;
        }

        public float SizeTierMeters() => MaxDimension;

        public string Describe()
        {
            if (!HasObject) return "No real object selected";
            // Each axis is shown in whole millimetres, and an empty label is shown as Object.
            return string.Format("{0}  {1:0} x {2:0} x {3:0} mm  [{4}]",
                string.IsNullOrEmpty(Label) ? "Object" : Label,
                SizeMeters.x * 1000f,
                SizeMeters.y * 1000f,
                SizeMeters.z * 1000f,
                Source);
        }
    }
}
