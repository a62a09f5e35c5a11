/*
 * Builds glowing props at runtime. HologramIcon.Create assembles an icon root that holds a
 * translucent shell, chosen by ShapeKind, and a tilted glow ring. ForgeOrbFX.Build spawns an orb
 * effect tree, which its Update then animates every frame. Both draw meshes from ProceduralMesh
 * and materials from MaterialLibrary, and add AccessoryAnimator or PulseGlow components for idle
 * motion. Sphere primitives have their colliders removed so the visuals add nothing to physics.
 * ForgeOrbFX must have Build called, with a parent present, before Update does anything.
 */
using UnityEngine;

namespace LandeVel.App
{
    // 3D icons for hologram variants: a translucent hemisphere dome, a domed
    // bowl, a prolate / oblate spheroid or a plain sphere. Each icon carries
    // its own spinning glow ring.
    public static class HologramIcon
    {
        /// <summary>
        /// Returns the root transform, with the shell and ring as its children, so the caller moves
        /// or destroys the whole icon through it.
        /// </summary>
        public static Transform Create(Transform parent, string name, Vector3 localPosition,
            ShapeKind kind, Color color, float diameter)
        {
            var root = new GameObject(name);
            root.transform.SetParent(parent, false);
            root.transform.localPosition = localPosition;
            // Diameter is raised to at least 0.012, so a 0.005 request yields a 0.012 icon.
            diameter = Mathf.Max(0.012f, diameter);

            GameObject core;
            switch (kind)
            {
                case ShapeKind.Hemisphere:
                    core = MeshObject(ProceduralMesh.Dome, Vector3.one * diameter, color);
                    break;
                case ShapeKind.DomedBowl:
                    core = MeshObject(ProceduralMesh.Bowl, Vector3.one * diameter, color);
                    break;
                case ShapeKind.ProlateSpheroid:
                    // The prolate shape stretches Y relative to X and Z: a 0.05 diameter gives a
                    // 0.036 × 0.05 × 0.036 shell.
                    core = SphereObject(new Vector3(0.72f, 1f, 0.72f) * diameter, color);
                    break;
                case ShapeKind.OblateSpheroid:
                    // The oblate shape squashes Y to 0.4 of the diameter and Z to 0.86, so it is
                    // flatter than it is deep.
                    core = SphereObject(new Vector3(1f, 0.4f, 0.86f) * diameter, color);
                    break;
                // Any other ShapeKind value falls back to a uniform sphere.
                default:
                    core = SphereObject(Vector3.one * diameter, color);
                    break;
            }
            // Parenting with worldPositionStays false keeps the shell's scale relative to the
            // root, so the shape size applies inside the icon.
            core.transform.SetParent(root.transform, false);

            // Spinning glow ring.
            var ring = new GameObject("IconRing");
            ring.transform.SetParent(root.transform, false);
            ring.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            ring.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(color, 1.8f);
            // Only X and Z scale with the diameter, making the ring 1.5 times the icon's width; Y
            // stays 1, leaving the ring mesh's own thickness.
            ring.transform.localScale = new Vector3(diameter * 1.5f, 1f, diameter * 1.5f);
            // The ring is tilted 62 degrees about X, and its own animator then spins it about its
            // local forward axis.
            ring.transform.localRotation = Quaternion.Euler(62f, 0f, 0f);

            // The root animator moves shell and ring together with a slow spin about up, a small
            // bob and a pulse.
            var anim = root.AddComponent<AccessoryAnimator>();
            anim.SpinDegPerSec = 16f;
            anim.SpinAxis = Vector3.up;
            anim.BobAmplitude = 0.0035f;
            anim.BobSpeed = 1.4f;
            anim.PulseAmount = 0.045f;
            anim.PulseSpeed = 1.6f;

            // A second animator on the ring spins it faster, at 46 degrees per second, with bob
            // turned off; this motion sits on top of the root's spin.
            var ringAnim = ring.AddComponent<AccessoryAnimator>();
            ringAnim.SpinDegPerSec = 46f;
            ringAnim.SpinAxis = Vector3.forward;
            ringAnim.BobAmplitude = 0f;

            return root.transform;
        }

