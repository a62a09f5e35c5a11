/*
 * Assembles one game's scene under a given root in a single pass. Build clamps the size and adds,
 * in order: a base chosen by shape, one physics prop chosen by shape, an invisible catch floor,
 * alias names, decorations keyed by the game's slug, a flat title label, a halo and four spawn
 * anchors, all gathered in a BuiltMiniGame. Nearly every size and height is a multiple of the
 * clamped size s, so a scene scales evenly with it; a few decorations use fixed metre values. Only
 * the prop gets a Rigidbody. The floor keeps a solid collider and the base a trigger. Decorations
 * made through Prim lose their colliders, and mesh-based parts never get one.
 */
using UnityEngine;

namespace LandeVel.App
{
    public static class MiniGameVisualBuilder
    {
        /// <summary>
        /// Reads game and root straight away, so both must be set. Steps run in a fixed order
        /// because later ones read what earlier ones stored: AddAliases needs the prop, and
        /// AddThemedParts reads result.SizeMeters.
        /// </summary>
        public static BuiltMiniGame Build(GameDefinition game, Transform root, float sizeMeters)
        {
            // SizeMeters keeps the caller's value as given. The few themed parts that read
            // b.SizeMeters use it rather than the clamped s.
            var result = new BuiltMiniGame
            {
                Root = root.gameObject,
                SizeMeters = sizeMeters,
                Accent = game.Accent
            };

            // The 0.02 m floor keeps a zero or negative size from producing flat or mirrored
            // geometry. For example, sizeMeters 0 gives s = 0.02, while 0.1 passes through
            // unchanged.
            float s = Mathf.Max(0.02f, sizeMeters);
            Color primary = game.Primary;
            Color accent = game.Accent;

            var baseGo = new GameObject("Base");
            baseGo.transform.SetParent(root, false);
            result.Base = baseGo.transform;

            // IsSpheroid is an extension on ShapeKind. TrueSphere and the shapes it accepts get
            // the taller pedestal (top at 0.028); all others get the lower, wider rim stand (top
            // at 0.024).
            bool isSphere = game.Shape == ShapeKind.TrueSphere || game.Shape.IsSpheroid();
            if (isSphere) Pedestal(baseGo.transform, s, primary, accent);
            else RimStand(baseGo.transform, s, primary, accent);

            Transform prop;
            // Each prop helper parents its object to root, sizes it from s and attaches the
            // Rigidbody. Any shape not listed falls back to a plain sphere, so prop is always
            // assigned.
            switch (game.Shape)
            {
                case ShapeKind.TrueSphere:
                    prop = SphereProp(root, s, primary, accent); break;
                case ShapeKind.ProlateSpheroid:
                    // Aspect scales the unit primitive per axis. With s = 0.1 the prolate prop is
                    // 0.074 wide and 0.1 tall, and the oblate one is 0.1 × 0.038 × 0.084.
                    prop = EllipsoidProp(root, new Vector3(0.74f, 1f, 0.74f), s, primary, accent); break;
                case ShapeKind.OblateSpheroid:
                    prop = EllipsoidProp(root, new Vector3(1f, 0.38f, 0.84f), s, primary, accent); break;
                case ShapeKind.Hemisphere:
                    prop = DomeProp(root, s, primary, accent, false); break;
                case ShapeKind.DomedBowl:
                    prop = DomeProp(root, s, primary, accent, true); break;
                default:
                    prop = SphereProp(root, s, primary, accent); break;
            }
            result.Prop = prop;
            // Both keys map to the same transform, so a lookup by either name reaches the physics
            // object.
            result.Register("prop", prop);
            result.Register("main", prop);

            // The cube primitive comes with a BoxCollider, which stays active after the renderer
            // is turned off, so it acts as an invisible surface under the scene.
            var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.name = "CatchFloor";
            floor.transform.SetParent(root, false);
            // A centre at −0.012 with a thickness of 0.02 puts the top face at −0.002, just below
            // root height, and the bottom face at −0.022.
            floor.transform.localPosition = new Vector3(0f, -0.012f, 0f);
            // The footprint is 3.2 s but never under 0.8 m: s = 0.1 gives 0.8 m, and s = 0.3 gives
            // 0.96 m.
            floor.transform.localScale = new Vector3(Mathf.Max(0.8f, s * 3.2f), 0.02f, Mathf.Max(0.8f, s * 3.2f));
            floor.GetComponent<Renderer>().enabled = false;
            result.Floor = floor.transform;
            result.Register("floor", floor.transform);

            // Must follow prop creation, since every alias points at prop and the extra anchors
            // are made as its children.
            AddAliases(result, prop);
            // Themed parts read only game, root, the colours, s and b.SizeMeters; none of them
            // reference the prop or floor.
            AddThemedParts(game, root, result, primary, accent, s);

            // The size value is 0.09 s kept within 0.012–0.035, so s = 0.1 gives 0.012 and s = 0.3
            // gives 0.027. The label sits 2 mm up, in front on −Z by 0.9 s capped at 0.15 m, and
            // is turned 90° about X.
            WorldLabel.Create("GameLabel", root, game.Title, Mathf.Clamp(s * 0.09f, 0.012f, 0.035f), accent,
                new Vector3(0f, 0.002f, -Mathf.Min(s * 0.9f, 0.15f)), Quaternion.Euler(90f, 0f, 0f));

            // The halo spans 2.1 s, wider than the base rings at 1.45 s or 1.5 s.
            Halo(root, s * 2.1f, accent);

            // Anchors are children of root, not of the prop, so they stay fixed while the prop
            // moves. With s = 0.1, Spawn0 sits at (0.09, 0.035, 0.08) and Spawn3 at (0, 0.12,
            // 0.02).
            result.SpawnPoints = new[]
            {
                Anchor(root, "Spawn0", new Vector3(s * 0.9f, s * 0.35f, s * 0.8f)),
                Anchor(root, "Spawn1", new Vector3(-s * 0.9f, s * 0.35f, s * 0.8f)),
                Anchor(root, "Spawn2", new Vector3(0f, s * 0.85f, -s * 0.9f)),
                Anchor(root, "Spawn3", new Vector3(0f, s * 1.2f, s * 0.2f)),
            };

            return result;
        }

