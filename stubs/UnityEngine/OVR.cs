// Stand-in for Meta's OVR SDK (global namespace), not the real thing: there is never a headset,
// a tracked hand or a controller; the components only keep their fields.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public enum TrackingOrigin { EyeLevel, FloorLevel }

    /// <summary>
    /// Always false in this stub, unlike the SDK's OVRManager, which reports whether a headset is
    /// connected.
    /// </summary>
    public static bool isHmdPresent => false;

    public bool enableMixedReality;
    public bool isInsightPassthroughEnabled;
    public TrackingOrigin trackingOriginType = TrackingOrigin.EyeLevel;
}

public class OVRCameraRig : MonoBehaviour
{
    public Transform trackingSpace { get; private set; }
    public Transform centerEyeAnchor { get; private set; }

    /// <summary>Finds or makes the TrackingSpace child and its CenterEyeAnchor.</summary>
    public void EnsureGameObjectIntegrity()
    {
        trackingSpace = Child(transform, "TrackingSpace");
        centerEyeAnchor = Child(trackingSpace, "CenterEyeAnchor");
    }

    static Transform Child(Transform parent, string name)
    {
        var t = parent.Find(name);
        if (t != null) return t;
        t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }
}

public class OVRHand : MonoBehaviour
{
    public enum Hand { None = -1, HandLeft = 0, HandRight = 1 }
    public enum HandFinger { Index = 1 }

#pragma warning disable 0414 // set by the app through reflection
    private Hand HandType = Hand.None;
#pragma warning restore 0414
    Transform _pointerPose;

    /// <summary>
    /// These hand queries return fixed values here (untracked, scale 1, no pinch), unlike the SDK,
    /// which reads live hand data.
    /// </summary>
    public bool IsTracked => false;
    public bool IsDataValid => false;
    public float HandScale => 1f;

    public Transform PointerPose
    {
        get
        {
            if (_pointerPose != null) return _pointerPose;
            _pointerPose = new GameObject("PointerPose").transform;
            _pointerPose.SetParent(transform, false);
            return _pointerPose;
        }
    }

    public bool GetFingerIsPinching(HandFinger finger) => false;
    public float GetFingerPinchStrength(HandFinger finger) => 0f;
}

public static class OVRInput
{
    public enum Button { Two = 2, Start = 0x100, PrimaryIndexTrigger = 0x2000, PrimaryHandTrigger = 0x4000 }
    public enum Axis1D { PrimaryIndexTrigger = 1, PrimaryHandTrigger = 4 }
    public enum Controller { LTouch = 1, RTouch = 2, Active = 0x40000000 }

    /// <summary>
    /// Every query here returns a constant and vibration does nothing, unlike the SDK, which reads
    /// and drives connected controllers.
    /// </summary>
    public static bool IsControllerConnected(Controller controllerMask) => false;
    public static Vector3 GetLocalControllerPosition(Controller controllerType) => Vector3.zero;
    public static Quaternion GetLocalControllerRotation(Controller controllerType) => Quaternion.identity;
    public static bool GetDown(Button virtualMask, Controller controllerMask = Controller.Active) => false;
    public static float Get(Axis1D virtualMask, Controller controllerMask = Controller.Active) => 0f;
    public static void SetControllerVibration(float frequency, float amplitude, Controller controllerMask = Controller.Active) { }
}

public class OVRPassthroughLayer : MonoBehaviour
{
    public bool hidden;
    public bool overridePerLayerColorScaleAndOffset;
}