        /// <summary>
        /// Used for shapes that need a custom mesh, with the same translucent material settings as
        /// SphereObject so all shell kinds look alike.
        /// </summary>
        static GameObject MeshObject(Mesh mesh, Vector3 scale, Color color)
        {
            var go = new GameObject("IconShell");
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().material = MaterialLibrary.Transparent(color, 0.32f, 0.7f);
            go.transform.localScale = scale;
            return go;
        }

        static GameObject SphereObject(Vector3 scale, Color color)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "IconShell";
            go.transform.localScale = scale;
            var col = go.GetComponent<Collider>();
            // The primitive's collider is removed so the icon neither blocks raycasts nor
            // collides; Object.Destroy takes effect at the end of the frame.
            if (col != null) Object.Destroy(col);
            go.GetComponent<Renderer>().material = MaterialLibrary.Transparent(color, 0.32f, 0.7f);
            return go;
        }
    }

    // The forge centerpiece: a living orb — glowing core, counter-rotating
    // rings, a soft beam, drifting motes and a warm inner light.
    public sealed class ForgeOrbFX : MonoBehaviour
    {
        /// <summary>
        /// _fxRoot is a sibling of this object, not a child, so the effects ignore this object's
        /// own rotation and scale; Update copies the position across each frame.
        /// </summary>
        Transform _fxRoot;
        Transform _ringA, _ringB;
        Transform[] _motes;
        /// <summary>
        /// Orbit parameters for each mote, indexed in step with _motes and fixed at Build.
        /// </summary>
        float[] _moteAngle, _moteRadius, _moteHeight;
        /// <summary>
        /// Rest position captured at Build; the breathing offset is added to it fresh each frame,
        /// never accumulated.
        /// </summary>
        Vector3 _baseLocal;
        /// <summary>
        /// Random time offset, so several orbs built together do not breathe or orbit in sync.
        /// </summary>
        float _phase;

        /// <summary>
        /// Must run before Update has any effect, and expects this object to have a parent, since
        /// both the FX root and the ForgeOrbRing lookup use transform.parent. Each call creates a
        /// new effect tree.
        /// </summary>
        public void Build(Color accent)
        {
            _baseLocal = transform.localPosition;
            _phase = Random.Range(0f, 10f);

            _fxRoot = new GameObject("ForgeFX").transform;
            _fxRoot.SetParent(transform.parent, false);
            _fxRoot.localPosition = _baseLocal;

            // Molten core.
            var core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            core.name = "ForgeCore";
            core.transform.SetParent(_fxRoot, false);
            core.transform.localScale = Vector3.one * 0.036f;
            var ccol = core.GetComponent<Collider>();
            if (ccol != null) Destroy(ccol);
            core.GetComponent<Renderer>().material = MaterialLibrary.Glow(accent, 2.6f);
            var cpulse = core.AddComponent<PulseGlow>();
            cpulse.GlowColor = accent;
            cpulse.Speed = 2.2f;

            // Counter-rotating plasma rings.
            _ringA = Torus(_fxRoot, "OrbRingA", new Vector3(0.19f, 1f, 0.19f),
                Quaternion.Euler(72f, 0f, 0f), accent);
            _ringB = Torus(_fxRoot, "OrbRingB", new Vector3(0.24f, 1f, 0.24f),
                Quaternion.Euler(18f, 0f, 36f), accent);
            var ringPulse = _ringA.gameObject.AddComponent<PulseGlow>();
            ringPulse.GlowColor = accent;
            ringPulse.Speed = 1.1f;

            // Soft beam shaft from the core down toward the base plate.
            var beam = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            beam.name = "OrbBeam";
            beam.transform.SetParent(_fxRoot, false);
            // Unity's cylinder primitive is 2 units tall, so a Y scale of 0.032 gives a 0.064
            // shaft. Centred 0.036 below the core, it spans roughly -0.068 to -0.004.
            beam.transform.localPosition = new Vector3(0f, -0.036f, 0f);
            beam.transform.localScale = new Vector3(0.05f, 0.032f, 0.05f);
            var bcol = beam.GetComponent<Collider>(); if (bcol != null) Destroy(bcol);
            beam.GetComponent<Renderer>().material = MaterialLibrary.Transparent(accent, 0.18f, 0.7f);
            var beamPulse = beam.AddComponent<AccessoryAnimator>();
            beamPulse.PulseAmount = 0.08f;
            beamPulse.PulseSpeed = 2.4f;

            // Warm inner light.
            var lampGo = new GameObject("OrbLight");
            lampGo.transform.SetParent(_fxRoot, false);
            var lamp = lampGo.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = accent;
            lamp.range = 0.38f;
            lamp.intensity = 0.55f;
            // The 0.38 range keeps the light local to the orb, and it casts no shadows.
            lamp.shadows = LightShadows.None;

            // Drifting motes.
            int n = 8;
            _motes = new Transform[n];
            _moteAngle = new float[n];
            _moteRadius = new float[n];
            _moteHeight = new float[n];
            // One material is created and shared by all eight motes.
            var moteMat = MaterialLibrary.Glow(accent, 2f);
            for (int i = 0; i < n; i++)
            {
                var m = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                m.name = "Mote" + i;
                m.transform.SetParent(_fxRoot, false);
                // Random size, orbit radius and height give each mote its own path; heights span
                // -0.025 to 0.055 around the core.
                m.transform.localScale = Vector3.one * Random.Range(0.0035f, 0.0065f);
                var mc = m.GetComponent<Collider>(); if (mc != null) Destroy(mc);
                m.GetComponent<Renderer>().material = moteMat;
                _motes[i] = m.transform;
                _moteAngle[i] = Random.Range(0f, Mathf.PI * 2f);
                _moteRadius[i] = Random.Range(0.07f, 0.13f);
                _moteHeight[i] = Random.Range(-0.025f, 0.055f);
            }

            // A soft glow pulse on the sibling ring object.
            var ring = transform.parent.Find("ForgeOrbRing");
            if (ring != null)
            {
                var rp = ring.gameObject.AddComponent<PulseGlow>();
                rp.GlowColor = accent;
                rp.Speed = 0.9f;
                rp.Min = 0.7f;
                rp.Max = 1.8f;
            }
        }

        static Transform Torus(Transform parent, string name, Vector3 scale,
            Quaternion rot, Color color)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localScale = scale;
            go.transform.localRotation = rot;
            go.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Torus;
            go.AddComponent<MeshRenderer>().material = MaterialLibrary.Transparent(color, 0.55f, 0.7f);
            return go.transform;
        }

        void Update()
        {
            // Does nothing until Build has created _fxRoot.
            if (_fxRoot == null) return;
            float t = Time.time + _phase;

            // Gentle breathing, mirrored on the FX root.
            transform.localPosition = _baseLocal + Vector3.up * (Mathf.Sin(t * 1.35f) * 0.006f);
            _fxRoot.localPosition = transform.localPosition;

            // Ring A yaws at 22 degrees per second while its tilt wobbles 72 ± 8. Ring B yaws the
            // other way at 17 degrees per second with a 36 ± 10 roll, so the two counter-rotate.
            if (_ringA != null) _ringA.localRotation = Quaternion.Euler(72f + Mathf.Sin(t * 0.7f) * 8f, t * 22f, 0f);
            if (_ringB != null) _ringB.localRotation = Quaternion.Euler(18f, -t * 17f, 36f + Mathf.Sin(t * 0.9f) * 10f);

            if (_motes != null)
            {
                for (int i = 0; i < _motes.Length; i++)
                {
                    if (_motes[i] == null) continue;
                    // Each mote orbits a little faster than the one before: mote 0 at 0.45 rad/s,
                    // mote 7 at 0.695 rad/s, so they spread apart over time. Its height bobs
                    // ±0.012 around its stored value.
                    float a = _moteAngle[i] + t * (0.45f + i * 0.035f);
                    _motes[i].localPosition = new Vector3(
                        Mathf.Cos(a) * _moteRadius[i],
                        _moteHeight[i] + Mathf.Sin(t * (1.2f + i * 0.08f)) * 0.012f,
                        Mathf.Sin(a) * _moteRadius[i]);
                }
            }
        }
    }
}