        /// <summary>
        /// Registers one prop under many names and adds three anchors inside it. Because the
        /// anchors are children of the prop, they travel and spin with the Rigidbody.
        /// </summary>
        static void AddAliases(BuiltMiniGame b, Transform prop)
        {
            // A generous namespace of aliases so each game can target any part by several
            // conventional names.
            string[] propAliases =
            {
                "marble", "ball", "orb", "globe", "pearl", "stone", "egg", "pod", "bell", "bowl",
                "core", "cap", "dish", "shell", "tray", "sled", "craft", "trilobite", "disc", "sumo",
                "buckler", "skater", "buoy", "dragon", "apple", "foamBall", "orange", "stoneVisual", "mortar",
                "wok", "pan", "dome", "head", "moon", "satellite", "podVisual", "bellTransform", "bowlTransform",
                "dome", "cauldron", "jelly", "kraken"
            };
            // Every name in the list points at the same prop transform.
            foreach (var n in propAliases) b.Register(n, prop);
            // Offsets are in the prop's scaled local space. On a sphere prop scaled to s = 0.1,
            // ShipAnchor's 0.15 lands 0.015 m above the prop's centre and HologramAnchor 0.035 m
            // above it.
            b.Register("ship", Anchor(prop, "ShipAnchor", new Vector3(0f, 0.15f, 0f)));
            b.Register("hologram", Anchor(prop, "HologramAnchor", new Vector3(0f, 0.35f, 0f)));
            b.Register("beam", Anchor(prop, "BeamAnchor", new Vector3(0f, 0f, 0.25f)));
        }

        /// <summary>
        /// Creates an empty transform at a local offset. Passing false to SetParent keeps localPos
        /// relative to parent instead of preserving a world position.
        /// </summary>
        static Transform Anchor(Transform parent, string name, Vector3 localPos)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            return go.transform;
        }

        /// <summary>
        /// Overload that forwards to the Transform version.
        /// </summary>
        static Transform Anchor(GameObject parent, string name, Vector3 localPos)
        {
            return Anchor(parent.transform, name, localPos);
        }

        // ---------------------------------------------------------------- props

        static Transform SphereProp(Transform root, float s, Color primary, Color accent)
        {
            // The sphere primitive is one unit across, so scale s gives diameter s, and its
            // built-in SphereCollider of radius 0.5 scales with it.
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "Prop_Sphere";
            go.transform.SetParent(root, false);
            go.transform.localScale = Vector3.one * s;
            // Lifts the centre by half the diameter above 0.028, the pedestal's top. A cylinder
            // primitive is two units tall, so the pedestal's 0.014 scale and 0.014 offset span 0
            // to 0.028.
            go.transform.localPosition = new Vector3(0f, 0.028f + s * 0.5f, 0f);
            go.GetComponent<Renderer>().material = MaterialLibrary.Get(primary, 0.2f, 0.78f, primary * 0.08f);

            // Equatorial accent stripe
            AddStripe(go.transform, accent);

            // The primitive already has a collider, so PreparePhysical keeps it and does not use
            // the radius argument here.
            return PreparePhysical(go, s * 0.5f);
        }

