/*
 * Attaches a game's rig behaviour to a host object. It then fills the rig's Transform and
 * Transform[] fields by matching each field name against three sources: the hand anchors from
 * HandInputService, the built game's named parts, and every transform under the built root. Bind
 * resolves the rig type, adds the component, and walks its instance fields through Resolve or
 * ResolveArray, which both reduce names with Normalize before testing keywords. The field list and
 * the name map are built once per call and shared by every lookup. The result carries the added
 * component, the count of fields set, and the distinct scene parts that were bound.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Attaches the generated game rig and binds its serialized fields by name.
    /// </summary>
    public static class RigBinder
    {
        /// <summary>
        /// Every failure before binding returns early with Error set and Rig unassigned. Errors on
        /// single fields are swallowed instead, so a partly bound rig is still returned. built must
        /// be non-null, because its Root is read without a check.
        /// </summary>
        public static RigBindResult Bind(GameObject host, BuiltMiniGame built, GameDefinition game, HandInputService input)
        {
            var result = new RigBindResult();
            if (host == null || game == null)
            {
                result.Error = "Missing host or game";
                return result;
            }

            // Resolve rig type
            Type rigType = GameCatalog.GetRigType(game.Slug);
            // The catalog lookup by slug wins, and the stored type name is tried only when the
            // catalog has no entry for the slug.
            if (rigType == null)
            {
                // Type.GetType with a name that is not assembly-qualified searches only the
                // calling assembly and the core library, so the next step widens the search.
                rigType = Type.GetType(game.RigTypeName);
            }

            if (rigType == null)
            {
                // Try assembly search
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // The first assembly, in the order GetAssemblies returns them, that defines
                    // the name supplies the type.
                    rigType = asm.GetType(game.RigTypeName);
                    if (rigType != null) break;
                }
            }

            if (rigType == null)
            {
                result.Error = "Rig type not found: " + game.RigTypeName;
                return result;
            }

            // AddComponent needs a component type, and this check turns a wrong type into a
            // readable error instead of an exception.
            if (!typeof(MonoBehaviour).IsAssignableFrom(rigType))
            {
                result.Error = "Rig is not a MonoBehaviour: " + game.RigTypeName;
                return result;
            }

            Component rig;
            try
            {
                rig = host.AddComponent(rigType);
            }
            catch (Exception e)
            {
                result.Error = "AddComponent failed: " + e.Message;
                return result;
            }

            if (rig == null)
            {
                result.Error = "AddComponent returned null";
                return result;
            }

            // The field list and the name map are computed once here and reused for every field
            // below.
            var fields = AllFields(rigType);
            var nameMap = BuildNameMap(built.Root.transform);
            int bound = 0;
            var parts = new List<Transform>();

            foreach (var field in fields)
            {
                // Static fields belong to the type rather than this rig instance, so they are
                // never bound.
                if (field.IsStatic) continue;

                if (field.FieldType == typeof(Transform))
                {
                    var t = Resolve(field.Name, built, input, nameMap, rig.transform);
                    if (t != null)
                    {
                        try
                        {
                            field.SetValue(rig, t);
                            bound++;
                            // IsChildOf is also true for the root itself, so the root and the prop
                            // are excluded explicitly. Parts therefore holds distinct bound
                            // transforms strictly inside the built scene, other than the prop.
                            if (t != built.Root.transform && t != built.Prop && t.IsChildOf(built.Root.transform) && !parts.Contains(t))
                            {
                                parts.Add(t);
                            }
                        }
                        catch (Exception) { /* ignore individual binding errors */ }
                    }
                }
                else if (field.FieldType == typeof(Transform[]))
                {
                    // An array field adds one to the count however many elements it receives. A
                    // null result leaves the field at its current value.
                    var arr = ResolveArray(field.Name, built, input, nameMap);
                    if (arr != null)
                    {
                        try
                        {
                            field.SetValue(rig, arr);
                            bound++;
                        }
                        catch (Exception) { }
                    }
                }
            }

            // The bound count includes only fields whose SetValue succeeded, whether single or
            // array.
            result.Rig = rig;
            result.BoundTransforms = bound;
            result.Parts = parts;
            return result;
        }

        /// <summary>
        /// Yields lazily from the rig type up to, but not including, MonoBehaviour, so Unity's own
        /// fields are never considered. Subclass levels come first and already-seen names are
        /// skipped, so a field hidden by a same-named subclass field is bound once, on the
        /// subclass.
        /// </summary>
        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            // Walk up the chain so we catch inherited fields.
            var seen = new HashSet<string>();
            while (type != null && type != typeof(MonoBehaviour) && type != typeof(object))
            {
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (seen.Add(f.Name)) yield return f;
                }
                type = type.BaseType;
            }
        }

        /// <summary>
        /// Keys are the normalized names of every transform under root, including root itself and
        /// inactive children. When two transforms share a key, the one GetComponentsInChildren
        /// returns first keeps it.
        /// </summary>
        private static Dictionary<string, Transform> BuildNameMap(Transform root)
        {
            var map = new Dictionary<string, Transform>();
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                var key = Normalize(t.name);
                if (!string.IsNullOrEmpty(key) && !map.ContainsKey(key))
                {
                    map[key] = t;
                }
            }
            return map;
        }

        // Map a rig field name to the most sensible scene transform we have.
        private static Transform Resolve(string fieldName, BuiltMiniGame built, HandInputService input,
                                         Dictionary<string, Transform> nameMap, Transform hostRoot)
        {
            var f = Normalize(fieldName);

            // The left flag takes priority whenever it is set. For example, 'nonDominantPalm'
            // contains both 'nondominant' and 'dominant' and still goes to the left hand. Any name
            // without a left keyword falls to the right-hand anchors.
            bool left = f.Contains("left") || f.Contains("nondominant") || f.Contains("secondary");
            bool right = f.Contains("right") || f.Contains("dominant") || f.Contains("primary");

            // Hand anchors
            if (f.Contains("palm") || f.Contains("hand") || f.Contains("wrist"))
            {
                // These hand checks run before any part lookup, so any name containing 'hand',
                // 'palm' or 'wrist', such as 'handle', always binds to a hand anchor. For example,
                // 'leftWristTransform' normalizes to 'leftwrist' and returns LeftWrist.
                if (f.Contains("wrist")) return left ? input.LeftWrist : input.RightWrist;
                if (f.Contains("palm")) return left ? input.LeftPalm : input.RightPalm;
                return left ? input.LeftPalm : input.RightPalm;
            }
            // 'finger' and 'tap' also map to the index tip. Because the thumb test comes after
            // this one, a name holding both 'thumb' and 'index' gets the index tip.
            if (f.Contains("index") || f.Contains("finger") || f.Contains("tap"))
            {
                return left ? input.LeftIndexTip : input.RightIndexTip;
            }
            if (f.Contains("thumb"))
            {
                return left ? input.LeftThumbTip : input.RightThumbTip;
            }

            // Exact part name
            if (built.Parts.TryGetValue(f, out var part)) return part;

            // Tokenised match first, last token first
            var tokens = Tokenize(f);
            // Each token is tried against the built parts first and the scene name map second.
            // Tokens are scanned from last to first, so the trailing word of a name decides.
            for (int i = tokens.Length - 1; i >= 0; i--)
            {
                if (built.Parts.TryGetValue(tokens[i], out var hit)) return hit;
                if (nameMap.TryGetValue(tokens[i], out var named)) return named;
            }

            // Substring match
            for (int i = tokens.Length - 1; i >= 0; i--)
            {
                var token = tokens[i];
                // Tokens shorter than four characters never take part in substring matching. A
                // longer token returns the first map key, in dictionary enumeration order, that
                // contains it or is contained in it.
                if (token.Length < 4) continue;
                foreach (var kv in nameMap)
                {
                    if (kv.Key.Contains(token) || token.Contains(kv.Key)) return kv.Value;
                }
            }

            // Known defaults for specific field names
            switch (f)
            {
                // These fixed fallbacks apply only when no earlier step matched. Most of them
                // search the built scene for a word, and 'ship' falls back to the rig's own host
                // transform.
                case "ship": return built.Find("ship") ?? hostRoot;
                case "gazebeam": return built.Find("beam");
                case "beam": return built.Find("beam");
                case "moonhologram": return built.Find("hologram");
                case "readheadindex": return input.RightIndexTip;
                case "gazebeamtransform": return built.Find("beam");
                case "vishologram": return built.Find("hologram");
                case "nozzle": return nameMap.TryGetValue("nozzle", out var noz) ? noz : built.Prop;
                case "tray": return built.Base;
                case "ring": return nameMap.TryGetValue("dohyo", out var dohyo) ? dohyo : (nameMap.TryGetValue("arena", out var arena) ? arena : built.Base);
                case "stadium": return nameMap.TryGetValue("arena", out var arena2) ? arena2 : built.Base;
                case "reef": return nameMap.TryGetValue("reef", out var reef) ? reef : built.Base;
                case "courtyard": return built.Base;
            }

            // Major visual part default
            if (f.Contains("visual") || f.Contains("prop") || f.Contains("main") || f.Contains("marble")
                || f.Contains("ball") || f.Contains("orb") || f.Contains("core") || f.Contains("bell")
                || f.Contains("bowl") || f.Contains("shell") || f.Contains("cap") || f.Contains("disk")
                || f.Contains("disc") || f.Contains("stone") || f.Contains("egg") || f.Contains("pod")
                || f.Contains("globe") || f.Contains("pearl") || f.Contains("cap") || f.Contains("dish")
                || f.Contains("buoy"))
            {
                // Visual words fall to the prop and structural words to the base. The prop list is
                // tested first, so a name like 'ballTrack' gets the prop.
                return built.Prop;
            }
            if (f.Contains("base") || f.Contains("stand") || f.Contains("track") || f.Contains("floor")
                || f.Contains("ring") || f.Contains("frame") || f.Contains("tray") || f.Contains("stadium")
                || f.Contains("reef"))
            {
                return built.Base;
            }

            // Returning null leaves the field at its existing value, and Bind does not count it.
            return null;
        }

        private static Transform[] ResolveArray(string fieldName, BuiltMiniGame built, HandInputService input, Dictionary<string, Transform> nameMap)
        {
            var f = Normalize(fieldName);
            // Only 'left' selects the left hand here; names with other side words, or none,
            // default to the right hand.
            var left = f.Contains("left");

            if (f.Contains("fingertip"))
            {
                return left ? input.LeftFingerTips : input.RightFingerTips;
            }
            // Collects every mapped transform whose normalized name contains 'tentacle', in the
            // name map's enumeration order.
            if (f.Contains("tentacle"))
            {
                var list = new List<Transform>();
                foreach (var kv in nameMap)
                {
                    if (kv.Key.Contains("tentacle")) list.Add(kv.Value);
                }
                // An empty collection returns null, so the field keeps its value and is not
                // counted.
                return list.Count > 0 ? list.ToArray() : null;
            }
            return null;
        }

        // "dohyoRingTransform" → "dohyoring", "armSegmentsTransforms" → "armsegments"
        private static string Normalize(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            var s = name.ToLowerInvariant();
            s = s.Replace("_", "").Replace(" ", "");
            // Each suffix is tested once, in this order, against the string left by earlier
            // removals. For example, 'leftPalmGo' becomes 'leftpalm'.
            foreach (var suffix in new[] { "transform", "transforms", "array", "go", "gameobject" })
            {
                if (s.EndsWith(suffix)) s = s.Substring(0, s.Length - suffix.Length);
            }
            return s;
        }

        private static string[] Tokenize(string camel)
        {
            if (string.IsNullOrEmpty(camel)) return Array.Empty<string>();
            var tokens = new List<string>();
            int start = 0;
            // A boundary falls wherever letter case flips between neighbouring characters, in
            // either direction, and every token is lower-cased.
            for (int i = 1; i < camel.Length; i++)
            {
                if ((char.IsUpper(camel[i]) && char.IsLower(camel[i - 1])) ||
                    (char.IsLower(camel[i]) && char.IsUpper(camel[i - 1])))
                {
                    tokens.Add(camel.Substring(start, i - start).ToLowerInvariant());
                    start = i;
                }
            }
            // The run after the last boundary is always added, so any non-empty input yields at
            // least one token.
            tokens.Add(camel.Substring(start).ToLowerInvariant());
            return tokens.ToArray();
        }
    }
}
