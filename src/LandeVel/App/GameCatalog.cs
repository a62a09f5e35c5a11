/*
 * Holds a fixed, in-memory table of fifty game definitions and answers lookups against it. The
 * list is built lazily: the first read of All runs Build, which makes fifty Add calls in a fixed
 * order. Each Add derives the family from the chapter string through FamilyForChapter and appends
 * one GameDefinition. ByFamily and BySlug scan that list. Rig types come from a second, separate
 * slug-to-Type dictionary that the static constructor fills, so GetRigType never depends on Build
 * having run. A new game therefore needs both an Add call in Build and a matching key in
 * RigTypeMap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Canonical registry of all 50 Chapter 4 games, with their rig types, family,
    /// shape, difficulty, size data, and real-object keyword hints.
    /// </summary>
    public static class GameCatalog
    {
        /// <summary>
        /// Build passes this value as the list's initial capacity. The five blocks of ten Add
        /// calls match it, and only AppBootstrap's catalogue check compares the final count with
        /// it, so it has to be kept in step by hand when entries are added or removed.
        /// </summary>
        public const int ExpectedGameCount = 50;

        /// <summary>
        /// Stays null until the first read of All, which fills it once through Build. Every lookup
        /// in this class reads through All rather than this field, so whichever lookup runs first
        /// triggers the build.
        /// </summary>
        static List<GameDefinition> _games;
        /// <summary>
        /// Entries come back in the order Build adds them: the ten 4.1A games, then 4.1B, 4.2, 4.3A
        /// and 4.3B. Callers that show lists in catalogue order rely on that sequence.
        /// </summary>
        public static IReadOnlyList<GameDefinition> All
        {
            get
            {
                // The null check makes Build run only on the first read. Later reads return the
                // same list instance, so every caller sees one shared set of GameDefinition
                // objects.
                if (_games == null) Build();
                return _games;
            }
        }

        // slug -> rig Type mapping (set up in the static constructor)
        static readonly Dictionary<string, Type> RigTypeMap;

        /// <summary>
        /// Returns a fresh list on every call, so a caller may sort or trim it without touching the
        /// catalogue. A family with no entries gives an empty list rather than null. For example,
        /// SpherePalm yields ten games, from atlas_defense through gyro_sphere_mech, in Build
        /// order.
        /// </summary>
        public static List<GameDefinition> ByFamily(GameFamily family)
        {
            var list = new List<GameDefinition>();
            // Filters on Family, which Add derived from the chapter string, not on Shape. A
            // Hemisphere and a DomedBowl game therefore land in the same family when they share a
            // chapter.
            foreach (var g in All) if (g.Family == family) list.Add(g);
            return list;
        }

        /// <summary>
        /// Linear search over all fifty entries. It is cheap at this size, and it means the slug
        /// uniqueness is never checked.
        /// </summary>
        public static GameDefinition BySlug(string slug)
        {
            // Null or empty input returns null before All is read, so this case never triggers the
            // build.
            if (string.IsNullOrEmpty(slug)) return null;
            // The match ignores case, so "Socket_Trackball" finds socket_trackball. If two entries
            // shared a slug, the first one added would always win.
            foreach (var g in All)
                if (string.Equals(g.Slug, slug, StringComparison.OrdinalIgnoreCase)) return g;
            // Unknown slugs give null rather than an exception, so callers must check the result
            // before using it.
            return null;
        }

        /// <summary>
        /// Maps a chapter string to a family by testing substrings in a fixed order. The input must
        /// not be null, because calling Contains on a null string throws NullReferenceException.
        /// </summary>
        public static GameFamily FamilyForChapter(string chapter)
        {
            // Tests run top to bottom and the first hit wins. For "4_3b_hemispheres_hand_scale",
            // the 4_1a, 4_1b, 4_2 and 4_3a tests all fail and the 4_3b test returns
            // HemisphereHand.
            if (chapter.Contains("4_1a")) return GameFamily.SpherePinch;
            if (chapter.Contains("4_1b")) return GameFamily.SpherePalm;
            if (chapter.Contains("4_2"))  return GameFamily.Spheroid;
            if (chapter.Contains("4_3a")) return GameFamily.HemispherePinch;
            if (chapter.Contains("4_3b")) return GameFamily.HemisphereHand;
            // Any string that matches none of the five markers, such as "5_1_cubes", falls back
            // silently to SpherePinch instead of failing.
            return GameFamily.SpherePinch;
        }

        /// <summary>
        /// Fills _games with every entry. It is only reached from All while _games is null. Add
        /// writes into the list this method creates, so the allocation must come before the first
        /// Add.
        /// </summary>
        static void Build()
        {
            // Sizing the list at fifty avoids regrowth while the fifty Add calls run. The capacity
            // does not limit the count: a fifty-first Add would simply grow the list.
            _games = new List<GameDefinition>(ExpectedGameCount);

            // ------------------------------------------------------------------
            // 4.1A — True Spheres: Pinch
            // ------------------------------------------------------------------
            Add("socket_trackball", "Socket Trackball",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 55f, 30f, 80f,
                "DalroLin.C4_1A.SocketTrackball.SocketTrackballRig", MiniGameObjective.Spin,
                "Pinch and roll the marble in its socket. Build angular speed for 12 seconds.",
                new Color32(238, 232, 214, 255), new Color32(64, 164, 255, 255), 1,
                "ball", "sphere", "trackball");

            // Each call passes, in this order: slug, title, chapter slug, shape, nominal, minimum
            // and maximum size in millimetres, rig type name, objective, instruction text, primary
            // and accent colours, difficulty, and then any number of real-object keywords.
            Add("clam_pearl_guard", "Clam Pearl Guard",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 60f, 35f, 85f,
                "DalroLin.Chapter4.ClamPearlGuard.ClamPearlGuardRig", MiniGameObjective.Defend,
                "Cup your palm over the pearl when the barracuda telegraphs. Keep the pearl intact.",
                new Color32(250, 244, 232, 255), new Color32(255, 92, 122, 255), 2,
                "pearl", "ball", "shell");

            // The keyword list is a params array, so its length varies per entry. This one has two
            // keywords, while clam_pearl_guard above has three.
            Add("bernoulli_levitator", "Bernoulli Levitator",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 45f, 25f, 70f,
                "DalroLin.Chapter4.BernoulliLevitator.BernoulliLevitatorRig", MiniGameObjective.Balance,
                "Pinch the air valve to hold the pearl in the air column without touching the nozzle.",
                new Color32(208, 236, 255, 255), new Color32(63, 224, 255, 255), 2,
                "ball", "sphere");

            Add("micro_planet_scanner", "Micro-Planet Scanner",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 60f, 35f, 85f,
                "DalroLin.Chapter4.MicroPlanetScanner.MicroPlanetScannerRig", MiniGameObjective.Aim,
                "Point your fingertip across the globe and sweep the scanner over the glowing latitude bands.",
                new Color32(82, 124, 210, 255), new Color32(92, 240, 209, 255), 2,
                "globe", "ball");

            Add("cage_pinball", "Cage Pinball",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 55f, 30f, 80f,
                "DalroLin.Chapter4.CagePinball.CagePinballRig", MiniGameObjective.Spin,
                "Flick the marble inside the wire cage. Keep it bouncing off the bumpers.",
                new Color32(255, 210, 107, 255), new Color32(255, 81, 129, 255), 2,
                "ball", "sphere");

            Add("ocular_turret", "Ocular Turret",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 50f, 30f, 75f,
                "DalroLin.Chapter4.OcularTurret.OcularTurretRig", MiniGameObjective.Aim,
                "Roll the eyeball to aim the gaze beam at each gargoyle before it wakes.",
                new Color32(226, 238, 244, 255), new Color32(255, 121, 64, 255), 1,
                "eyeball", "ball");

            // Sizes follow the shape min ≤ nominal ≤ max. Here that is 22 ≤ 40 ≤ 60, the smallest
            // nominal in the 4.1A block. Add stores the three numbers as given and never checks
            // that ordering.
            Add("fusion_core_stabilizer", "Fusion Core Stabilizer",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 40f, 22f, 60f,
                "DalroLin.Chapter4.FusionCoreStabilizer.FusionCoreStabilizerRig", MiniGameObjective.Balance,
                "Hold both palms at the containment radius to keep the plasma core stable.",
                new Color32(255, 148, 94, 255), new Color32(255, 238, 128, 255), 3,
                "plasma", "ball");

            Add("scarab_canyon", "Scarab Canyon",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 55f, 30f, 80f,
                "DalroLin.Chapter4.ScarabCanyon.ScarabCanyonRig", MiniGameObjective.Race,
                "Tilt your palm to roll the scarab's boulder through the canyon without falling.",
                new Color32(215, 166, 87, 255), new Color32(111, 197, 108, 255), 2,
                "boulder", "ball");

            Add("chrono_sphere_scrub", "Chrono Sphere Scrub",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 60f, 35f, 85f,
                "DalroLin.Chapter4.ChronoSphereScrub.ChronoSphereScrubRig", MiniGameObjective.Spin,
                "Twist the chronosphere to scrub time forward and backward and hit the resonance band.",
                new Color32(173, 139, 255, 255), new Color32(108, 234, 255, 255), 2,
                "chrono", "ball");

            // Difficulty values in the catalogue run from 1 to 3. Add stores whatever integer it
            // receives without clamping.
            Add("electron_deflector", "Electron Deflector",
                "4_1a_true_spheres_pinch_scale", ShapeKind.TrueSphere, 45f, 25f, 70f,
                "DalroLin.Chapter4.ElectronDeflector.ElectronDeflectorRig", MiniGameObjective.Defend,
                "Rotate the nucleus to deflect incoming electrons with the magnetic pole bands.",
                new Color32(95, 235, 195, 255), new Color32(255, 255, 255, 255), 3,
                "atom", "ball");

            // ------------------------------------------------------------------
            // 4.1B — True Spheres: Palm
            // ------------------------------------------------------------------
            Add("atlas_defense", "Atlas Defense",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 130f, 90f, 170f,
                "DalroLin.Chapter4.AtlasDefense.AtlasDefenseRig", MiniGameObjective.Defend,
                "Rotate the globe so the orbital shield intercepts every incoming missile.",
                new Color32(61, 116, 181, 255), new Color32(255, 97, 78, 255), 2,
                "globe", "ball", "world");

            // Every entry in this block passes the same 4_1b chapter string, which is what makes
            // FamilyForChapter assign SpherePalm to all ten.
            Add("pulse_core_reactor", "Pulse Core Reactor",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 120f, 90f, 165f,
                "DalroLin.Chapter4.PulseCoreReactor.PulseCoreReactorRig", MiniGameObjective.Steady,
                "Hold both palms at the resonance distance while the core cycles through frequencies.",
                new Color32(255, 95, 181, 255), new Color32(112, 238, 255, 255), 3,
                "reactor", "ball");

            Add("katamari_harvest", "Katamari Harvest",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 150f, 100f, 190f,
                "DalroLin.Chapter4.KatamariHarvest.KatamariHarvestRig", MiniGameObjective.Collect,
                "Roll the sticky star ball across the tray to pick up every glowing object.",
                new Color32(255, 192, 77, 255), new Color32(255, 108, 193, 255), 1,
                "ball", "sphere");

            Add("mystic_seer", "Mystic Seer",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 120f, 90f, 160f,
                "DalroLin.Chapter4.MysticSeer.MysticSeerRig", MiniGameObjective.Steady,
                "Hold your palm above the crystal and keep it still while the omen resolves.",
                new Color32(167, 108, 255, 255), new Color32(255, 103, 190, 255), 1,
                "crystal", "orb", "ball");

            Add("equatorial_particle_ring", "Equatorial Particle Ring",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 135f, 95f, 175f,
                "DalroLin.Chapter4.EquatorialParticleRing.EquatorialParticleRingRig", MiniGameObjective.Spin,
                "Tilt your palm to spin the equatorial accelerator ring and trap the particle stream.",
                new Color32(84, 119, 255, 255), new Color32(255, 220, 98, 255), 2,
                "globe", "ring", "ball");

            // The rig class name, VolcanoRig, does not echo the slug. RigTypeName keeps this
            // string as written, while GetRigType reads RigTypeMap instead, so a renamed rig has
            // to be changed in both places.
            Add("geyser_venting", "Geyser Venting",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 150f, 100f, 190f,
                "DalroLin.Chapter4.GeyserVenting.VolcanoRig", MiniGameObjective.Pour,
                "Press both palms on the pressure sphere to vent the geyser before it ruptures.",
                new Color32(255, 119, 67, 255), new Color32(255, 227, 128, 255), 2,
                "volcano", "sphere");

            Add("trench_run_globe", "Trench Run Globe",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 140f, 95f, 180f,
                "DalroLin.Chapter4.TrenchRunGlobe.StationRig", MiniGameObjective.Race,
                "Roll the miniature globe along the trench course and thread the checkpoints.",
                new Color32(81, 177, 255, 255), new Color32(255, 96, 96, 255), 2,
                "globe", "ball");

            Add("containment_dribble", "Containment Dribble",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 130f, 90f, 170f,
                "DalroLin.Chapter4.ContainmentDribble.ShaftRig", MiniGameObjective.Catch,
                "Bounce the foam ball above the containment shaft and catch it before it drops.",
                new Color32(103, 231, 255, 255), new Color32(255, 144, 88, 255), 2,
                "ball", "sphere");

            Add("bio_sphere_terraformer", "Bio-Sphere Terraformer",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 140f, 95f, 180f,
                "DalroLin.Chapter4.BioSphereTerraformer.TerraformRig", MiniGameObjective.Collect,
                "Twist the stem and tap the sphere to seed each climate band before the season ends.",
                new Color32(85, 201, 113, 255), new Color32(255, 210, 102, 255), 2,
                "sphere", "planet", "ball");

            Add("gyro_sphere_mech", "Gyro-Sphere Mech",
                "4_1b_true_spheres_palm_scale", ShapeKind.TrueSphere, 150f, 100f, 190f,
                "DalroLin.Chapter4.GyroSphereMech.DomeRig", MiniGameObjective.Balance,
                "Grip both palms on the gyro sphere and keep the cockpit level while the flywheel spools.",
                new Color32(156, 170, 201, 255), new Color32(84, 221, 255, 255), 3,
                "gyro", "sphere");

            // ------------------------------------------------------------------
            // 4.2 — Prolate & Oblate Spheroids
            // ------------------------------------------------------------------
            Add("sub_surface_hovercraft", "Sub-Surface Hovercraft",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.OblateSpheroid, 150f, 100f, 220f,
                "DalroLin.Chapter4.SubSurfaceHovercraft.HovercraftRig", MiniGameObjective.Race,
                "Skim the oblate craft over the tabletop air cushion and thread the gates.",
                new Color32(104, 204, 227, 255), new Color32(255, 205, 91, 255), 2,
                "hovercraft", "stone");

            // Shape is chosen per entry and is independent of family. The Spheroid family mixes
            // ProlateSpheroid entries like this one with OblateSpheroid entries, so code needing
            // one axis type must filter on Shape as well as Family.
            Add("weeble_sumo", "Weeble Sumo",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.ProlateSpheroid, 140f, 90f, 200f,
                "DalroLin.Chapter4.WeebleSumo.WeebleRig", MiniGameObjective.Balance,
                "Flick the prolate weeble and keep it inside the dohyo ring while it self-rights.",
                new Color32(224, 71, 71, 255), new Color32(255, 209, 92, 255), 1,
                "weeble", "egg");

            Add("worry_stone_spirit", "Worry-Stone Spirit",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.OblateSpheroid, 90f, 55f, 140f,
                "DalroLin.Chapter4.WorryStoneSpirit.StoneRig", MiniGameObjective.Steady,
                "Rub your thumb across the flat pebble in a steady rhythm to wake the spirit.",
                new Color32(119, 139, 145, 255), new Color32(101, 255, 190, 255), 1,
                "stone", "pebble");

            Add("scarab_buckler", "Scarab Buckler",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.OblateSpheroid, 220f, 140f, 300f,
                "DalroLin.Chapter4.ScarabBuckler.BucklerRig", MiniGameObjective.Defend,
                "Hold the oblate carapace shield in front of the incoming fire and deflect each volley.",
                new Color32(203, 157, 79, 255), new Color32(106, 226, 142, 255), 2,
                "shield", "stone");

            Add("bobsled_chute", "Bobsled Chute",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.ProlateSpheroid, 160f, 110f, 240f,
                "DalroLin.Chapter4.BobsledChute.BobsledRig", MiniGameObjective.Race,
                "Steer the prolate bobsled through the banked chute and brake at the finish.",
                new Color32(67, 214, 151, 255), new Color32(255, 104, 71, 255), 2,
                "bobsled", "egg");

            Add("vortex_wobbler", "Vortex Wobbler",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.ProlateSpheroid, 130f, 85f, 190f,
                "DalroLin.Chapter4.VortexWobbler.VortexRig", MiniGameObjective.Spin,
                "Spin the wobbler on its rim and keep the precession inside the target circle.",
                new Color32(149, 112, 255, 255), new Color32(255, 220, 102, 255), 3,
                "top", "egg");

            Add("elliptical_orbit", "Elliptical Orbit",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.ProlateSpheroid, 170f, 120f, 250f,
                "DalroLin.Chapter4.EllipticalOrbit.CoreRig", MiniGameObjective.Aim,
                "Tilt the dual-foci orbit to sling the satellite through each target ring.",
                new Color32(112, 153, 255, 255), new Color32(255, 186, 88, 255), 3,
                "orbit", "egg");

            // Spheroid sizes span a wider range than the sphere blocks. For trilobite_march the
            // band is 120–240 mm around a 170 mm nominal.
            Add("trilobite_march", "Trilobite March",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.OblateSpheroid, 170f, 120f, 240f,
                "DalroLin.Chapter4.TrilobiteMarch.TrilobiteRig", MiniGameObjective.Race,
                "Pat the segmented trilobite forward and keep its march in rhythm across the shelf.",
                new Color32(183, 161, 115, 255), new Color32(97, 219, 155, 255), 2,
                "trilobite", "stone");

            Add("phantom_stone_skipper", "Phantom Stone Skipper",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.OblateSpheroid, 100f, 65f, 160f,
                "DalroLin.Chapter4.PhantomStoneSkipper.SkipRig", MiniGameObjective.Catch,
                "Flick the flat stone across the water and keep it skipping for as long as possible.",
                new Color32(126, 189, 255, 255), new Color32(209, 245, 255, 255), 1,
                "stone", "pebble");

            Add("paddlewheel_pod", "Paddlewheel Pod",
                "4_2_prolate_and_oblate_spheroids", ShapeKind.ProlateSpheroid, 190f, 130f, 270f,
                "DalroLin.Chapter4.PaddlewheelPod.PodRig", MiniGameObjective.Spin,
                "Turn the twin paddlewheels with your palms and drive the pod across the basin.",
                new Color32(116, 223, 199, 255), new Color32(255, 195, 96, 255), 2,
                "pod", "egg");

            // ------------------------------------------------------------------
            // 4.3A — Domes & Bowls: Pinch
            // ------------------------------------------------------------------
            Add("phantom_shell_game", "Phantom Shell Game",
                "4_3a_hemispheres_pinch_scale", ShapeKind.Hemisphere, 90f, 55f, 130f,
                "DalroLin.Chapter4.PhantomShellGame.ShellRig", MiniGameObjective.Collect,
                "Lift the shells and follow the ruby pearl through the shuffle.",
                new Color32(189, 137, 79, 255), new Color32(255, 74, 110, 255), 1,
                "shell", "bowl");

            // DomedBowl and Hemisphere entries share the 4.3A chapter and so the same
            // HemispherePinch family. The shape only affects what is stored on the definition.
            Add("micro_wok_toss", "Micro-Wok Toss",
                "4_3a_hemispheres_pinch_scale", ShapeKind.DomedBowl, 110f, 70f, 150f,
                "DalroLin.Chapter4.MicroWokToss.WokRig", MiniGameObjective.Catch,
                "Flick the tiny wok to toss the jade bead and catch it in the centre.",
                new Color32(108, 116, 128, 255), new Color32(107, 227, 148, 255), 2,
                "wok", "bowl", "pan");

            Add("snapping_turtle_bunker", "Snapping Turtle Bunker",
                "4_3a_hemispheres_pinch_scale", ShapeKind.Hemisphere, 100f, 65f, 140f,
                "DalroLin.Chapter4.SnappingTurtleBunker.TurtleRig", MiniGameObjective.Defend,
                "Snap the domed shell shut before each incoming wave reaches the turtle.",
                new Color32(165, 195, 137, 255), new Color32(255, 202, 92, 255), 2,
                "turtle", "shell", "dome");

            Add("deep_space_dish", "Deep-Space Dish",
                "4_3a_hemispheres_pinch_scale", ShapeKind.DomedBowl, 120f, 75f, 160f,
                "DalroLin.Chapter4.DeepSpaceDish.DishRig", MiniGameObjective.Aim,
                "Tilt the parabolic dish and track the pulsar across the sky.",
                new Color32(206, 224, 255, 255), new Color32(127, 136, 255, 255), 2,
                "dish", "bowl", "satellite");

            Add("bey_cap_clash", "Bey-Cap Clash",
                "4_3a_hemispheres_pinch_scale", ShapeKind.Hemisphere, 85f, 55f, 125f,
                "DalroLin.Chapter4.BeyCapClash.CapRig", MiniGameObjective.Spin,
                "Launch the battle cap into the dome arena and out-spin the rival.",
                new Color32(255, 118, 90, 255), new Color32(255, 226, 110, 255), 2,
                "cap", "top", "dome");

            Add("tardigrade_pond", "Tardigrade Pond",
                "4_3a_hemispheres_pinch_scale", ShapeKind.DomedBowl, 100f, 65f, 140f,
                "DalroLin.Chapter4.TardigradePond.PondRig", MiniGameObjective.Steady,
                "Keep the droplet pond calm while the tardigrades graze.",
                new Color32(119, 206, 255, 255), new Color32(126, 255, 197, 255), 1,
                "pond", "bowl");

            Add("paratrooper_basket", "Paratrooper Basket",
                "4_3a_hemispheres_pinch_scale", ShapeKind.DomedBowl, 110f, 70f, 150f,
                "DalroLin.Chapter4.ParatrooperBasket.BasketRig", MiniGameObjective.Catch,
                "Tilt the parachute basket to catch every descending trooper.",
                new Color32(230, 196, 124, 255), new Color32(126, 213, 255, 255), 2,
                "basket", "bowl");

            Add("micro_mortar_alchemist", "Micro-Mortar Alchemist",
                "4_3a_hemispheres_pinch_scale", ShapeKind.DomedBowl, 95f, 60f, 135f,
                "DalroLin.Chapter4.MicroMortarAlchemist.MortarRig", MiniGameObjective.Pour,
                "Grind the pestle and pour the glowing dose into the mortar without spilling.",
                new Color32(150, 141, 128, 255), new Color32(171, 255, 122, 255), 3,
                "mortar", "bowl");

            Add("limpet_suction", "Limpet Suction",
                "4_3a_hemispheres_pinch_scale", ShapeKind.Hemisphere, 75f, 45f, 110f,
                "DalroLin.Chapter4.LimpetSuction.LimpetRig", MiniGameObjective.Balance,
                "Press the limpet onto the reef and hold suction against the current.",
                new Color32(211, 193, 160, 255), new Color32(96, 225, 196, 255), 1,
                "limpet", "shell", "dome");

            // This is the last entry with the 4_3a chapter string. Everything after it resolves to
            // HemisphereHand.
            Add("temple_bell", "Temple Bell",
                "4_3a_hemispheres_pinch_scale", ShapeKind.Hemisphere, 95f, 60f, 135f,
                "DalroLin.Chapter4.TempleBell.BellRig", MiniGameObjective.Spin,
                "Swing the bronze bell with your mallet and hold the resonant tone.",
                new Color32(207, 162, 87, 255), new Color32(255, 231, 170, 255), 1,
                "bell", "dome");

            // ------------------------------------------------------------------
            // 4.3B — Domes & Bowls: Hand
            // ------------------------------------------------------------------
            Add("galaxy_cauldron", "Galaxy Cauldron",
                "4_3b_hemispheres_hand_scale", ShapeKind.DomedBowl, 240f, 170f, 320f,
                "DalroLin.Chapter4.GalaxyCauldron.CauldronRig", MiniGameObjective.Stir,
                "Stir the cosmic broth along the rim until the vortex core ignites.",
                new Color32(120, 112, 196, 255), new Color32(255, 139, 215, 255), 2,
                "cauldron", "bowl", "pot");

            // As with galaxy_cauldron above, this entry uses the Stir objective. In the catalogue,
            // Stir appears only in this hand-scale bowl block.
            Add("singing_bowl_sanctuary", "Singing Bowl Sanctuary",
                "4_3b_hemispheres_hand_scale", ShapeKind.DomedBowl, 230f, 160f, 310f,
                "DalroLin.Chapter4.SingingBowlSanctuary.SingingBowlRig", MiniGameObjective.Stir,
                "Trace the mallet around the rim and grow the acoustic wave through the sanctuary.",
                new Color32(204, 174, 112, 255), new Color32(142, 237, 255, 255), 2,
                "bowl", "cauldron");

            Add("fingerboard_bowl", "Fingerboard Bowl",
                "4_3b_hemispheres_hand_scale", ShapeKind.DomedBowl, 220f, 150f, 300f,
                "DalroLin.Chapter4.FingerboardBowl.SkateRig", MiniGameObjective.Race,
                "Carve the deep bowl with two fingers and land the skater's line.",
                new Color32(142, 158, 187, 255), new Color32(255, 128, 92, 255), 2,
                "bowl", "skate");

            Add("observatory_dome", "Observatory Dome",
                "4_3b_hemispheres_hand_scale", ShapeKind.Hemisphere, 260f, 180f, 340f,
                "DalroLin.Chapter4.ObservatoryDome.ObservatoryRig", MiniGameObjective.Aim,
                "Rotate the dome and open the slit to track each target across the night sky.",
                new Color32(142, 160, 204, 255), new Color32(255, 232, 142, 255), 3,
                "dome", "observatory");

            Add("medusa_jellyfish", "Medusa Jellyfish",
                "4_3b_hemispheres_hand_scale", ShapeKind.Hemisphere, 210f, 150f, 290f,
                "DalroLin.Chapter4.MedusaJellyfish.JellyRig", MiniGameObjective.Balance,
                "Compress the bell with both palms and jet upward without hitting the trench walls.",
                new Color32(106, 221, 239, 255), new Color32(255, 126, 220, 255), 2,
                "jellyfish", "dome");

            Add("kraken_broth", "Kraken Broth",
                "4_3b_hemispheres_hand_scale", ShapeKind.DomedBowl, 250f, 175f, 330f,
                "DalroLin.Chapter4.KrakenBroth.KrakenRig", MiniGameObjective.Stir,
                "Drum the sea basin in quadrants and keep the kraken's tentacles in their sectors.",
                new Color32(83, 168, 178, 255), new Color32(173, 113, 255, 255), 3,
                "kraken", "bowl", "pot");

            Add("foghorn_buoy", "Foghorn Buoy",
                "4_3b_hemispheres_hand_scale", ShapeKind.Hemisphere, 220f, 150f, 300f,
                "DalroLin.Chapter4.FoghornBuoy.FoghornRig", MiniGameObjective.Balance,
                "Lean the buoy against the ocean swell and sound the foghorn at each crest.",
                new Color32(232, 118, 84, 255), new Color32(255, 228, 132, 255), 2,
                "buoy", "dome");

            // Has the largest sizes in the catalogue: a 300 mm nominal inside a 210–400 mm band.
            Add("arecibo_reflector", "Arecibo Reflector",
                "4_3b_hemispheres_hand_scale", ShapeKind.DomedBowl, 300f, 210f, 400f,
                "DalroLin.Chapter4.AreciboReflector.AreciboRig", MiniGameObjective.Aim,
                "Sweep the giant dish receiver across the sky and lock each radio burst.",
                new Color32(196, 213, 224, 255), new Color32(116, 255, 200, 255), 3,
                "dish", "bowl");

            Add("tortoise_bastion", "Tortoise Bastion",
                "4_3b_hemispheres_hand_scale", ShapeKind.Hemisphere, 280f, 190f, 360f,
                "DalroLin.Chapter4.TortoiseBastion.TortoiseRig", MiniGameObjective.Defend,
                "Angle the vaulted shell to deflect incoming projectiles and protect the fortress.",
                new Color32(149, 173, 121, 255), new Color32(255, 203, 112, 255), 3,
                "shell", "tortoise", "dome");

            // The fiftieth and last Add, which brings the count to ExpectedGameCount.
            Add("buckler_deflector", "Buckler Deflector",
                "4_3b_hemispheres_hand_scale", ShapeKind.DomedBowl, 200f, 140f, 280f,
                "DalroLin.Chapter4.BucklerDeflector.BucklerRig", MiniGameObjective.Defend,
                "Catch fireballs in the concave buckler and release the stored beam at the right moment.",
                new Color32(215, 181, 120, 255), new Color32(255, 107, 74, 255), 2,
                "shield", "bowl", "buckler");
        }

        /// <summary>
        /// Turns one row of positional arguments into a GameDefinition and appends it to _games. It
        /// only works while Build is running, because _games must already be allocated.
        /// </summary>
        static void Add(
            string slug, string title, string chapter,
            ShapeKind shape, float nominalMm, float minMm, float maxMm,
            string rigType, MiniGameObjective objective, string instruction,
            Color primary, Color accent, int difficulty,
            params string[] objectKeywords)
        {
            // Family is never passed in directly. It comes from the chapter string, so a typo in
            // the chapter would quietly give SpherePinch through FamilyForChapter's fallback.
            var family = FamilyForChapter(chapter);
            // The Color32 arguments convert implicitly to Unity Color, dividing each channel by
            // 255: 255 becomes 1.0 and 64 becomes about 0.251. The null-coalescing keyword line
            // only matters if a caller passes an explicit null array; omitting the keywords
            // already yields an empty params array.
            var g = new GameDefinition
            {
                Slug = slug,
                Title = title,
                ChapterSlug = chapter,
                Family = family,
                Shape = shape,
                NominalSizeMm = nominalMm,
                MinSizeMm = minMm,
                MaxSizeMm = maxMm,
                RigTypeName = rigType,
                Objective = objective,
                Instruction = instruction,
                Primary = primary,
                Accent = accent,
                Difficulty = difficulty,
                RealObjectKeywords = objectKeywords ?? new string[0],
            };
            // Appends in call order, which fixes the order that All, ByFamily and BySlug see.
            _games.Add(g);
        }

        /// <summary>Resolve a game slug to its rig System.Type. Returns null if unknown.</summary>
        public static Type GetRigType(string slug)
        {
            // The guard is needed because Dictionary.TryGetValue throws ArgumentNullException for
            // a null key. Empty strings are rejected here as well, before the lookup.
            if (string.IsNullOrEmpty(slug)) return null;
            // The dictionary uses the default ordinal, case-sensitive comparer, unlike BySlug.
            // "Socket_Trackball" therefore returns null here even though BySlug finds it. This
            // lookup also never reads All, so it does not trigger Build.
            if (!RigTypeMap.TryGetValue(slug, out var type)) return null;
            return type;
        }

        /// <summary>Accent color for gallery chrome, by family.</summary>
        public static Color FamilyColor(GameFamily family)
        {
            // Every defined family returns a fixed opaque Color32, with alpha 255, converted to
            // Color.
            switch (family)
            {
                case GameFamily.SpherePinch:       return new Color32(81, 196, 255, 255);
                case GameFamily.SpherePalm:        return new Color32(123, 148, 255, 255);
                case GameFamily.Spheroid:          return new Color32(162, 134, 255, 255);
                case GameFamily.HemispherePinch:   return new Color32(255, 185, 84, 255);
                case GameFamily.HemisphereHand:    return new Color32(255, 116, 148, 255);
                // Values outside the five named members, such as a cast integer, fall through to
                // white instead of throwing.
                default:                           return Color.white;
            }
        }

        /// <summary>Human-readable family label.</summary>
        public static string FamilyTitle(GameFamily family)
        {
            // Gives the display label for a family. Each of the five named families returns a
            // fixed string.
            switch (family)
            {
                case GameFamily.SpherePinch:       return "True Spheres / Pinch";
                case GameFamily.SpherePalm:        return "True Spheres / Palm";
                case GameFamily.Spheroid:          return "Prolate & Oblate";
                case GameFamily.HemispherePinch:   return "Domes & Bowls / Pinch";
                case GameFamily.HemisphereHand:    return "Domes & Bowls / Hand";
                // Undefined values fall back to Enum.ToString, which returns the member name or,
                // for an unnamed value, its number as text.
                default:                           return family.ToString();
            }
        }

        // Static constructor to set up the rig type map
        static GameCatalog()
        {
            // The static constructor runs once, before any static member of the class is first
            // used, so RigTypeMap is always ready when GetRigType is called. Each typeof is bound
            // at compile time, so every listed rig class must exist in the build. Keys must match
            // Build's slugs exactly, including lowercase. A slug with no key here gets null from
            // GetRigType, even if BySlug finds it.
            RigTypeMap = new Dictionary<string, Type>
            {
                { "socket_trackball", typeof(DalroLin.C4_1A.SocketTrackball.SocketTrackballRig) },
                { "clam_pearl_guard", typeof(DalroLin.Chapter4.ClamPearlGuard.ClamPearlGuardRig) },
                { "bernoulli_levitator", typeof(DalroLin.Chapter4.BernoulliLevitator.BernoulliLevitatorRig) },
                { "micro_planet_scanner", typeof(DalroLin.Chapter4.MicroPlanetScanner.MicroPlanetScannerRig) },
                { "cage_pinball", typeof(DalroLin.Chapter4.CagePinball.CagePinballRig) },
                { "ocular_turret", typeof(DalroLin.Chapter4.OcularTurret.OcularTurretRig) },
                { "fusion_core_stabilizer", typeof(DalroLin.Chapter4.FusionCoreStabilizer.FusionCoreStabilizerRig) },
                { "scarab_canyon", typeof(DalroLin.Chapter4.ScarabCanyon.ScarabCanyonRig) },
                { "chrono_sphere_scrub", typeof(DalroLin.Chapter4.ChronoSphereScrub.ChronoSphereScrubRig) },
                { "electron_deflector", typeof(DalroLin.Chapter4.ElectronDeflector.ElectronDeflectorRig) },
                { "atlas_defense", typeof(DalroLin.Chapter4.AtlasDefense.AtlasDefenseRig) },
                { "pulse_core_reactor", typeof(DalroLin.Chapter4.PulseCoreReactor.PulseCoreReactorRig) },
                { "katamari_harvest", typeof(DalroLin.Chapter4.KatamariHarvest.KatamariHarvestRig) },
                { "mystic_seer", typeof(DalroLin.Chapter4.MysticSeer.MysticSeerRig) },
                { "equatorial_particle_ring", typeof(DalroLin.Chapter4.EquatorialParticleRing.EquatorialParticleRingRig) },
                { "geyser_venting", typeof(DalroLin.Chapter4.GeyserVenting.VolcanoRig) },
                { "trench_run_globe", typeof(DalroLin.Chapter4.TrenchRunGlobe.StationRig) },
                { "containment_dribble", typeof(DalroLin.Chapter4.ContainmentDribble.ShaftRig) },
                { "bio_sphere_terraformer", typeof(DalroLin.Chapter4.BioSphereTerraformer.TerraformRig) },
                { "gyro_sphere_mech", typeof(DalroLin.Chapter4.GyroSphereMech.DomeRig) },
                { "sub_surface_hovercraft", typeof(DalroLin.Chapter4.SubSurfaceHovercraft.HovercraftRig) },
                { "weeble_sumo", typeof(DalroLin.Chapter4.WeebleSumo.WeebleRig) },
                { "worry_stone_spirit", typeof(DalroLin.Chapter4.WorryStoneSpirit.StoneRig) },
                { "scarab_buckler", typeof(DalroLin.Chapter4.ScarabBuckler.BucklerRig) },
                { "bobsled_chute", typeof(DalroLin.Chapter4.BobsledChute.BobsledRig) },
                { "vortex_wobbler", typeof(DalroLin.Chapter4.VortexWobbler.VortexRig) },
                { "elliptical_orbit", typeof(DalroLin.Chapter4.EllipticalOrbit.CoreRig) },
                { "trilobite_march", typeof(DalroLin.Chapter4.TrilobiteMarch.TrilobiteRig) },
                { "phantom_stone_skipper", typeof(DalroLin.Chapter4.PhantomStoneSkipper.SkipRig) },
                { "paddlewheel_pod", typeof(DalroLin.Chapter4.PaddlewheelPod.PodRig) },
                { "phantom_shell_game", typeof(DalroLin.Chapter4.PhantomShellGame.ShellRig) },
                { "micro_wok_toss", typeof(DalroLin.Chapter4.MicroWokToss.WokRig) },
                { "snapping_turtle_bunker", typeof(DalroLin.Chapter4.SnappingTurtleBunker.TurtleRig) },
                { "deep_space_dish", typeof(DalroLin.Chapter4.DeepSpaceDish.DishRig) },
                { "bey_cap_clash", typeof(DalroLin.Chapter4.BeyCapClash.CapRig) },
                { "tardigrade_pond", typeof(DalroLin.Chapter4.TardigradePond.PondRig) },
                { "paratrooper_basket", typeof(DalroLin.Chapter4.ParatrooperBasket.BasketRig) },
                { "micro_mortar_alchemist", typeof(DalroLin.Chapter4.MicroMortarAlchemist.MortarRig) },
                { "limpet_suction", typeof(DalroLin.Chapter4.LimpetSuction.LimpetRig) },
                { "temple_bell", typeof(DalroLin.Chapter4.TempleBell.BellRig) },
                { "galaxy_cauldron", typeof(DalroLin.Chapter4.GalaxyCauldron.CauldronRig) },
                { "singing_bowl_sanctuary", typeof(DalroLin.Chapter4.SingingBowlSanctuary.SingingBowlRig) },
                { "fingerboard_bowl", typeof(DalroLin.Chapter4.FingerboardBowl.SkateRig) },
                { "observatory_dome", typeof(DalroLin.Chapter4.ObservatoryDome.ObservatoryRig) },
                { "medusa_jellyfish", typeof(DalroLin.Chapter4.MedusaJellyfish.JellyRig) },
                { "kraken_broth", typeof(DalroLin.Chapter4.KrakenBroth.KrakenRig) },
                { "foghorn_buoy", typeof(DalroLin.Chapter4.FoghornBuoy.FoghornRig) },
                { "arecibo_reflector", typeof(DalroLin.Chapter4.AreciboReflector.AreciboRig) },
                { "tortoise_bastion", typeof(DalroLin.Chapter4.TortoiseBastion.TortoiseRig) },
                { "buckler_deflector", typeof(DalroLin.Chapter4.BucklerDeflector.BucklerRig) },
            };
        }
    }
}