        static Transform EllipsoidProp(Transform root, Vector3 aspect, float s, Color primary, Color accent)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "Prop_Spheroid";
            go.transform.SetParent(root, false);
            // Vector3.Scale multiplies per axis, giving aspect × s.
            var scale = Vector3.Scale(aspect, Vector3.one * s);
            // Aspects at least as tall as wide get their width set to 0.74 s. For the prolate
            // aspect this equals the product already, and the oblate aspect never meets the
            // condition.
            if (aspect.y >= aspect.x) scale.x = s * 0.74f;
            go.transform.localScale = scale;
            // Uses scale.y rather than s, so the flattened oblate prop sits lower: at s = 0.1 its
            // centre is at 0.028 + 0.019 = 0.047.
            go.transform.localPosition = new Vector3(0f, 0.028f + scale.y * 0.5f, 0f);
            go.GetComponent<Renderer>().material = MaterialLibrary.Get(primary, 0.18f, 0.72f, primary * 0.06f);
            AddStripe(go.transform, accent);
            // Passes half the larger horizontal extent, 0.05 for the oblate prop at s = 0.1. The
            // primitive's own collider takes precedence inside PreparePhysical.
            return PreparePhysical(go, Mathf.Max(scale.x, scale.z) * 0.5f);
        }

        static Transform DomeProp(Transform root, float s, Color primary, Color accent, bool bowl)
        {
            // Built from an empty GameObject with a procedural mesh, so unlike the primitive props
            // it has no collider until PreparePhysical adds one.
            var go = new GameObject(bowl ? "Prop_Bowl" : "Prop_Dome");
            go.transform.SetParent(root, false);
            go.AddComponent<MeshFilter>().sharedMesh = bowl ? ProceduralMesh.Bowl : ProceduralMesh.Dome;
            go.AddComponent<MeshRenderer>().material = MaterialLibrary.Get(primary, 0.3f, 0.62f, primary * 0.1f);
            go.transform.localScale = new Vector3(s, s, s);
            // The bowl is lifted by an extra 0.5 s, while the dome's origin stays at 0.032
            // regardless of size.
            go.transform.localPosition = bowl ? new Vector3(0f, 0.032f + s * 0.5f, 0f) : new Vector3(0f, 0.032f, 0f);

            var rim = new GameObject("Rim");
            rim.transform.SetParent(go.transform, false);
            rim.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            rim.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(accent, 1.6f);
            // This scale is relative to the dome, which already has scale s, so the rim ends up
            // 1.02 × s in world terms and grows with the prop.
            rim.transform.localScale = Vector3.one * 1.02f;

            // Here PreparePhysical adds a SphereCollider: 0.5 s divided by scale s gives a local
            // radius of 0.5. That is 0.05 m in the world for s = 0.1.
            return PreparePhysical(go, s * 0.5f);
        }

        /// <summary>
        /// The stripe is a child of the prop, so it inherits the prop's scale, including a
        /// spheroid's squash, and rotates with it under physics.
        /// </summary>
        static void AddStripe(Transform prop, Color accent)
        {
            var stripe = new GameObject("EquatorStripe");
            stripe.transform.SetParent(prop, false);
            stripe.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            stripe.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(accent, 1.4f);
            stripe.transform.localScale = new Vector3(1.005f, 0.35f, 1.005f);
        }

        /// <summary>
        /// Makes the object a dynamic body. Its mass and damping are fixed and do not depend on
        /// size; the transform returned is the same object's.
        /// </summary>
        static Transform PreparePhysical(GameObject go, float radius)
        {
            var rb = go.AddComponent<Rigidbody>();
            rb.mass = 0.22f;
            rb.linearDamping = 0.12f;
            rb.angularDamping = 0.18f;
            rb.useGravity = true;
            // Interpolation smooths the drawn position between fixed physics steps. Speculative
            // continuous detection lowers the chance of a small, fast body passing through thin
            // colliders such as the 2 cm catch floor.
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            // Only objects without a collider get one, which in this builder means the dome and
            // bowl props.
            if (go.GetComponent<Collider>() == null)
            {
                var col = go.AddComponent<SphereCollider>();
                // SphereCollider radius is in local units and is multiplied by the transform's
                // scale, hence the division by localScale.x. Both Max calls keep the result at
                // least 0.01 and avoid dividing by zero or a tiny scale.
                col.radius = Mathf.Max(0.01f, radius / Mathf.Max(0.01f, go.transform.localScale.x));
            }
            return go.transform;
        }

        /// <summary>
        /// Two-part base for rounded props: a dark cylinder disc and a glowing ring just above its
        /// top, both placed under parent.
        /// </summary>
        static void Pedestal(Transform parent, float s, Color primary, Color accent)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            go.name = "Pedestal";
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, 0.014f, 0f);
            // The cylinder primitive is 2 units tall and 1 wide. So a Y scale of 0.014 gives 0.028
            // m of height, the 0.014 offset puts its base at 0, and the disc is 1.55 s across.
            go.transform.localScale = new Vector3(s * 1.55f, 0.014f, s * 1.55f);
            go.GetComponent<Renderer>().material = MaterialLibrary.Get(primary * 0.35f, 0.6f, 0.45f);
            var c = go.GetComponent<Collider>();
            // Made a trigger so it reports overlaps without blocking the prop; the solid surface
            // under the scene comes from the catch floor.
            if (c != null) c.isTrigger = true;

            var ringGo = new GameObject("BaseRing");
            ringGo.transform.SetParent(parent, false);
            // At 0.029 the ring sits one millimetre above the pedestal's 0.028 top, so the two
            // surfaces do not coincide.
            ringGo.transform.localPosition = new Vector3(0f, 0.029f, 0f);
            ringGo.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            ringGo.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(accent, 1.2f);
            ringGo.transform.localScale = new Vector3(s * 1.45f, 1f, s * 1.45f);
        }

        /// <summary>
        /// Lower, wider counterpart of Pedestal for the other shapes: 0.024 m tall and 1.65 s
        /// across, with its ring 2 mm above the top at 0.026.
        /// </summary>
        static void RimStand(Transform parent, float s, Color primary, Color accent)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            go.name = "RimStand";
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, 0.012f, 0f);
            go.transform.localScale = new Vector3(s * 1.65f, 0.012f, s * 1.65f);
            go.GetComponent<Renderer>().material = MaterialLibrary.Get(primary * 0.3f, 0.55f, 0.4f);
            var c = go.GetComponent<Collider>();
            if (c != null) c.isTrigger = true;

            var ringGo = new GameObject("StandRing");
            ringGo.transform.SetParent(parent, false);
            ringGo.transform.localPosition = new Vector3(0f, 0.026f, 0f);
            ringGo.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            ringGo.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(accent, 1.3f);
            ringGo.transform.localScale = new Vector3(s * 1.5f, 1f, s * 1.5f);
        }

        /// <summary>
        /// Flat transparent ring on root at 4 mm height; the caller passes a diameter that is
        /// already scaled by s.
        /// </summary>
        static void Halo(Transform root, float diameter, Color accent)
        {
            var halo = new GameObject("Halo");
            halo.transform.SetParent(root, false);
            halo.transform.localPosition = new Vector3(0f, 0.004f, 0f);
            halo.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
            halo.AddComponent<MeshRenderer>().material = MaterialLibrary.Transparent(accent, 0.28f, 0.7f);
            halo.transform.localScale = new Vector3(diameter, 1f, diameter);
        }

        // ---------------------------------------------------------------- shared prefabs

        static Transform Prim(PrimitiveType type, Transform parent, string name, Vector3 pos, Vector3 scale, Color color,
                               float metallic = 0.1f, float smooth = 0.4f, bool emissive = false)
        {
            // Shared maker for decoration primitives. It sets the name, local pose and scale, then
            // picks the glow material when emissive is set, and otherwise a lit one using the
            // given metallic and smoothness values.
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().material = emissive
                ? MaterialLibrary.Glow(color, 1.4f)
                : MaterialLibrary.Get(color, metallic, smooth, color * 0.05f);
            var col = go.GetComponent<Collider>();
            // Decorations should not collide with the prop, so the primitive's default collider is
            // removed. Object.Destroy is deferred to the end of the frame, so the collider still
            // exists until then.
            if (col != null) Object.Destroy(col);
            return go.transform;
        }

        static Transform SmallSphere(Transform parent, string name, Vector3 pos, float diameter, Color color, float glow = 1f)
        {
            // Any glow above 1 selects the emissive material, but the amount itself is not passed
            // on. So 1.1 and 2 look alike, and 1 or less gives a lit surface.
            return Prim(PrimitiveType.Sphere, parent, name, pos, Vector3.one * diameter, color, 0.1f, 0.7f, glow > 1f);
        }

        static Transform Cylinder(Transform parent, string name, Vector3 pos, float diameter, float height, Color color,
                                  float metallic = 0.1f, bool emissive = false)
        {
            // Halves the height because the cylinder primitive is two units tall: a height of 0.11
            // becomes a Y scale of 0.055 and a cylinder 0.11 m tall. Diameter maps straight to X
            // and Z.
            return Prim(PrimitiveType.Cylinder, parent, name, pos,
                        new Vector3(diameter, height * 0.5f, diameter), color, metallic, 0.4f, emissive);
        }

        static Transform Box(Transform parent, string name, Vector3 pos, Vector3 scale, Color color,
                             float metallic = 0.1f, bool emissive = false)
        {
            // The cube primitive is one unit per side, so scale is the box size in metres.
            return Prim(PrimitiveType.Cube, parent, name, pos, scale, color, metallic, 0.4f, emissive);
        }

        static Transform SmallBox(Transform parent, string name, Vector3 pos, Vector3 scale, Color color, float glow = 1f)
        {
            // Uses the same threshold as SmallSphere: a glow above 1 makes the box emissive.
            return Box(parent, name, pos, scale, color, 0.1f, glow > 1f);
        }

        static Transform MeshPrim(Transform parent, string name, Mesh mesh, Vector3 pos, Vector3 scale,
                                  Quaternion rot, Color color, bool glow = false)
        {
            // Mesh-based counterpart of Prim. It is an empty object given a filter and renderer,
            // so it never has a collider to remove.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.transform.localRotation = rot;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().material = glow
                ? MaterialLibrary.Glow(color, 1.4f)
                : MaterialLibrary.Get(color, 0.2f, 0.5f, color * 0.06f);
            return go.transform;
        }

        static Transform Ring(Transform parent, string name, Vector3 pos, Vector3 scale, Color color,
                              float glow = 1f, float tiltZ = 0f)
        {
            // The tiltZ value becomes a rotation of that many degrees about the Z axis. A glow
            // above 1 selects the emissive material.
            return MeshPrim(parent, name, ProceduralMesh.Ring, pos, scale, Quaternion.Euler(0f, 0f, tiltZ),
                            color, glow > 1f);
        }

        static Transform Disk(Transform parent, string name, Vector3 pos, float diameter, Color color,
                              float glow = 1f, float tiltX = 0f)
        {
            // Here tiltX rotates about X. A disc mesh is requested from ProceduralMesh.BuildDisc
            // with the argument 32 on every call.
            return MeshPrim(parent, name, ProceduralMesh.BuildDisc(32), pos, new Vector3(diameter, 1f, diameter),
                            Quaternion.Euler(tiltX, 0f, 0f), color, glow > 1f);
        }

        static Transform ShellHalf(Transform parent, Vector3 pos, float diameter, Color color, float tiltZ)
        {
            // Overload that supplies the default name.
            return ShellHalf(parent, "ShellHalf", pos, diameter, color, tiltZ);
        }

        static Transform ShellHalf(Transform parent, string name, Vector3 pos, float diameter, Color color, float tiltZ)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            // The dome mesh is flattened to 0.55 of its width in Y, then rolled tiltZ degrees
            // about Z. The clam uses −28 and 28, so its two halves mirror each other.
            go.transform.localScale = new Vector3(diameter, diameter * 0.55f, diameter);
            go.transform.localRotation = Quaternion.Euler(0f, 0f, tiltZ);
            go.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Dome;
            go.AddComponent<MeshRenderer>().material = MaterialLibrary.Get(color, 0.25f, 0.6f, color * 0.08f);
            return go.transform;
        }

        static void Aura(Transform root, float diameter, Color accent)
        {
            // Transparent torus on root at 0.035, scaled by diameter in X and Z only.
            var a = new GameObject("Aura");
            a.transform.SetParent(root, false);
            a.transform.localPosition = new Vector3(0f, 0.035f, 0f);
            a.transform.localScale = new Vector3(diameter, 1f, diameter);
            a.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Torus;
            a.AddComponent<MeshRenderer>().material = MaterialLibrary.Transparent(accent, 0.35f, 0.7f);
        }

        static void StarField(Transform root, float radius, Color accent)
        {
            // Places fourteen glowing spheres on a spiral. Each step turns 137.5°, and the radius
            // follows sqrt((i mod 7)/7), so i = 0 and i = 7 sit on the axis while i = 6 reaches
            // about 0.93 of radius.
            for (int i = 0; i < 14; i++)
            {
                float angle = i * 137.5f * Mathf.Deg2Rad;
                float r = radius * Mathf.Sqrt((i % 7) / 7f);
                // Heights cycle 0.08, 0.10 and 0.12 m with i mod 3. The 0.0045 m star size does
                // not scale with s, and a glow of 1.8 makes each star emissive.
                SmallSphere(root, "Star" + i, new Vector3(Mathf.Cos(angle) * r, 0.08f + (i % 3) * 0.02f, Mathf.Sin(angle) * r),
                            0.0045f, accent, 1.8f);
            }
        }

        static void WireCage(Transform root, float s, Color accent)
        {
            // Eight vertical bars at 45° steps on a circle of radius 0.72 s. Each is centred at
            // 0.5 s with height s, so it spans from the root up to s.
            for (int i = 0; i < 8; i++)
            {
                float a = i * 45f * Mathf.Deg2Rad;
                Cylinder(root, "CageBar" + i, new Vector3(Mathf.Cos(a) * s * 0.72f, s * 0.5f, Mathf.Sin(a) * s * 0.72f), s * 0.012f, s * 1f, accent, 0.3f)
                    .localRotation = Quaternion.Euler(0f, 0f, 0f);
            }
        }

        /// <summary>
        /// Three identical rings sharing one centre, distinguished only by their rolls of 20°, 80°
        /// and 140° about Z.
        /// </summary>
        static void AddAtomRings(Transform root, float s, Color accent)
        {
            Ring(root, "AtomRingA", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.8f, 1f, s * 1.8f), accent, 1.4f, 20f);
            Ring(root, "AtomRingB", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.8f, 1f, s * 1.8f), accent, 1.4f, 80f);
            Ring(root, "AtomRingC", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.8f, 1f, s * 1.8f), accent, 1.4f, 140f);
        }

        /// <summary>
        /// Two rings 1.55 s across, rolled 25° and −35° so they cross each other.
        /// </summary>
        static void AddGimbal(Transform root, float s, Color accent)
        {
            Ring(root, "GimbalA", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.55f, 1f, s * 1.55f), accent, 1.2f, 25f);
            Ring(root, "GimbalB", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.55f, 1f, s * 1.55f), accent, 1.2f, -35f);
        }

        /// <summary>
        /// An orbit ring, two glowing foci placed symmetrically at ±0.55 s on X, and a white
        /// satellite 1.05 s out on Z, all at the ring's height of 0.55 s.
        /// </summary>
        static void Orbit(Transform root, float s, Color accent)
        {
            Ring(root, "OrbitRing", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 2.2f, 1f, s * 2.2f), accent, 1.5f, 15f);
            SmallSphere(root, "FocusA", new Vector3(-s * 0.55f, s * 0.55f, 0f), s * 0.1f, accent, 2f);
            SmallSphere(root, "FocusB", new Vector3(s * 0.55f, s * 0.55f, 0f), s * 0.1f, accent, 2f);
            SmallSphere(root, "Satellite", new Vector3(0f, s * 0.55f, s * 1.05f), s * 0.12f, Color.white, 1.6f);
        }

        /// <summary>
        /// Six flat glowing boxes at 60° steps on a radius of 0.3 s. Height wobbles with sin(1.7
        /// a), so box 0 sits at 0.6 s and box 1 at about 0.6 s + 0.22 s × sin(102°) ≈ 0.815 s.
        /// </summary>
        static void Continent(Transform root, float s, Color color)
        {
            for (int i = 0; i < 6; i++)
            {
                float a = i * 60f * Mathf.Deg2Rad;
                SmallBox(root, "Land" + i, new Vector3(Mathf.Cos(a) * s * 0.3f, s * 0.6f + Mathf.Sin(a * 1.7f) * s * 0.22f,
                         Mathf.Sin(a) * s * 0.3f), new Vector3(s * 0.22f, s * 0.03f, s * 0.16f), color, 1.1f);
            }
        }

        /// <summary>
        /// Draws a line upward along root's Y from pos. Because useWorldSpace is false, the points
        /// are local and the beam moves with root.
        /// </summary>
        static void Beam(Transform root, Vector3 pos, Color color, float length)
        {
            var go = new GameObject("Beam");
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = false;
            lr.positionCount = 2;
            lr.SetPosition(0, Vector3.zero);
            lr.SetPosition(1, new Vector3(0f, length, 0f));
            lr.startWidth = 0.006f;
            lr.endWidth = 0.001f;
            lr.material = MaterialLibrary.Unlit(color);
            lr.startColor = color;
            // An end alpha of 0.1 fades the tip, while the width narrows from 6 mm to 1 mm.
            lr.endColor = new Color(color.r, color.g, color.b, 0.1f);
        }

        /// <summary>
        /// Adds decorations keyed by game.Slug using an exact, case-sensitive string match; a slug
        /// with no case adds nothing. Every part is parented to root rather than to the prop, and
        /// none gets a Rigidbody, so they stay still while the prop moves.
        /// </summary>
        static void AddThemedParts(GameDefinition game, Transform root, BuiltMiniGame b, Color primary, Color accent, float s)
        {
            switch (game.Slug)
            {
                case "socket_trackball":
                    // A glow of 0.8 is not above 1, so this ring gets the lit material. Color32
                    // values convert to Color implicitly.
                    Ring(root, "SocketCup", new Vector3(0f, 0.022f, 0f), new Vector3(s * 1.25f, 1f, s * 1.25f),
                         new Color32(70, 76, 90, 255), 0.8f);
                    break;
                case "clam_pearl_guard":
                    // Two halves mirrored across X at ±0.42 s.
                    ShellHalf(root, new Vector3(-s * 0.42f, 0.03f, 0f), s * 0.82f, primary, -28f);
                    ShellHalf(root, new Vector3(s * 0.42f, 0.03f, 0f), s * 0.82f, primary, 28f);
                    break;
                case "bernoulli_levitator":
                    // Nozzle and air column use fixed metre sizes, so they do not grow with s. The
                    // column is emissive through the last argument.
                    Cylinder(root, "Nozzle", new Vector3(0f, 0.07f, 0f), 0.012f, 0.11f, new Color32(190, 150, 68, 255), 0.9f);
                    Cylinder(root, "AirColumn", new Vector3(0f, 0.17f, 0f), 0.017f, 0.13f, accent, 0f, true);
                    break;
                case "micro_planet_scanner":
                    // Ring heights here come from b.SizeMeters, while ring widths come from s. The
                    // two differ only when sizeMeters is below 0.02.
                    Ring(root, "ScanRingA", new Vector3(0f, b.SizeMeters * 0.55f, 0f), new Vector3(s * 1.6f, 1f, s * 1.6f), accent, 1.5f, 25f);
                    Ring(root, "ScanRingB", new Vector3(0f, b.SizeMeters * 0.55f, 0f), new Vector3(s * 1.35f, 1f, s * 1.35f), accent, 1.2f, -40f);
                    SmallSphere(root, "Hologram", new Vector3(0f, s * 1.35f, 0f), s * 0.18f, accent, 2f);
                    break;
                case "cage_pinball":
                    // Three identical rings rolled 0°, 60° and 120°; a glow of 0.4 keeps them
                    // non-emissive.
                    for (int i = 0; i < 3; i++) Ring(root, "CageRing" + i, new Vector3(0f, s * 0.5f, 0f), new Vector3(s * 1.45f, 1f, s * 1.45f),
                                                     new Color32(210, 220, 240, 255), 0.4f, i * 60f);
                    WireCage(root, s, accent);
                    break;
                case "ocular_turret":
                    // The iris disc sits in front of the prop on −Z. The beam starts just beyond
                    // it but, like every Beam, runs along root's Y whatever its start point.
                    Disk(root, "Iris", new Vector3(0f, s * 0.55f, -s * 0.42f), s * 0.52f, accent, 1.6f, 90f);
                    Beam(root, new Vector3(0f, s * 0.55f, -s * 0.45f), accent, s * 1.8f);
                    break;
                case "fusion_core_stabilizer":
                    Ring(root, "FusionRingA", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.55f, 1f, s * 1.55f), accent, 1.8f, 20f);
                    Ring(root, "FusionRingB", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.4f, 1f, s * 1.4f), accent, 1.4f, -55f);
                    break;
                case "scarab_canyon":
                    Box(root, "CanyonWall", new Vector3(0f, 0.035f, 0f), new Vector3(s * 2.4f, 0.02f, s * 0.55f), new Color32(150, 120, 80, 255), 0.3f);
                    SmallSphere(root, "Scarab", new Vector3(s * 1.05f, 0.045f, 0f), s * 0.16f, accent, 1.1f);
                    break;
                case "chrono_sphere_scrub":
                    Disk(root, "ChronoDial", new Vector3(0f, 0.028f, 0f), s * 1.8f, accent, 1.1f);
                    // Twelve boxes at 30° steps on a radius of 0.8 s, each a fixed 6 × 4 × 20 mm
                    // and none rotated.
                    for (int i = 0; i < 12; i++)
                    {
                        float a = i * 30f * Mathf.Deg2Rad;
                        Box(root, "Tick" + i, new Vector3(Mathf.Cos(a) * s * 0.8f, 0.03f, Mathf.Sin(a) * s * 0.8f),
                            new Vector3(0.006f, 0.004f, 0.02f), accent, 0.1f, true);
                    }
                    break;
                case "electron_deflector":
                    AddAtomRings(root, s, accent);
                    break;
                case "atlas_defense":
                    Continent(root, s, accent);
                    Ring(root, "ShieldOrbit", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.9f, 1f, s * 1.9f), accent, 1.5f, 18f);
                    break;
                case "pulse_core_reactor":
                    // Ring i, for i from 1 to 3, is (1 + 0.3 i) s wide, glows at 1.2 + 0.2 i and
                    // rolls 33 i degrees. That gives 1.3 s at 33°, 1.6 s at 66° and 1.9 s at 99°.
                    for (int i = 1; i <= 3; i++)
                        Ring(root, "PulseRing" + i, new Vector3(0f, s * 0.55f, 0f), new Vector3(s * (1f + i * 0.3f), 1f, s * (1f + i * 0.3f)),
                             accent, 1.2f + i * 0.2f, i * 33f);
                    break;
                case "katamari_harvest":
                    // Ten cubes at 36° steps on a radius of 0.42 s, placed at three heights by i
                    // mod 3: 0.04, 0.04 + 0.18 s and 0.04 + 0.36 s.
                    for (int i = 0; i < 10; i++)
                    {
                        float a = i * 36f * Mathf.Deg2Rad;
                        SmallBox(root, "Debris" + i, new Vector3(Mathf.Cos(a) * s * 0.42f, 0.04f + (i % 3) * s * 0.18f, Mathf.Sin(a) * s * 0.42f),
                                 Vector3.one * s * 0.08f, accent, 1.1f);
                    }
                    break;
                case "mystic_seer":
                    Aura(root, s, accent);
                    break;
                case "equatorial_particle_ring":
                    Ring(root, "EquatorRing", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.7f, 1f, s * 1.7f), accent, 1.8f);
                    break;
                case "geyser_venting":
                    // The emissive vent is centred at 0.58 s, so its 0.4 s height spans 0.38 s to
                    // 0.78 s.
                    Cylinder(root, "Vent", new Vector3(0f, s * 0.58f, 0f), s * 0.12f, s * 0.4f, new Color32(220, 110, 70, 255), 0.2f, true);
                    break;
                case "trench_run_globe":
                    Ring(root, "TrenchRoute", new Vector3(0f, s * 0.55f, 0f), new Vector3(s * 1.55f, 1f, s * 1.55f), accent, 1.2f, 35f);
                    SmallBox(root, "TrenchShip", new Vector3(s * 0.8f, s * 0.4f, 0f), new Vector3(s * 0.16f, s * 0.05f, s * 0.06f), accent, 1.8f);
                    break;
                case "containment_dribble":
                    // Shaft is 0.8 s tall and centred at 0.4 s, so it rises from the root to 0.8
                    // s.
                    Cylinder(root, "Shaft", new Vector3(0f, s * 0.4f, 0f), s * 0.35f, s * 0.8f, new Color32(80, 190, 230, 255), 0.1f, true);
                    break;
                case "bio_sphere_terraformer":
                    Continent(root, s, new Color32(120, 240, 140, 255));
                    Cylinder(root, "Stem", new Vector3(0f, s * 1.05f, 0f), s * 0.03f, s * 0.25f, new Color32(110, 80, 50, 255), 0.1f);
                    break;
                case "gyro_sphere_mech":
                    AddGimbal(root, s, accent);
                    break;
                case "sub_surface_hovercraft":
                    // Height is 0.2 times b.SizeMeters, not s.
                    Ring(root, "Skirt", new Vector3(0f, b.SizeMeters * 0.2f, 0f), new Vector3(s * 1.35f, 1f, s * 1.35f), new Color32(160, 230, 255, 255), 1.2f);
                    break;
                case "weeble_sumo":
                    Ring(root, "Dohyo", new Vector3(0f, 0.026f, 0f), new Vector3(s * 2.4f, 1f, s * 2.4f), accent, 0.8f);
                    Ring(root, "Belt", new Vector3(0f, s * 0.42f, 0f), new Vector3(s * 0.78f, 1f, s * 0.78f), accent, 1.3f);
                    break;
                case "worry_stone_spirit":
                    Aura(root, s * 0.8f, accent);
                    break;
                case "scarab_buckler":
                    Ring(root, "BucklerRim", new Vector3(0f, 0.032f, 0f), new Vector3(s * 1.15f, 1f, s * 1.15f), accent, 1.2f);
                    break;
                case "bobsled_chute":
                    // Box returns a Transform, and .transform on it gives back the same transform;
                    // the chute is then rolled 8° about Z.
                    Box(root, "Chute", new Vector3(0f, 0.03f, 0f), new Vector3(s * 3.2f, 0.025f, s * 0.8f),
                        new Color32(80, 90, 110, 255), 0.6f).transform.localRotation = Quaternion.Euler(0f, 0f, 8f);
                    break;
                case "vortex_wobbler":
                    Cylinder(root, "TopStem", new Vector3(0f, s * 1.05f, 0f), s * 0.045f, s * 0.35f, accent, 0.5f);
                    Disk(root, "WobbleDisc", new Vector3(0f, 0.032f, 0f), s * 1.7f, accent, 1f);
                    break;
                case "elliptical_orbit":
                    Orbit(root, s, accent);
                    break;
                case "trilobite_march":
                    // Five segments starting at x = −0.5 s in 0.24 s steps, ending at 0.46 s.
                    for (int i = 0; i < 5; i++)
                        SmallSphere(root, "Segment" + i, new Vector3(-s * 0.5f + i * s * 0.24f, s * 0.25f, 0f), s * 0.16f, accent, 1.1f);
                    break;
                case "phantom_stone_skipper":
                    Box(root, "Water", new Vector3(0f, 0.025f, 0f), new Vector3(s * 4f, 0.01f, s * 2.2f),
                        new Color32(70, 170, 235, 255), 0.1f, true);
                    break;
                case "paddlewheel_pod":
                    // A 90° roll about Z lays each cylinder's axis along X; the wheels sit on
                    // either side of the prop at ±0.65 s.
                    Cylinder(root, "WheelL", new Vector3(-s * 0.65f, s * 0.4f, 0f), s * 0.32f, s * 0.06f, accent, 0.5f).localRotation = Quaternion.Euler(0f, 0f, 90f);
                    Cylinder(root, "WheelR", new Vector3(s * 0.65f, s * 0.4f, 0f), s * 0.32f, s * 0.06f, accent, 0.5f).localRotation = Quaternion.Euler(0f, 0f, 90f);
                    break;
                case "phantom_shell_game":
                    // Three unrolled shell halves at x = −0.95 s, 0 and 0.95 s, with the pearl on
                    // the centre line at a height of 0.16 s.
                    for (int i = 0; i < 3; i++)
                        ShellHalf(root, new Vector3((i - 1) * s * 0.95f, 0.032f, 0f), s * 0.68f, primary, 0f);
                    SmallSphere(root, "RubyPearl", new Vector3(0f, s * 0.16f, 0f), s * 0.12f, new Color32(255, 50, 90, 255), 1.8f);
                    break;
                case "micro_wok_toss":
                    // Tipping 80° about X turns the cylinder's axis from Y to nearly +Z, so the
                    // handle lies almost level, behind the prop.
                    Cylinder(root, "WokHandle", new Vector3(0f, s * 0.55f, s * 0.42f), s * 0.035f, s * 0.5f, new Color32(110, 70, 40, 255), 0.2f)
                        .localRotation = Quaternion.Euler(80f, 0f, 0f);
                    break;
                case "snapping_turtle_bunker":
                    ShellHalf(root, "TurtleHead", new Vector3(0f, 0.04f, -s * 0.55f), s * 0.22f, new Color32(150, 190, 120, 255), 0f);
                    break;
                case "deep_space_dish":
                    // Feed horn spans 0.84 s to 1.16 s; the beam starts at 0.85 s and runs up 1.2
                    // s.
                    Cylinder(root, "FeedHorn", new Vector3(0f, s * 1f, 0f), s * 0.06f, s * 0.32f, accent, 0.8f);
                    Beam(root, new Vector3(0f, s * 0.85f, 0f), accent, s * 1.2f);
                    break;
                case "bey_cap_clash":
                    Ring(root, "Arena", new Vector3(0f, 0.028f, 0f), new Vector3(s * 2.5f, 1f, s * 2.5f), accent, 1.2f);
                    break;
                case "tardigrade_pond":
                    Disk(root, "WaterSurface", new Vector3(0f, 0.052f, 0f), s * 1.5f, new Color32(90, 200, 240, 255), 1.1f);
                    SmallSphere(root, "Tardigrade", new Vector3(s * 0.35f, 0.055f, 0f), s * 0.08f, accent, 1.4f);
                    break;
                case "paratrooper_basket":
                    // Six thin strands at 60° steps, each with a fixed 3 mm diameter and a height
                    // of 0.55 s.
                    for (int i = 0; i < 6; i++)
                    {
                        float a = i * 60f * Mathf.Deg2Rad;
                        Cylinder(root, "Net" + i, new Vector3(Mathf.Cos(a) * s * 0.36f, s * 0.4f, Mathf.Sin(a) * s * 0.36f),
                                 0.003f, s * 0.55f, accent, 0.5f);
                    }
                    break;
                case "micro_mortar_alchemist":
                    Cylinder(root, "Pestle", new Vector3(s * 0.35f, s * 0.75f, 0f), s * 0.045f, s * 0.45f, new Color32(150, 140, 125, 255), 0.2f);
                    SmallSphere(root, "Golem", new Vector3(s * 1f, s * 0.2f, 0f), s * 0.12f, accent, 1f);
                    break;
                case "limpet_suction":
                    Box(root, "Reef", new Vector3(0f, 0.02f, 0f), new Vector3(s * 1.8f, 0.04f, s * 1.2f), new Color32(110, 105, 95, 255), 0.3f);
                    break;
                case "temple_bell":
                    Cylinder(root, "Mallet", new Vector3(s * 0.8f, s * 0.6f, 0f), s * 0.035f, s * 0.4f, new Color32(190, 150, 90, 255), 0.3f);
                    break;
                case "galaxy_cauldron":
                    // Broth height uses b.SizeMeters, and its fixed 3 mm thickness makes it a flat
                    // emissive disc.
                    Cylinder(root, "Broth", new Vector3(0f, b.SizeMeters * 0.48f, 0f), s * 0.36f, 0.003f, new Color32(50, 60, 160, 255), 0.2f, true);
                    StarField(root, s * 0.55f, accent);
                    break;
                case "singing_bowl_sanctuary":
                    Cylinder(root, "Mallet", new Vector3(s * 0.8f, s * 0.45f, 0f), s * 0.028f, s * 0.35f, new Color32(200, 170, 110, 255), 0.2f);
                    Aura(root, s * 0.9f, accent);
                    break;
                case "fingerboard_bowl":
                    SmallBox(root, "Skater", new Vector3(0f, 0.045f, 0f), new Vector3(s * 0.18f, s * 0.04f, s * 0.08f), accent, 1.5f);
                    break;
                case "observatory_dome":
                    Box(root, "ShutterLeft", new Vector3(-s * 0.11f, s * 0.45f, 0f), new Vector3(s * 0.12f, s * 0.55f, s * 0.06f), accent, 0.1f, true);
                    Box(root, "ShutterRight", new Vector3(s * 0.11f, s * 0.45f, 0f), new Vector3(s * 0.12f, s * 0.55f, s * 0.06f), accent, 0.1f, true);
                    // Telescope is tilted 35° about X, between the two shutters at ±0.11 s.
                    Cylinder(root, "Telescope", new Vector3(0f, s * 0.55f, 0f), s * 0.06f, s * 0.65f, new Color32(180, 195, 240, 255), 0.7f)
                        .localRotation = Quaternion.Euler(35f, 0f, 0f);
                    break;
                case "medusa_jellyfish":
                    for (int i = 0; i < 6; i++)
                    {
                        float a = i * 60f * Mathf.Deg2Rad;
                        Cylinder(root, "Tentacle" + i, new Vector3(Mathf.Cos(a) * s * 0.22f, s * 0.35f, Mathf.Sin(a) * s * 0.22f),
                                 s * 0.012f, s * 0.55f, accent, 0.2f, true);
                    }
                    break;
                case "kraken_broth":
                    // Four coils at 90° steps around the centre, each pitched 28° about X and
                    // turned i × 90° about Y.
                    for (int i = 0; i < 4; i++)
                    {
                        float a = i * 90f * Mathf.Deg2Rad;
                        Cylinder(root, "TentacleCoil" + i, new Vector3(Mathf.Cos(a) * s * 0.34f, s * 0.45f, Mathf.Sin(a) * s * 0.34f),
                                 s * 0.03f, s * 0.6f, accent, 0.3f, true).localRotation = Quaternion.Euler(28f, i * 90f, 0f);
                    }
                    break;
                case "foghorn_buoy":
                    Cylinder(root, "Beacon", new Vector3(0f, s * 1.05f, 0f), s * 0.06f, s * 0.18f, accent, 0.1f, true);
                    break;
                case "arecibo_reflector":
                    Cylinder(root, "Receiver", new Vector3(0f, s * 1.15f, 0f), s * 0.05f, s * 0.35f, accent, 0.8f);
                    Beam(root, new Vector3(0f, s * 0.9f, 0f), accent, s * 1.3f);
                    for (int i = 0; i < 3; i++)
                        SmallBox(root, "Rover" + ((char)('A' + i)), new Vector3((i - 1) * s * 0.5f, 0.038f, s * 0.35f),
                                 Vector3.one * s * 0.06f, accent, 1.2f);
                    break;
                case "tortoise_bastion":
                    // Cannon is pitched 65° about X from upright and placed behind the centre on
                    // −Z.
                    Cylinder(root, "Cannon", new Vector3(0f, s * 0.6f, -s * 0.25f), s * 0.05f, s * 0.4f, new Color32(110, 130, 90, 255), 0.5f)
                        .localRotation = Quaternion.Euler(65f, 0f, 0f);
                    break;
                case "buckler_deflector":
                    Ring(root, "BucklerRim", new Vector3(0f, 0.032f, 0f), new Vector3(s * 1.18f, 1f, s * 1.18f), accent, 1.5f);
                    // The beam starts 0.35 s forward on Z and runs up root's Y for 1.6 s.
                    Beam(root, new Vector3(0f, s * 0.55f, s * 0.35f), accent, s * 1.6f);
                    break;
            }
        }
    }
}
