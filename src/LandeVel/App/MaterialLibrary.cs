/*
 * Hands out shared materials from a static cache whose keys are built from colour hex strings and
 * two-decimal numbers, so equal requests return the same instance. Each variant adds its own key
 * prefix ("T|", "U|", "SP|") so its entries cannot collide with the plain keys from Get. The
 * fallback shader and the UI font are each looked up lazily once and then reused. BuiltMiniGame
 * records the named transforms of a constructed mini-game, with lookups that ignore case.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Cached material helpers. Prefers the built-in Standard shader and falls
    /// back through other common shaders when it is not available.
    /// </summary>
    public static class MaterialLibrary
    {
        /// <summary>
        /// Materials in this cache are shared, so changing one affects every user that received it.
        /// </summary>
        private static readonly Dictionary<string, Material> Cache = new Dictionary<string, Material>();
        private static Shader _standard;
        private static Font _font;

        public static Shader StandardShader
        {
            get
            {
                // If none of the shaders is found, the field stays null and the search runs again
                // on the next access.
                if (_standard == null)
                {
                    _standard = Shader.Find("Standard");
                    if (_standard == null) _standard = Shader.Find("Universal Render Pipeline/Lit");
                    if (_standard == null) _standard = Shader.Find("Legacy Shaders/Diffuse");
                    if (_standard == null) _standard = Shader.Find("Unlit/Color");
                    if (_standard == null) _standard = Shader.Find("Sprites/Default");
                }
                return _standard;
            }
        }

        public static Font UiFont
        {
            get
            {
                if (_font == null)
                {
                    // If the built-in font is unavailable, an OS font is tried instead; any
                    // exception leaves the field null, and WorldLabel then keeps the TextMesh
                    // default font.
                    _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                    if (_font == null)
                    {
                        try
                        {
                            _font = Font.CreateDynamicFontFromOSFont("Segoe UI", 64);
                        }
                        catch { }
                    }
                }
                return _font;
            }
        }

        public static Material Get(
            Color albedo,
            float metallic = 0.05f,
            float smoothness = 0.45f,
            Color? emission = null)
        {
            // For example, red with default values gives "FF0000FF|0.05|0.45|0"; values that round
            // to the same two decimals, such as 0.449 and 0.451, share one material.
            var key = ColorUtility.ToHtmlStringRGBA(albedo) + "|" + metallic.ToString("F2") + "|" +
                      smoothness.ToString("F2") + "|" + (emission.HasValue ? ColorUtility.ToHtmlStringRGBA(emission.Value) : "0");
            // A cached material that has since been destroyed compares equal to null, so it is
            // rebuilt and stored again.
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            var m = new Material(StandardShader) { name = "M_" + key };
            // Fallback shaders may lack these properties, so each one is set only if the shader
            // has it.
            if (m.HasProperty("_Color")) m.color = albedo;
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metallic);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smoothness);
            if (emission.HasValue)
            {
                m.EnableKeyword("_EMISSION");
                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", emission.Value);
            }
            Cache[key] = m;
            return m;
        }

        public static Material Transparent(Color albedo, float alpha = 0.4f, float smoothness = 0.7f)
        {
            // The alpha argument replaces whatever alpha the albedo colour already has.
            var c = albedo; c.a = alpha;
            var key = "T|" + ColorUtility.ToHtmlStringRGBA(c) + "|" + smoothness.ToString("F2");
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            var shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = StandardShader;
            var m = new Material(shader) { name = "MT_" + key };
            if (m.HasProperty("_Color")) m.color = c;
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smoothness);
            // Queue 3000 is Unity's Transparent queue, so these materials draw after opaque
            // geometry.
            m.renderQueue = 3000;
            Cache[key] = m;
            return m;
        }

        public static Material Glow(Color color, float intensity = 2f)
        {
            // For example, colour (0.5, 0.2, 0.1) at intensity 2 gives an emission of (1, 0.4,
            // 0.2, 1); because this goes through Get, the result shares Get's cache.
            var emissive = new Color(color.r * intensity, color.g * intensity, color.b * intensity, 1f);
            return Get(color, metallic: 0f, smoothness: 0.9f, emission: emissive);
        }

        public static Material Unlit(Color color)
        {
            var key = "U|" + ColorUtility.ToHtmlStringRGBA(color);
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var shader = Shader.Find("Unlit/Color");
            if (shader == null) shader = StandardShader;
            var m = new Material(shader) { name = "MU_" + key };
            if (m.HasProperty("_Color")) m.color = color;
            Cache[key] = m;
            return m;
        }

        public static Material Sprite(Color color, bool additive = false)
        {
            var key = "SP|" + (additive ? "A|" : "N|") + ColorUtility.ToHtmlStringRGBA(color);
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = StandardShader;
            var m = new Material(shader) { name = "MSP_" + key };
            if (m.HasProperty("_Color")) m.color = color;
            Cache[key] = m;
            return m;
        }

        /// <summary>
        /// Forgets every entry so later calls build new materials; materials already handed out
        /// stay assigned.
        /// </summary>
        public static void ClearCache() => Cache.Clear();
    }

    public sealed class BuiltMiniGame
    {
        public GameObject Root;
        public Transform Prop;
        public Transform Base;
        public Transform Floor;
        public Transform[] SpawnPoints;
        public float SizeMeters;
        public Color Accent;

        /// <summary>
        /// Keys are stored lowercased by Register, and Find lowercases its key the same way, so
        /// lookups ignore case.
        /// </summary>
        public readonly Dictionary<string, Transform> Parts = new Dictionary<string, Transform>();

        public Transform Find(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            // A null or empty key, or an unknown one, returns null.
            if (Parts.TryGetValue(key.ToLowerInvariant(), out var t)) return t;
            return null;
        }

        public void Register(string key, Transform t)
        {
            if (t == null || string.IsNullOrEmpty(key)) return;
            // Registering the same key again, in any casing, replaces the earlier transform.
            Parts[key.ToLowerInvariant()] = t;
        }
    }
}
