/*
 * Builds small meshes from vertex, UV and index lists at runtime, and keeps one lazily built copy
 * each of the dome, bowl, torus, ring, cone and quad in static fields. The hemisphere builder
 * combines two latitude–longitude shells with a flat-edged rim, and shells, rim, torus and quad
 * all emit every face with both windings so they show from either side. The Build methods return a
 * new mesh on every call, while the cached properties hand every caller the same instance. Each
 * builder fills its lists first, then sets them on the mesh and recalculates normals and bounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Builds small <see cref="Mesh"/> assets at runtime and caches the common ones:
    /// hemispheres, tori, a cone, a quad and a disc.
    /// </summary>
    public static class ProceduralMesh
    {
        /// <summary>
        /// The properties test these fields with Unity object equality, so a cached mesh that has
        /// been destroyed reads as null and is rebuilt on the next access; editing a cached mesh
        /// changes it for every user.
        /// </summary>
        private static Mesh _dome;
        private static Mesh _bowl;
        private static Mesh _torus;
        private static Mesh _ring;
        private static Mesh _cone;
        private static Mesh _quad;

        /// <summary>Upper hemisphere, radius 0.5, with an inner shell and rim.</summary>
        public static Mesh Dome => _dome != null ? _dome : _dome = BuildHemisphere(false, 28, 44);

        /// <summary>Lower hemisphere, radius 0.5, with an inner shell and rim.</summary>
        public static Mesh Bowl => _bowl != null ? _bowl : _bowl = BuildHemisphere(true, 28, 44);

        /// <summary>Radius-0.5 torus centred on origin in the XZ plane.</summary>
        public static Mesh Torus => _torus != null ? _torus : _torus = BuildTorus(0.5f, 0.055f, 12, 40);

        /// <summary>Thin radius-0.5 ring in the XZ plane.</summary>
        public static Mesh Ring => _ring != null ? _ring : _ring = BuildTorus(0.5f, 0.012f, 8, 48);

        /// <summary>Cone that fits a 1 m cube: base radius 0.5, y from -0.5 to 0.5.</summary>
        public static Mesh Cone => _cone != null ? _cone : _cone = BuildCone(12);

        /// <summary>1 m quad in the XY plane.</summary>
        public static Mesh Quad => _quad != null ? _quad : _quad = BuildQuad();

        /// <summary>
        /// The index format is left at its 16-bit default, so the total vertex count must stay
        /// under 65536; 28 by 44 gives 29*45 = 1305 vertices per shell plus 45*4 rim vertices, 2790
        /// in all.
        /// </summary>
        public static Mesh BuildHemisphere(bool bowl, int latSteps, int lonSteps)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var uvs = new List<Vector2>();
            const float radius = 0.5f;
            const float innerRadius = 0.46f;
            // The sign flips every y value, so the same code builds the upper shape (+1) or the
            // lower one (-1).
            float sign = bowl ? -1f : 1f;
            AddShell(verts, tris, uvs, radius, sign, latSteps, lonSteps, +0.002f);
            // The second shell has radius 0.46 and uses the same sign and the opposite y offset.
            AddShell(verts, tris, uvs, innerRadius, sign, latSteps, lonSteps, -0.002f);
            AddRim(verts, tris, uvs, radius, innerRadius, sign, lonSteps);
            var m = new Mesh { name = bowl ? "BowlMesh" : "DomeMesh" };
            m.SetVertices(verts);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private static void AddShell(List<Vector3> verts, List<int> tris, List<Vector2> uvs,
            float radius, float sign, int latSteps, int lonSteps, float yOffset)
        {
            // Indices written below are offset by the vertices already present, which lets two
            // shells and the rim share one list.
            int start = verts.Count;
            for (int lat = 0; lat <= latSteps; lat++)
            {
                // v runs 0 to 1 across the latitude rings and phi 0 to 90 degrees, so ring 0 is
                // the equator at y = 0 with r = radius, and ring latSteps collapses to the pole
                // with r ≈ 0.
                float v = (float)lat / latSteps;
                float phi = v * Mathf.PI * 0.5f;
                float y = Mathf.Sin(phi) * radius * sign;
                float r = Mathf.Cos(phi) * radius;
                // The loop runs to lonSteps inclusive, so the seam is duplicated and u can reach
                // exactly 1 without the texture wrapping back.
                for (int lon = 0; lon <= lonSteps; lon++)
                {
                    float u = (float)lon / lonSteps;
                    float theta = u * Mathf.PI * 2f;
                    var p = new Vector3(Mathf.Cos(theta) * r, y + yOffset, Mathf.Sin(theta) * r);
                    verts.Add(p);
                    uvs.Add(new Vector2(u, v));
                }
            }
            for (int lat = 0; lat < latSteps; lat++)
            {
                for (int lon = 0; lon < lonSteps; lon++)
                {
                    // Each row holds lonSteps + 1 vertices, so b is the vertex directly above a on
                    // the next ring; with lonSteps 44, lat 1 and lon 3, a = start + 48 and b =
                    // start + 93.
                    int a = start + lat * (lonSteps + 1) + lon;
                    int b = a + lonSteps + 1;
                    // The second pair of triangles repeats the quad with reversed winding, making
                    // it visible from both sides.
                    tris.Add(a); tris.Add(b); tris.Add(a + 1);
                    tris.Add(a + 1); tris.Add(b); tris.Add(b + 1);
                    tris.Add(a); tris.Add(a + 1); tris.Add(b);
                    tris.Add(a + 1); tris.Add(b + 1); tris.Add(b);
                }
            }
        }

        private static void AddRim(List<Vector3> verts, List<int> tris, List<Vector2> uvs,
            float rOuter, float rInner, float sign, int lonSteps)
        {
            int start = verts.Count;
            // Each longitude adds four vertices (outer and inner at y = 0, then outer and inner
            // lifted 0.012 by sign), so the rim is a thin band closing the gap between the two
            // shell radii.
            for (int lon = 0; lon <= lonSteps; lon++)
            {
                float u = (float)lon / lonSteps;
                float theta = u * Mathf.PI * 2f;
                float c = Mathf.Cos(theta), s = Mathf.Sin(theta);
                verts.Add(new Vector3(c * rOuter, 0f, s * rOuter));
                verts.Add(new Vector3(c * rInner, 0f, s * rInner));
                verts.Add(new Vector3(c * rOuter, 0.012f * sign, s * rOuter));
                verts.Add(new Vector3(c * rInner, 0.012f * sign, s * rInner));
                uvs.Add(new Vector2(u, 0f)); uvs.Add(new Vector2(u, 0.2f));
                uvs.Add(new Vector2(u, 0.4f)); uvs.Add(new Vector2(u, 0.6f));
            }
            for (int lon = 0; lon < lonSteps; lon++)
            {
                // Step 4 moves to the next longitude's group; the four quads are the lower face,
                // the upper face, the outer wall and the inner wall.
                int a = start + lon * 4, b = a + 4;
                AddQuad(tris, a, a + 1, b + 1, b);
                AddQuad(tris, a + 2, a + 3, b + 3, b + 2);
                AddQuad(tris, a, a + 2, b + 2, b);
                AddQuad(tris, a + 1, a + 3, b + 3, b + 1);
            }
        }

        /// <summary>
        /// The corners must be given in order around the quad; it is split along a to c and written
        /// in both windings, 12 indices per call.
        /// </summary>
        private static void AddQuad(List<int> tris, int a, int b, int c, int d)
        {
            tris.Add(a); tris.Add(b); tris.Add(c);
            tris.Add(a); tris.Add(c); tris.Add(d);
            tris.Add(a); tris.Add(c); tris.Add(b);
            tris.Add(a); tris.Add(d); tris.Add(c);
        }

        /// <summary>
        /// The ring of tube centres lies in the XZ plane, so the overall width is 2 * (majorRadius
        /// + tubeRadius), 1.11 for the cached torus.
        /// </summary>
        public static Mesh BuildTorus(float majorRadius, float tubeRadius, int radialSteps, int tubularSteps)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var uvs = new List<Vector2>();
            for (int t = 0; t <= tubularSteps; t++)
            {
                float u = (float)t / tubularSteps;
                float theta = u * Mathf.PI * 2f;
                var center = new Vector3(Mathf.Cos(theta) * majorRadius, 0f, Mathf.Sin(theta) * majorRadius);
                var outward = new Vector3(Mathf.Cos(theta), 0f, Mathf.Sin(theta));
                for (int r = 0; r <= radialSteps; r++)
                {
                    float v = (float)r / radialSteps;
                    float phi = v * Mathf.PI * 2f;
                    // The tube cross-section lies in the plane spanned by the outward direction
                    // and up, so uv.x follows the ring and uv.y goes around the tube.
                    var p = center + outward * (Mathf.Cos(phi) * tubeRadius) + Vector3.up * (Mathf.Sin(phi) * tubeRadius);
                    verts.Add(p);
                    uvs.Add(new Vector2(u, v));
                }
            }
            for (int t = 0; t < tubularSteps; t++)
            {
                for (int r = 0; r < radialSteps; r++)
                {
                    int a = t * (radialSteps + 1) + r;
                    int b = a + radialSteps + 1;
                    tris.Add(a); tris.Add(b); tris.Add(a + 1);
                    tris.Add(a + 1); tris.Add(b); tris.Add(b + 1);
                    tris.Add(a); tris.Add(a + 1); tris.Add(b);
                    tris.Add(a + 1); tris.Add(b + 1); tris.Add(b);
                }
            }
            var m = new Mesh { name = "TorusMesh" };
            m.SetVertices(verts);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        public static Mesh BuildCone(int segments)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var uvs = new List<Vector2>();
            // Vertex 0 is the apex, and base vertices 1 to segments + 1 follow, the last repeating
            // the first for the UV seam.
            verts.Add(new Vector3(0f, 0.5f, 0f));
            uvs.Add(new Vector2(0.5f, 1f));
            for (int i = 0; i <= segments; i++)
            {
                float a = (float)i / segments * Mathf.PI * 2f;
                verts.Add(new Vector3(Mathf.Cos(a) * 0.5f, -0.5f, Mathf.Sin(a) * 0.5f));
                uvs.Add(new Vector2((float)i / segments, 0f));
            }
            // Only side triangles are made, in both windings, so the cone has no base cap.
            for (int i = 1; i <= segments; i++)
            {
                tris.Add(0); tris.Add(i); tris.Add(i + 1);
                tris.Add(0); tris.Add(i + 1); tris.Add(i);
            }
            var m = new Mesh { name = "ConeMesh" };
            m.SetVertices(verts);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        public static Mesh BuildQuad()
        {
            var m = new Mesh { name = "QuadMesh" };
            m.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f)
            };
            m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
            // The last two triangles repeat the first two in reverse winding.
            m.triangles = new[] { 0, 1, 2, 0, 2, 3, 0, 2, 1, 0, 3, 2 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Flat double-sided radius-0.5 disc in the XZ plane.</summary>
        public static Mesh BuildDisc(int segments)
        {
            // Vertex 0 is the centre; each call returns a new mesh, since no cache field exists
            // for the disc.
            var verts = new List<Vector3> { Vector3.zero };
            var tris = new List<int>();
            var uvs = new List<Vector2> { new Vector2(0.5f, 0.5f) };
            for (int i = 0; i <= segments; i++)
            {
                float a = (float)i / segments * Mathf.PI * 2f;
                verts.Add(new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f));
                // The UVs project the disc onto the unit square, so the rim touches each texture
                // edge at its midpoint.
                uvs.Add(new Vector2(Mathf.Cos(a) * 0.5f + 0.5f, Mathf.Sin(a) * 0.5f + 0.5f));
            }
            for (int i = 1; i <= segments; i++)
            {
                tris.Add(0); tris.Add(i + 1); tris.Add(i);
                tris.Add(0); tris.Add(i); tris.Add(i + 1);
            }
            var m = new Mesh { name = "DiscMesh" };
            m.SetVertices(verts);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
