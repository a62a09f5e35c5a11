/*
 * Collects a world-space trace of hand or controller positions and classifies it as one of five
 * primitives with a size and a confidence. The recognizer works as a small state machine. Begin
 * clears the buffer and arms it, AddSample appends points that pass spacing, length and time
 * limits, Complete disarms it and fits the buffer, and Peek fits without disarming. Analyse finds
 * the trace's best-fit plane by PCA through JacobiEigen, projects the points into it, and derives
 * extents, a circle-fit diameter, flatness, end-to-end closure and angular sweep, from which it
 * picks the kind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Five geometric primitives a trace can be classified as:
    /// True Sphere, Prolate Spheroid, Oblate Spheroid, Hemisphere, Domed Bowl.
    /// </summary>
    public enum ShapeKind
    {
        /// <summary>
        /// As the first member, Unknown is the enum's default value, so a zeroed ShapeSignature
        /// reads as unrecognised.
        /// </summary>
        Unknown,
        /// <summary>Equal-axis closed orb (aspect ratio &lt; 1.16).</summary>
        TrueSphere,
        /// <summary>Elongated volumetric blob.</summary>
        ProlateSpheroid,
        /// <summary>Flattened volumetric blob.</summary>
        OblateSpheroid,
        /// <summary>Open arc trace whose middle does not dip below its ends.</summary>
        Hemisphere,
        /// <summary>Open arc trace whose middle dips below its ends.</summary>
        DomedBowl,
    }

    /// <summary>
    /// In the matcher, IsSpheroid selects the 1.1 mismatch penalty and IsDome selects the 0.55 one;
    /// TrueSphere belongs to neither.
    /// </summary>
    public static class ShapeKindExtensions
    {
        public static bool IsSphere(this ShapeKind kind) => kind == ShapeKind.TrueSphere;
        public static bool IsSpheroid(this ShapeKind kind)
            => kind == ShapeKind.ProlateSpheroid || kind == ShapeKind.OblateSpheroid;
        public static bool IsDome(this ShapeKind kind)
            => kind == ShapeKind.Hemisphere || kind == ShapeKind.DomedBowl;
        public static string ToDisplayName(this ShapeKind kind) => kind switch
        {
            ShapeKind.TrueSphere => "True Sphere",
            ShapeKind.ProlateSpheroid => "Prolate Spheroid",
            ShapeKind.OblateSpheroid => "Oblate Spheroid",
            ShapeKind.Hemisphere => "Hemisphere",
            ShapeKind.DomedBowl => "Domed Bowl",
            _ => "Unknown",
        };

        /// <summary>Maps the resolved GameFamily back to a canonical authored ShapeKind.</summary>
        public static ShapeKind FromFamily(GameFamily family) => family switch
        {
            GameFamily.SpherePinch => ShapeKind.TrueSphere,
            GameFamily.SpherePalm => ShapeKind.TrueSphere,
            GameFamily.Spheroid => ShapeKind.OblateSpheroid,
            GameFamily.HemispherePinch => ShapeKind.DomedBowl,
            GameFamily.HemisphereHand => ShapeKind.DomedBowl,
            _ => ShapeKind.Unknown,
        };
    }

    public struct ShapeSignature
    {
        public ShapeKind Kind;
        public Vector3 CenterWorld;
        public Quaternion Basis;
        public Vector3 SizeMeters;
        public Vector3 PrincipalAxisWorld;
        public float DiameterMeters;
        public float AspectRatio;
        public float Closure;
        public float SweepDegrees;
        public float PlanarityRms;
        public float Confidence;
        public int PointCount;

        /// <summary>
        /// A signature needs a known kind, at least MinPoints samples and a 15 mm diameter;
        /// Unknown() fails on both kind and point count.
        /// </summary>
        public bool IsUsable => Kind != ShapeKind.Unknown && PointCount >= ShapeGestureRecognizer.MinPoints && DiameterMeters >= 0.015f;

        public string ShortSummary()
        {
            if (!IsUsable) return "No shape";
            return string.Format("{0}  {1:0} mm  conf {2:0}%",
                Kind.ToDisplayName(), DiameterMeters * 1000f, Mathf.RoundToInt(Confidence * 100f));
        }

        /// <summary>
        /// Every rejection path returns this value, which has zero confidence and is never usable.
        /// </summary>
        public static ShapeSignature Unknown(Vector3 center)
        {
            return new ShapeSignature
            {
                Kind = ShapeKind.Unknown,
                CenterWorld = center,
                Basis = Quaternion.identity,
                SizeMeters = Vector3.one * 0.05f,
                PrincipalAxisWorld = Vector3.up,
                DiameterMeters = 0.05f,
                AspectRatio = 1f,
                Closure = 0f,
                SweepDegrees = 0f,
                PlanarityRms = 1f,
                Confidence = 0f,
                PointCount = 0,
            };
        }
    }

    /// <summary>
    /// Records a finger/controller trace in WORLD space and fits one of
    /// sphere, spheroid, hemisphere, or domed-bowl.
    /// </summary>
    public sealed class ShapeGestureRecognizer
    {
        /// <summary>
        /// Complete and Peek refuse to fit fewer than 24 points, and IsUsable applies the same bar.
        /// </summary>
        public const int MinPoints = 24;
        public const float MinSampleSpacingMeters = 0.0015f;
        public const float MaxTraceSeconds = 8f;
        public const float MinTraceSeconds = 0.35f;

        /// <summary>
        /// The sample buffer is reused across traces; Begin and Cancel clear it rather than
        /// reallocate it.
        /// </summary>
        private readonly List<Vector3> _points = new List<Vector3>(256);
        private float _seconds;
        private bool _active;
        /// <summary>
        /// Holds the time of the first accepted sample, or -1 while none has arrived; _seconds is
        /// measured from it.
        /// </summary>
        private float _firstSampleTime = -1f;

        public int PointCount => _points.Count;
        public bool IsActive => _active;
        public float DurationSeconds => _seconds;
        public float PathLengthMeters { get; private set; }

        public IReadOnlyList<Vector3> Points => _points;

        /// <summary>
        /// Must run before AddSample, or every sample is rejected.
        /// </summary>
        public void Begin()
        {
            _points.Clear();
            _seconds = 0f;
            _firstSampleTime = -1f;
            PathLengthMeters = 0f;
            _active = true;
        }

        public void Cancel()
        {
            _points.Clear();
            _active = false;
            _seconds = 0f;
            _firstSampleTime = -1f;
            PathLengthMeters = 0f;
        }

        /// <summary>Append a world-space sample; returns false if the trace was rejected.</summary>
        public bool AddSample(Vector3 point, float now)
        {
            // Samples arriving outside a Begin and Complete or Cancel pair are ignored.
            if (!_active) return false;

            if (_points.Count > 0)
            {
                float d = Vector3.Distance(point, _points[_points.Count - 1]);
                // Points within 1.5 mm of the last kept point are dropped, so a still hand does
                // not pile up duplicates that would skew the mean and covariance.
                if (d < MinSampleSpacingMeters)
                    return false;
                PathLengthMeters += d;
                // Once the summed path passes 8 m, every later sample is refused while the trace
                // stays active.
                if (PathLengthMeters > 8f)
                    return false;
            }

            if (_firstSampleTime < 0f)
                _firstSampleTime = now;

            // Elapsed time counts from the first sample; after 8 s new samples are refused, but
            // the trace stays active until Complete or Cancel.
            _seconds = Mathf.Max(0f, now - _firstSampleTime);
            if (_seconds > MaxTraceSeconds)
                return false;

            _points.Add(point);
            return true;
        }

        /// <summary>End the trace and return the fitted signature.</summary>
        public ShapeSignature Complete(Vector3 fallbackCenter)
        {
            if (!_active)
                return ShapeSignature.Unknown(fallbackCenter);

            // The recognizer disarms before validating, so a rejected trace still ends the gesture
            // and the next one needs Begin.
            _active = false;
            // Both limits must hold, which rejects quick taps that happen to produce many samples.
            if (_points.Count < MinPoints || _seconds < MinTraceSeconds)
                return ShapeSignature.Unknown(fallbackCenter);

            return Analyse(_points);
        }

        /// <summary>Fit the current buffer without consuming it (for live hover feedback).</summary>
        public ShapeSignature Peek(Vector3 fallbackCenter)
        {
            // Only the point count is checked, not duration or active state, so a preview can
            // differ from what Complete later returns.
            if (_points.Count < MinPoints)
                return ShapeSignature.Unknown(fallbackCenter);
            return Analyse(_points);
        }

        /// <summary>
        /// PCA + sweep classification.
        /// Classification is scale-relative (principal-axis extent ratio + sweep), NOT shape-name keywords.
        ///
        /// Shapes: True Sphere, Prolate Spheroid, Oblate Spheroid, Hemisphere, Domed Bowl.
        /// </summary>
        public static ShapeSignature Analyse(IReadOnlyList<Vector3> pts)
        {
            int n = pts.Count;
            // Fewer than three points cannot define a plane, so the first point, or the origin,
            // becomes the fallback centre.
            if (n < 3) return ShapeSignature.Unknown(n > 0 ? pts[0] : Vector3.zero);

            // Mean
            Vector3 mean = Vector3.zero;
            for (int i = 0; i < n; i++) mean += pts[i];
            mean /= n;

            // Covariance
            double[,] cov = new double[3, 3];
            for (int i = 0; i < n; i++)
            {
                double dx = pts[i].x - mean.x;
                double dy = pts[i].y - mean.y;
                double dz = pts[i].z - mean.z;
                cov[0, 0] += dx * dx; cov[1, 1] += dy * dy; cov[2, 2] += dz * dz;
                cov[0, 1] += dx * dy; cov[0, 2] += dx * dz; cov[1, 2] += dy * dz;
            }
            // This is the population covariance, divided by n; only the upper triangle was
            // accumulated, so it is mirrored here.
            cov[0, 0] /= n; cov[1, 1] /= n; cov[2, 2] /= n;
            cov[0, 1] /= n; cov[0, 2] /= n; cov[1, 2] /= n;
            cov[1, 0] = cov[0, 1]; cov[2, 0] = cov[0, 2]; cov[2, 1] = cov[1, 2];

            // Eigenvalues come back unsorted, and the selection sort below orders indices by
            // descending variance. After it, u is the long axis, v the second, and w the normal of
            // the best-fit plane.
            JacobiEigen(cov, out double[] evals, out double[,] evecs);
            int[] order = { 0, 1, 2 };
            for (int i = 0; i < 2; i++)
                for (int j = i + 1; j < 3; j++)
                    if (evals[order[j]] > evals[order[i]])
                    {
                        int t = order[i]; order[i] = order[j]; order[j] = t;
                    }

            // Eigenvectors are read as columns of evecs, matching how JacobiEigen accumulates its
            // rotations.
            Vector3 u = new Vector3((float)evecs[0, order[0]], (float)evecs[1, order[0]], (float)evecs[2, order[0]]).normalized;
            Vector3 v = new Vector3((float)evecs[0, order[1]], (float)evecs[1, order[1]], (float)evecs[2, order[1]]).normalized;
            Vector3 w = new Vector3((float)evecs[0, order[2]], (float)evecs[1, order[2]], (float)evecs[2, order[2]]).normalized;
            // Replaces near-zero vectors so that later dot products and the LookRotation call get
            // usable axes.
            if (u.sqrMagnitude < 1e-8f) u = Vector3.right;
            if (v.sqrMagnitude < 1e-8f) v = Vector3.forward;
            if (w.sqrMagnitude < 1e-8f) w = Vector3.Cross(u, v);
            // Flips w so that u, v and w form a right-handed frame, which keeps the sign of the
            // plane normal in Basis consistent.
            if (Vector3.Dot(Vector3.Cross(u, v), w) < 0f) w = -w;

            // Project onto the principal plane
            Vector2[] q = new Vector2[n];
            // Each point becomes 2D coordinates in the u–v plane; the out-of-plane part is
            // measured separately as planarity.
            for (int i = 0; i < n; i++)
            {
                Vector3 d = pts[i] - mean;
                q[i] = new Vector2(Vector3.Dot(d, u), Vector3.Dot(d, v));
            }
            Vector2 m2 = Vector2.zero;
            for (int i = 0; i < n; i++) m2 += q[i];
            m2 /= n;

            double varX = 0, varY = 0, covXY = 0;
            for (int i = 0; i < n; i++)
            {
                double dx = q[i].x - m2.x, dy = q[i].y - m2.y;
                varX += dx * dx; varY += dy * dy; covXY += dx * dy;
            }
            varX /= n; varY /= n; covXY /= n;
            // Angle of the 2D principal axis from the closed form 0.5·atan2(2σxy, σxx − σyy);
            // extents are then measured along it and its perpendicular.
            double axisAngle = 0.5 * Math.Atan2(2 * covXY, varX - varY);
            var dir = new Vector2((float)Math.Cos(axisAngle), (float)Math.Sin(axisAngle));
            var perp = new Vector2(-dir.y, dir.x);

            float minA = float.MaxValue, maxA = float.MinValue;
            float minI = float.MaxValue, maxI = float.MinValue;
            for (int i = 0; i < n; i++)
            {
                float pa = Vector2.Dot(q[i] - m2, dir);
                float pi = Vector2.Dot(q[i] - m2, perp);
                minA = Mathf.Min(minA, pa); maxA = Mathf.Max(maxA, pa);
                minI = Mathf.Min(minI, pi); maxI = Mathf.Max(maxI, pi);
            }
            // Extents are floored at 0.1 mm so the aspect ratio never divides by zero. Example: a
            // 200 × 100 mm ellipse gives aspect 2, and a circle gives about 1.
            float span = Mathf.Max(0.0001f, maxA - minA);
            float cross = Mathf.Max(0.0001f, maxI - minI);
            float dim1 = Mathf.Max(span, cross);
            float dim2 = Mathf.Min(span, cross);
            float aspect = dim1 / dim2;

            // Least-squares circle fit for the diameter estimate.
            double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0, sxxx = 0, syyy = 0, sxyy = 0, sxxy = 0;
            for (int i = 0; i < n; i++)
            {
                double xi = q[i].x, yi = q[i].y;
                sx += xi; sy += yi; sxx += xi * xi; syy += yi * yi; sxy += xi * yi;
                sxxx += xi * xi * xi; syyy += yi * yi * yi; sxyy += xi * yi * yi; sxxy += xi * xi * yi;
            }
            // Algebraic least-squares circle fit: setting the gradient of Σ(x²+y²−2ax−2by−c)² to
            // zero gives A·cx + B·cy = D and B·cx + C·cy = E, solved below by Cramer's rule.
            double A = 2 * (sxx - sx * sx / n);
            double B = 2 * (sxy - sx * sy / n);
            double C = 2 * (syy - sy * sy / n);
            double D = (sxxx + sxyy) - (sxx + syy) * sx / n;
            double E = (syyy + sxxy) - (sxx + syy) * sy / n;
            double det = A * C - B * B;
            float fitDiameter = dim1;
            // A near-zero determinant means the points are nearly collinear, so the larger extent
            // stays as the diameter.
            if (Math.Abs(det) > 1e-9)
            {
                double cx = (D * C - B * E) / det;
                double cy = (A * E - B * D) / det;
                double r2 = 0;
                for (int i = 0; i < n; i++)
                {
                    double dx = q[i].x - cx, dy = q[i].y - cy;
                    r2 += dx * dx + dy * dy;
                }
                // The RMS distance to the fitted centre is taken as the radius, so points on a 50
                // mm radius give a 100 mm diameter. Radii outside 5 mm–3 m are ignored and the
                // extent is kept.
                float rms = (float)Math.Sqrt(r2 / n);
                if (rms > 0.005f && rms < 3f)
                    fitDiameter = rms * 2f; // radius → diameter
            }

            float planarityRms = 0f;
            for (int i = 0; i < n; i++)
            {
                // Signed distance from the best-fit plane; its RMS measures how flat the trace is.
                float pn = Vector3.Dot(pts[i] - mean, w);
                planarityRms += pn * pn;
            }
            planarityRms = Mathf.Sqrt(planarityRms / n);

            float pathLen = 0f;
            for (int i = 1; i < n; i++) pathLen += Vector3.Distance(pts[i], pts[i - 1]);
            float openingGap = Vector3.Distance(pts[0], pts[n - 1]);
            // Near 0 for a closed loop, while a semicircle 200 mm across gives 0.2 / 0.314 ≈ 0.64;
            // a zero-length path counts as fully open.
            float closure = pathLen > 0.00001f ? Mathf.Clamp01(openingGap / pathLen) : 1f;

            // Sweep around the centroid in the principal plane.
            float sweepDeg = 0f;
            float prevAngle = 0f;
            for (int i = 0; i < n; i++)
            {
                Vector2 rel = q[i] - m2;
                float ang = Mathf.Atan2(rel.y, rel.x) * Mathf.Rad2Deg;
                if (i > 0)
                {
                    // DeltaAngle wraps each step into ±180°, so crossing the −180/180 seam adds a
                    // small step rather than a near-360 jump.
                    float step = Mathf.DeltaAngle(prevAngle, ang);
                    sweepDeg += Mathf.Abs(step); // unsigned to capture full dome
                }
                prevAngle = ang;
            }
            // Unsigned steps mean back-and-forth strokes also add up, so the total is capped at
            // one full turn.
            if (sweepDeg > 360f) sweepDeg = 360f;

            // Dome axis: points must dip below the chord.
            bool isBowl = false;
            // Only open traces that curve by more than 90° are tested for a dip.
            if (closure > 0.18f && sweepDeg > 90f)
            {
                Vector3 chordStart = pts[0];
                Vector3 chordEnd = pts[n - 1];
                // The middle sample by index is compared in world y with the mean of the two end
                // heights; ends at 1.0 m with a middle at 0.9 m make a bowl.
                Vector3 chordMid = pts[n / 2];
                float chordY = (chordStart.y + chordEnd.y) * 0.5f;
                isBowl = chordMid.y < chordY;
            }

            // World-space principal direction from the 2D principal directions.
            Vector3 worldDir = (u * dir.x + v * dir.y).normalized;
            // Vertical share of the long axis; above 0.55, or within about 57° of vertical, an
            // elongated loop counts as prolate, and otherwise as oblate.
            float worldH = Mathf.Abs(Vector3.Dot(worldDir, Vector3.up));
            // Takes the larger of the circle fit and the largest extent, kept between 1 cm and 1.5
            // m.
            float diameter = Mathf.Max(fitDiameter, dim1);
            diameter = Mathf.Clamp(diameter, 0.01f, 1.5f);

            // Shape discrimination: closure first, then sweep, then aspect.
            bool isClosedLoop = closure < 0.16f;
            // A closure under 0.16 counts as a closed loop. Open traces with sweep 130–350° are
            // arcs, and since closures between 0.16 and 0.18 skip the dip test, those arcs always
            // come out as Hemisphere. A sweep above 350° without closure reuses the closed-loop
            // rules, and anything else is Unknown.
            ShapeKind kind;
            if (isClosedLoop)
            {
                if (aspect < 1.16f)          kind = ShapeKind.TrueSphere;          // equal-axis closed orb
                else if (worldH > 0.55f)     kind = ShapeKind.ProlateSpheroid;       // elongated volumetric blob
                else                         kind = ShapeKind.OblateSpheroid;         // flattened volumetric blob
            }
            else if (sweepDeg >= 130f && sweepDeg <= 350f)
            {
                kind = isBowl ? ShapeKind.DomedBowl : ShapeKind.Hemisphere;
            }
            else if (sweepDeg > 350f)
            {
                kind = aspect < 1.16f ? ShapeKind.TrueSphere
                     : worldH > 0.55f ? ShapeKind.ProlateSpheroid : ShapeKind.OblateSpheroid;
            }
            else
            {
                kind = ShapeKind.Unknown;
            }

            // Confidence: planarity, sweep depth, point count, nominal size prior.
            float planarity = Mathf.Clamp01(1f - (planarityRms / Mathf.Max(0.02f, diameter * 0.6f)));
            // Closed traces earn sweep confidence from how tight the closure is, and open ones
            // from sweep, which reaches full marks at 230°.
            float sweepConf = isClosedLoop ? Mathf.Clamp01(1f - closure / 0.16f) : Mathf.Clamp01((sweepDeg - 110f) / 120f);
            float countConf = Mathf.Clamp01((n - MinPoints) / 80f);
            // The weights after the 0.3 base sum to 0.7, so a perfect trace reaches 1. Example:
            // closure 0.04 (0.75), 6 mm planarity on a 100 mm trace (0.9), 64 points (0.5) and a
            // 0.1 m diameter (1.0) give 0.3 + 0.225 + 0.18 + 0.075 + 0.05 = 0.83.
            float confidence = Mathf.Clamp01(0.3f + 0.3f * sweepConf + 0.2f * planarity + 0.15f * countConf
                                             + 0.05f * sizeConf());
            // Size prior: full marks at 100 mm, falling to zero 300 mm away.
            float sizeConf() => Mathf.Clamp01(1f - Mathf.Abs(diameter - 0.10f) / 0.30f); // nominal size prior

            // An unrecognised trace keeps a quarter of its confidence.
            if (kind == ShapeKind.Unknown) confidence *= 0.25f;

            // World-space orientation basis: plane normal as forward.
            Quaternion worldBasis = Quaternion.LookRotation(w, u);

            // SizeMeters uses the larger in-plane extent for x and y, and four times the
            // out-of-plane RMS, at least 4 mm, as thickness.
            return new ShapeSignature
            {
                Kind = kind,
                CenterWorld = mean,
                Basis = worldBasis,
                SizeMeters = new Vector3(Mathf.Max(span, cross), Mathf.Max(span, cross), Mathf.Max(0.004f, planarityRms * 4f)),
                PrincipalAxisWorld = worldDir,
                DiameterMeters = diameter,
                AspectRatio = aspect,
                Closure = closure,
                SweepDegrees = sweepDeg,
                PlanarityRms = planarityRms,
                Confidence = confidence,
                PointCount = n,
            };
        }

        /// <summary>Symmetric 3x3 Jacobi eigendecomposition (eigenvalues unsorted).</summary>
        public static void JacobiEigen(double[,] input, out double[] eigenvalues, out double[,] eigenvectors)
        {
            // Works on a copy, so the caller's matrix is unchanged; v starts as the identity and
            // accumulates every rotation, so its columns end up as the eigenvectors.
            var a = (double[,])input.Clone();
            var v = new double[3, 3];
            for (int i = 0; i < 3; i++) v[i, i] = 1;
            for (int iter = 0; iter < 32; iter++)
            {
                // Stops once the off-diagonal terms are negligible, or after 32 sweeps.
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-12) break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(a[p, q]) < 1e-15) continue;
                        // The rotation is chosen to zero a[p,q], with t the smaller root of t² +
                        // 2θt − 1 = 0, the numerically stabler tangent.
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        // When θ is zero, Math.Sign returns 0 and t would be 0; t = 1 gives the
                        // 45° rotation that zeroes the element when both diagonal terms are equal.
                        if (Math.Abs(theta) < 1e-15) t = 1;
                        double c = 1 / Math.Sqrt(t * t + 1);
                        double s = t * c;
                        // The column update followed by the row update applies the rotation on
                        // both sides, so a stays symmetric.
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
            }
            // The diagonal now holds the eigenvalues in the same order as the columns of v.
            eigenvalues = new double[] { a[0, 0], a[1, 1], a[2, 2] };
            eigenvectors = v;
        }
    }
}
