/*
 * Shared vocabulary for launching mini-games: enums that name game families, objectives, hands
 * and how a real object or shape was found, plus GameLaunchContext, which bundles a
 * game, a shape, an object profile and a pose. It holds no logic.
 */
using UnityEngine;

namespace LandeVel.App
{
    public enum GameFamily
    {
        SpherePinch,
        SpherePalm,
        Spheroid,
        HemispherePinch,
        HemisphereHand,
        None
    }

    /// <summary>
    /// As a struct it is copied on assignment, and a default instance has an all-zero Rotation,
    /// which is not a valid rotation until it is set.
    /// </summary>
    public struct GameLaunchContext
    {
        public GameDefinition Game;
        public ShapeSignature Shape;
        public RealObjectProfile Object;
        public Vector3 Position;
        public Quaternion Rotation;
        public float SizeMeters;
    }

    public enum HandSide
    {
        Left,
        Right
    }

    public enum MiniGameObjective
    {
        Spin,
        Balance,
        Catch,
        Stir,
        Aim,
        Defend,
        Collect,
        Steady,
        Pour,
        Race
    }

    public enum RealObjectSource
    {
        None,
        SceneVolume,
        ScenePlane,
        SurfaceRaycast,
        HandGesture,
        Manual
    }

    public enum ShapeInteractionMode
    {
        DrawInAir,
        TwoHandScale,
        PlaceOnRealObject
    }
}
