/*
 * Picks a game family from a traced shape and an optional real object, then scores every catalogue
 * game in that family and returns them best first. ResolveFamily makes the family decision. It
 * falls back to the object's inferred shape when the trace is unknown, chooses a family from the
 * blended physical size, and lets a large object push a pinch family to its two-hand family. Rank
 * calls ResolveFamily and PhysicalSizeMeters, then scores each candidate by size fit, shape
 * mismatch, label keywords, a low-confidence pull toward the family median and a seeded jitter,
 * and sorts the results ascending. Match takes Rank's top entry and attaches the resolved shape
 * and family; the class holds no state, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    // Chooses a GameFamily based on the recognised shape kind and the
    // real physics object's physical properties, then ranks the
    // catalogue's GameDefinitions by how well their size fits.
    //
    // Game families and their size thresholds
    //  ┌──────────────────────────────────────────────────────────────┐
    //  │ True sphere  < 85 mm  → SpherePinch                          │
    //  │ True sphere ≥ 85 mm  → SpherePalm                           │
    //  │ Prolate / Oblate     → Spheroid                             │
    //  │ Hemisphere  < 155 mm → HemispherePinch                      │
    //  │ Domed bowl  < 155 mm → HemispherePinch                      │
    //  │ Hemisphere ≥ 155 mm  → HemisphereHand                       │
    //  └──────────────────────────────────────────────────────────────┘

    /// <summary>Result of a game matchmaking operation.</summary>
    public struct GameMatch
    {
        /// <summary>Selected game. Null when match.family == GameFamily.None.</summary>
        public GameDefinition Game;

        /// <summary>Ranking score; lower fits the input better.</summary>
        public float Score;

        /// <summary>Short human-readable rationale, e.g. "Chair-sized hemisphere"</summary>
        public string Reason;

        /// <summary>Authoritative shape after combining the trace with the real-object
        /// physics profile.</summary>
        public ShapeKind ResolvedShape;

        /// <summary>Authoritative family after shape, physical size, and profile policy.</summary>
        public GameFamily ResolvedFamily;

        /// <summary>
        /// True only when a game was picked; the default GameMatch that Match returns when no
        /// family resolves leaves Game null.
        /// </summary>
        public bool HasGame => Game != null;
    }

    /// <summary>
    /// Turns an (ShapeSignature, RealObjectProfile) pair into the best GameMatch
    /// from the full GameCatalog, scaled to the real object's size.
    /// </summary>
    public sealed class GameMatchmaker
    {
        // Family boundaries (metres)
        /// <summary>Spheres larger than this need two hands; smaller fit in one.</summary>
        public const float SpherePinchPalmBoundaryMeters = 0.085f;
        /// <summary>Dome objects larger than this require both-hand cradling.</summary>
        public const float DomePinchHandBoundaryMeters = 0.155f;

        /// <summary>
        /// Full match: shape geometry + real object → best GameDefinition.
        /// </summary>
        public GameMatch Match(ShapeSignature shape, RealObjectProfile realObject, int seed = 0)
        {
            // Delegate to the ranked path and post-process the winner:
            // attach the resolved shape/family metadata
            // that every UI consumer needs alongside the game itself.
            List<GameMatch> ranked = Rank(shape, realObject, seed, count: 3);
            // No family resolved, for example an Unknown trace with no valid object, so the caller
            // gets a default value whose HasGame is false.
            if (ranked.Count == 0) return default;

            GameMatch winner = ranked[0];
            // Game, score and reason come from the top entry, while a fresh ResolveFamily call on
            // the same inputs fills the resolved shape and family; ResolveFamily depends only on
            // its arguments, so these match the values Rank used.
            GameMatch result = new GameMatch
            {
                Game = winner.Game,
                Score = winner.Score,
                Reason = winner.Reason,
            };
            ResolveFamily(shape, realObject, out result.ResolvedShape, out result.ResolvedFamily);
            return result;
        }

        /// <summary>
        /// Score every candidate game against the family logic and return
        /// the top `count` ranked by lowest score.
        /// </summary>
        public List<GameMatch> Rank(ShapeSignature shape, RealObjectProfile realObject, int seed, int count)
        {
            // The family decides which catalogue slice is scored, and resolvedShape rather than
            // the raw trace kind drives the shape-mismatch penalty below.
            ResolveFamily(shape, realObject, out ShapeKind resolvedShape, out GameFamily family);

            if (family == GameFamily.None)
                return new List<GameMatch>();

            // This is the same blended size that ResolveFamily compared against the family
            // boundaries, so the size score and the family choice agree.
            float sizeM = PhysicalSizeMeters(shape, realObject);
            // The label is read only when HasObject is set, and it is lowered once so that keyword
            // checks are case-insensitive; a null label becomes empty and disables keyword
            // bonuses.
            string label = realObject.HasObject ? realObject.Label : string.Empty;
            if (label == null) label = string.Empty;
            string normLabel = label.ToLowerInvariant();

            List<GameDefinition> candidates = GameCatalog.ByFamily(family);
            var ranked = new List<GameMatch>(candidates.Count);

            foreach (var candidate in candidates)
            {
                float score = 0f;

                // 1. Size distance (logarithmic so 50→100 mm ≈ 100→200 mm)
                float nominal = Mathf.Max(0.001f, candidate.NominalSizeMeters);
                // Example: a 100 mm size against a 50 mm nominal gives |ln 2| × 2.4 ≈ 1.66,
                // exactly what 200 mm against 100 mm gives; both operands are floored at 1 mm so
                // Log never sees zero.
                float sizeScore = Mathf.Abs(Mathf.Log(Mathf.Max(0.001f, sizeM) / nominal)) * 2.4f;
                score += sizeScore;

                // 2. Shape family match — wrong shape surface costs more
                if (resolvedShape.IsSpheroid())
                {
                    // A spheroid candidate of the other elongation pays 1.1, which outweighs the
                    // 0.75 keyword bonus; TrueSphere traces get no shape penalty at all.
                    if (candidate.Shape != resolvedShape) score += 1.1f;
                }
                else if (resolvedShape.IsDome())
                {
                    // A bowl trace against a hemisphere game, or the reverse, costs 0.55, which is
                    // milder than the spheroid penalty.
                    if (resolvedShape == ShapeKind.DomedBowl && candidate.Shape != ShapeKind.DomedBowl) score += 0.55f;
                    if (resolvedShape == ShapeKind.Hemisphere && candidate.Shape != ShapeKind.Hemisphere) score += 0.55f;
                }

                // 3. Real-object keyword bonuses (same surface analogies)
                if (realObject.IsValid && !string.IsNullOrEmpty(normLabel))
                {
                    // Keywords match as case-insensitive substrings of the label, and the break
                    // grants at most one 0.75 bonus per candidate. This path requires IsValid, so
                    // None() profiles and out-of-range sizes earn nothing.
                    var kw = candidate.RealObjectKeywords;
                    if (kw != null)
                    {
                        for (int i = 0; i < kw.Length; i++)
                        {
                            string key = kw[i];
                            if (!string.IsNullOrEmpty(key) && normLabel.Contains(key.ToLowerInvariant()))
                            {
                                score -= 0.75f;
                                break;
                            }
                        }
                    }
                }

                // 4. Prefer the same size category as the family baseline.
                if (shape.IsUsable && shape.Confidence < 0.45f)
                {
                    // Low confidence → favour the mid-size of the family (closest-to-median tier).
                    score += Mathf.Abs(candidate.NominalSizeMm - FamilyMedianMm(family)) / 500f;
                }

                // 5. Deterministic tie-breaker so equal-score games rotate with the seed.
                uint h = Hash(candidate.Slug, seed);
                // Adds less than 0.18 (an h % 1000 of 500 adds 0.09), which is enough to reorder
                // near-ties per seed but never enough to beat a 0.55 shape penalty or the keyword
                // bonus. The same slug and seed always give the same value.
                score += (h % 1000u) / 1000f * 0.18f;

                // Every candidate carries its own reason, so any entry of the returned list can be
                // displayed, not just the winner.
                ranked.Add(new GameMatch
                {
                    Game = candidate,
                    Score = score,
                    ResolvedShape = resolvedShape,
                    ResolvedFamily = family,
                    Reason = BuildReason(shape, realObject, candidate, sizeM),
                });
            }

            // Ascending order puts the lowest score at index 0, where Match reads it.
            ranked.Sort((a, b) => a.Score.CompareTo(b.Score));

            // A count of zero or less keeps every candidate; otherwise everything past count is
            // dropped.
            if (count > 0 && ranked.Count > count)
                ranked.RemoveRange(count, ranked.Count - count);

            return ranked;
        }

        /// <summary>
        /// Determine the GameFamily for a shape + real-object combination.
        ///
        /// The function is the authoritative decision point. Its answer changes
        /// the available interaction space: one-hand work can become two-hand
        /// work when the physical object is materially larger.
        /// </summary>
        public void ResolveFamily(ShapeSignature shape, RealObjectProfile obj,
                                  out ShapeKind resolvedShape, out GameFamily family)
        {
            // Only an Unknown trace falls back to the object, so a recognised trace always takes
            // precedence over the object's label.
            resolvedShape = shape.Kind;
            float sizeM = PhysicalSizeMeters(shape, obj);

            // If the traced shape is unknown, use the real object's inferred shape.
            if (resolvedShape == ShapeKind.Unknown && obj.IsValid)
                resolvedShape = obj.InferShape();

            switch (resolvedShape)
            {
                // Example: a 60 mm traced sphere with no object stays at 0.06 m, which is below
                // 0.085, so it maps to SpherePinch.
                case ShapeKind.TrueSphere:
                    // Smaller spheres are pinch spheres; larger ones need two hands.
                    family = sizeM < SpherePinchPalmBoundaryMeters
                        ? GameFamily.SpherePinch
                        : GameFamily.SpherePalm;
                    break;

                case ShapeKind.ProlateSpheroid:
                case ShapeKind.OblateSpheroid:
                    // Spheroids always map to the spheroid family.
                    family = GameFamily.Spheroid;
                    break;

                case ShapeKind.Hemisphere:
                case ShapeKind.DomedBowl:
                    // The test is strict less-than, so a blended size of exactly 0.155 m already
                    // maps to HemisphereHand.
                    family = sizeM < DomePinchHandBoundaryMeters
                        ? GameFamily.HemispherePinch
                        : GameFamily.HemisphereHand;
                    break;

                default:
                    // Unknown, including an Unknown trace with no valid object, yields None, which
                    // Rank turns into an empty list.
                    family = GameFamily.None;
                    break;
            }

            // Real-object override: a physically large object forces the
            // two-hand family when its shape is compatible.
            if (obj.IsValid)
            {
                // Blending can keep a large object's size under a boundary, so this checks the raw
                // largest dimension. Example: a 60 mm trace with a 90 mm object blends to about 68
                // mm (SpherePinch), but 0.09 ≥ 0.085 promotes it to SpherePalm. Overrides only
                // move pinch to two-hand, never back.
                float objMax = obj.MaxDimension;
                if (family == GameFamily.SpherePinch && objMax >= SpherePinchPalmBoundaryMeters)
                    family = GameFamily.SpherePalm;
                if (family == GameFamily.HemispherePinch && objMax >= DomePinchHandBoundaryMeters)
                    family = GameFamily.HemisphereHand;
            }
        }

        // Use the traced gesture diameter, blended toward the real object's
        // physical size when one is available.
        public static float PhysicalSizeMeters(ShapeSignature shape, RealObjectProfile obj)
        {
            // An unusable trace contributes a neutral 0.1 m instead of its diameter.
            float size = shape.IsUsable ? shape.DiameterMeters : 0.1f;
            if (obj.IsValid)
            {
                // Use the real object's largest dimension as the primary signal.
                float objSize = obj.MaxDimension;
                // The object's weight grows linearly to 0.75 at 0.25 m and stays there, so the
                // trace always keeps a quarter of the say. Example: an 80 mm trace with a 0.5 m
                // object gives 0.08 + 0.75 × 0.42 = 0.395 m; a 0.1 m object gives blend 0.3 and
                // about 0.086 m.
                float blend = Mathf.Clamp01(objSize / 0.25f) * 0.75f;
                size = Mathf.Lerp(size, objSize, blend);
            }
            // The result is held between 15 mm and 0.6 m before any boundary test.
            return Mathf.Clamp(size, 0.015f, 0.6f);
        }

        // ------------------------------------------------------------------
        private static float FamilyMedianMm(GameFamily family)
        {
            // Millimetre centre points are used only by Rank's low-confidence penalty; an unlisted
            // family falls back to 100.
            switch (family)
            {
                case GameFamily.SpherePinch:     return 55f;
                case GameFamily.SpherePalm:      return 135f;
                case GameFamily.Spheroid:        return 155f;
                case GameFamily.HemispherePinch: return 100f;
                case GameFamily.HemisphereHand:  return 240f;
                default:                         return 100f;
            }
        }

        private static string BuildReason(ShapeSignature shape, RealObjectProfile obj,
                                          GameDefinition game, float size)
        {
            // An object-based reason takes priority over the gesture, and size is the blended
            // metre value shown as whole millimetres.
            if (obj.IsValid)
            {
                return string.Format("{0} ({1:0} mm) -> {2}", obj.Label, size * 1000f, game.Title);
            }
            if (shape.IsUsable)
            {
                return string.Format("{0} gesture ({1:0} mm) -> {2}",
                    shape.Kind.ToDisplayName(), size * 1000f, game.Title);
            }
            return "Selected " + game.Title;
        }

        private static uint Hash(string slug, int seed)
        {
            // FNV-1a-style hash over the slug's UTF-16 chars, with the seed XORed into the offset
            // basis so each seed orders ties differently; uint multiplication wraps silently.
            uint h = 0x811C9DC5u ^ (uint)seed;
            for (int i = 0; i < slug.Length; i++)
            {
                h ^= slug[i];
                h *= 16777619u;
            }
            return h;
        }
    }
}
