/*
 * Builds the whole scene from code at startup. Early in Awake it parses command-line flags, sets
 * lighting, and chooses between a headset rig with passthrough and a desktop camera. It then
 * creates the audio singletons and wires the input, probe, host and hub services in dependency
 * order. The welcome overlay starts next, and one of the self-test, stress or UI-smoke modes may
 * run on top of it, picked from the flags in that priority. A static Instance guards against
 * duplicates, and an after-scene-load hook adds a bootstrap object only when the scene has none.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace LandeVel.App
{
    /// <summary>
    /// Entry point for the ShapeForge scene.
    ///
    /// With an active headset it builds OVRManager (Insight passthrough enabled) + OVRCameraRig
    /// + OVRPassthroughLayer (hidden = false); otherwise it falls back to a desktop camera.
    /// </summary>
    [DefaultExecutionOrder(-500)]
    public sealed class AppBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Set by the first bootstrap to reach Awake; any later copy destroys itself before
        /// touching it.
        /// </summary>
        public static AppBootstrap Instance { get; private set; }

        /// <summary>
        /// Created in SetupServices, so this and the other service properties are null until Awake
        /// has finished.
        /// </summary>
        public HandInputService Input { get; private set; }
        public RealObjectProbe Probe { get; private set; }
        public MiniGameHost Host { get; private set; }
        public ShapeForgeHub Hub { get; private set; }
        /// <summary>
        /// Rig, Manager and Passthrough stay null in desktop mode, and that null Rig is what
        /// HandInputService.Initialize receives.
        /// </summary>
        public OVRCameraRig Rig { get; private set; }
        public OVRManager Manager { get; private set; }
        public OVRPassthroughLayer Passthrough { get; private set; }
        /// <summary>
        /// True only when an HMD is present and Unity reports the XR device as active; it decides
        /// which camera path SetupXR builds.
        /// </summary>
        public bool XRActive { get; private set; }

        /// <summary>True when this app was launched with -shapeforge-selftest.</summary>
        public static bool SelfTestRequested { get; private set; }
        /// <summary>
        /// True when launched with -shapeforge-capture; passed on to the self-test so it leaves
        /// real screenshots behind.
        /// </summary>
        public static bool CaptureRequested { get; private set; }

        /// <summary>
        /// True when launched with -shapeforge-ui-smoke: the normal welcome → first menu flow runs
        /// (no self-test), the welcome is auto-dismissed after logging that it built, and the app quits.
        /// </summary>
        public static bool UiSmokeRequested { get; private set; }
        /// <summary>
        /// Set by the stress flag; it is ignored when the self-test flag is also given, because
        /// Awake checks the self-test first.
        /// </summary>
        public static bool StressRequested { get; private set; }
        private void Awake()
        {
            // A duplicate destroys its whole GameObject, so any other components on that object go
            // with it.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Flags must be parsed before the welcome and test-mode branches below read them.
            ParseArgs();

            // With vSync off, targetFrameRate sets the pace, and runInBackground keeps frames
            // running when the window loses focus.
            QualitySettings.vSyncCount = 0;
            Application.runInBackground = true;
            Application.targetFrameRate = 72;

            // Order matters: SetupXR creates the Rig before SetupServices hands it to
            // HandInputService, and both audio directors exist before any service or the welcome
            // can ask for sound.
            SetupLighting();
            SetupXR();
            SetupAudio();
            SetupServices();

            var welcomeGo = new GameObject("WelcomeOverlay");
            welcomeGo.transform.SetParent(transform, false);
            var welcome = welcomeGo.AddComponent<WelcomeOverlay>();
            // The second argument is true during an automated self-test or stress run.
            welcome.Begin(Hub, SelfTestRequested || StressRequested);

            // The modes are exclusive: self-test wins over stress, and stress wins over UI smoke.
            // The capture flag only matters for the self-test.
            if (SelfTestRequested)
            {
                var test = gameObject.AddComponent<RuntimeSelfTest>();
                test.CaptureScreenshots = CaptureRequested;
                test.Begin(Hub, Host);
            }
            else if (StressRequested)
            {
                gameObject.AddComponent<RuntimeStressTest>().Begin(Hub, Host);
            }
            else if (UiSmokeRequested)
            {
                StartCoroutine(UiSmoke(welcome));
            }
        }

        /// <summary>
        /// Drives the real welcome → menu flow once, logs whether it built and whether input is
        /// blocked, then quits.
        /// </summary>
        private System.Collections.IEnumerator UiSmoke(WelcomeOverlay welcome)
        {
            // Waits 1.8 s of scaled time so the welcome and menu can build before they are
            // sampled.
            yield return new UnityEngine.WaitForSeconds(1.8f);

            // The hub clip is loaded here only to report whether it exists in Resources.
            var hubClip = Resources.Load<AudioClip>(MusicDirector.HubTrack);
            // Counts every WorldButton in the scene, not only those on the welcome or menu.
            var buttons = FindObjectsByType<WorldButton>(FindObjectsSortMode.None);
            Debug.Log($"[UI_SMOKE] built={welcome != null} menuButtons={buttons.Length} " +
                      $"musicClip={hubClip != null} music={MusicDirector.Instance != null && MusicDirector.Instance.Enabled} " +
                      $"blocked={Hub != null && Hub.InputBlocked}");

            // After dismissal it waits another 1.2 s, then checks that input is unblocked and the
            // menu is active.
            if (welcome != null) welcome.DismissNow();
            yield return new UnityEngine.WaitForSeconds(1.2f);

            Debug.Log($"[UI_SMOKE] dismissed blocked={Hub != null && Hub.InputBlocked} " +
                      $"menuActive={Hub != null && Hub.Menu != null && Hub.Menu.gameObject.activeInHierarchy}");
            // Quits with code 0 whatever the results; the log lines carry the outcome.
            Application.Quit(0);
        }

        /// <summary>
        /// Matching is exact and case-insensitive, and no flag takes a value. The flags are static,
        /// so they stay set for the life of the process. If reading the arguments throws, flags
        /// already set keep their values.
        /// </summary>
        private static void ParseArgs()
        {
            try
            {
                var args = System.Environment.GetCommandLineArgs();
                for (int i = 0; i < args.Length; i++)
                {
                    if (string.Equals(args[i], "-shapeforge-capture", System.StringComparison.OrdinalIgnoreCase)) CaptureRequested = true;
                    if (string.Equals(args[i], "-shapeforge-selftest", System.StringComparison.OrdinalIgnoreCase)) SelfTestRequested = true;
                    if (string.Equals(args[i], "-shapeforge-stress", System.StringComparison.OrdinalIgnoreCase)) StressRequested = true;
                    if (string.Equals(args[i], "-shapeforge-ui-smoke", System.StringComparison.OrdinalIgnoreCase)) UiSmokeRequested = true;
                }
            }
            catch { /* command line not available on all platforms */ }
        }

        /// <summary>
        /// Flat ambient light plus two unshadowed directional lights; shadows are also switched off
        /// globally, so no light in the scene casts them.
        /// </summary>
        private void SetupLighting()
        {
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.42f, 0.46f, 0.55f);
            RenderSettings.ambientIntensity = 1.0f;
            QualitySettings.shadows = ShadowQuality.Disable;
            QualitySettings.shadowDistance = 0f;

            var keyGo = new GameObject("KeyLight");
            keyGo.transform.SetParent(transform, false);
            var key = keyGo.AddComponent<Light>();
            key.type = LightType.Directional;
            key.color = new Color(1.0f, 0.96f, 0.90f);
            key.intensity = 1.15f;
            key.shadows = LightShadows.None;
            // The key light points 48° downward; the fill below points 28° upward from the
            // opposite side.
            keyGo.transform.rotation = Quaternion.Euler(48f, -32f, 0f);

            var fillGo = new GameObject("FillLight");
            fillGo.transform.SetParent(transform, false);
            var fill = fillGo.AddComponent<Light>();
            fill.type = LightType.Directional;
            fill.color = new Color(0.65f, 0.82f, 1.0f);
            fill.intensity = 0.55f;
            fill.shadows = LightShadows.None;
            fillGo.transform.rotation = Quaternion.Euler(-28f, 150f, 0f);
        }

        private void SetupXR()
        {
            // Both conditions are needed: an HMD that is present but has no active XR device still
            // gets the desktop camera.
            XRActive = OVRManager.isHmdPresent && UnityEngine.XR.XRSettings.isDeviceActive;

            if (!XRActive)
            {
                // Returns before any OVR component is created, so the rig-related properties stay
                // null.
                CreateDesktopCamera();
                Debug.Log("[AppBootstrap] Desktop preview mode (no active XR device).");
                return;
            }

            var rigGo = new GameObject("XR_Rig");
            rigGo.transform.SetParent(transform, false);

            // OVRManager, OVRCameraRig and OVRPassthroughLayer share one GameObject, and
            // passthrough is enabled on the manager before the layer is added.
            Manager = rigGo.AddComponent<OVRManager>();
            Manager.isInsightPassthroughEnabled = true;
            Manager.enableMixedReality = false;
            Manager.trackingOriginType = OVRManager.TrackingOrigin.FloorLevel;

            Rig = rigGo.AddComponent<OVRCameraRig>();
            // Exceptions here are swallowed, so centerEyeAnchor may still be null afterwards; the
            // check below covers that case.
            try { Rig.EnsureGameObjectIntegrity(); } catch { }

            Passthrough = rigGo.AddComponent<OVRPassthroughLayer>();
            Passthrough.hidden = false;
            Passthrough.overridePerLayerColorScaleAndOffset = false;

            // Without a center-eye anchor, no camera or listener is set up on the rig at all.
            if (Rig.centerEyeAnchor != null)
            {
                // Reuses a camera already on the anchor or adds one, then sets its clear colour
                // and clip range.
                var cam = Rig.centerEyeAnchor.GetComponent<Camera>();
                if (cam == null) cam = Rig.centerEyeAnchor.gameObject.AddComponent<Camera>();
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = Color.black;
                cam.nearClipPlane = 0.02f;
                cam.farClipPlane = 30f;

                // Adds a listener only if the anchor lacks one, so the scene does not end up with
                // two on the rig.
                if (Rig.centerEyeAnchor.GetComponent<AudioListener>() == null)
                    Rig.centerEyeAnchor.gameObject.AddComponent<AudioListener>();
            }

            Debug.Log("[AppBootstrap] XR rig active (OVRPlugin + passthrough).");
        }

        /// <summary>
        /// Tagged MainCamera so Camera.main finds it.
        /// </summary>
        private void CreateDesktopCamera()
        {
            var go = new GameObject("DesktopCamera");
            go.tag = "MainCamera";
            go.transform.SetParent(transform, false);
            go.transform.position = new Vector3(0f, 1.45f, -0.55f);
            // Looks from (0, 1.45, -0.55) toward (0, 1.08, 0.35), a direction of (0, -0.37, 0.9),
            // which tilts the view down about 22°.
            go.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 1.08f, 0.35f) - go.transform.position);
            var cam = go.AddComponent<Camera>();
            cam.fieldOfView = 68f;
            cam.nearClipPlane = 0.02f;
            cam.farClipPlane = 30f;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.055f, 0.065f, 0.085f);
            go.AddComponent<AudioListener>();
        }

        /// <summary>
        /// A director that already registered its Instance is reused; otherwise a new one is
        /// created, and its own Awake sets Instance.
        /// </summary>
        private void SetupAudio()
        {
            if (AudioDirector.Instance == null)
            {
                var go = new GameObject("AudioDirector");
                go.transform.SetParent(transform, false);
                go.AddComponent<AudioDirector>();
            }
            if (MusicDirector.Instance == null)
            {
                var go = new GameObject("MusicDirector");
                go.transform.SetParent(transform, false);
                go.AddComponent<MusicDirector>();
            }
        }

        /// <summary>
        /// Input comes first because the probe needs it. The hub receives input, probe and host
        /// together, and the host is never initialized here.
        /// </summary>
        private void SetupServices()
        {
            var inputGo = new GameObject("HandInputService");
            inputGo.transform.SetParent(transform, false);
            Input = inputGo.AddComponent<HandInputService>();
            Input.Initialize(Rig);

            var probeGo = new GameObject("RealObjectProbe");
            probeGo.transform.SetParent(transform, false);
            Probe = probeGo.AddComponent<RealObjectProbe>();
            Probe.Initialize(Input);

            var hostGo = new GameObject("MiniGameHost");
            hostGo.transform.SetParent(transform, false);
            Host = hostGo.AddComponent<MiniGameHost>();

            var hubGo = new GameObject("ShapeForgeHub");
            hubGo.transform.SetParent(transform, false);
            Hub = hubGo.AddComponent<ShapeForgeHub>();
            Hub.Initialize(Input, Probe, Host);

            // The check only logs on failure; startup carries on either way.
            if (!CatalogueSanityCheck())
                Debug.LogError("[AppBootstrap] Catalogue sanity check failed. Expected 50 games.");
        }

        /// <summary>
        /// Returns false at the first problem: a count other than 50, a null entry, an empty or
        /// repeated slug, or a slug whose rig type does not resolve. Only the rig-type failure logs
        /// its own detail.
        /// </summary>
        private static bool CatalogueSanityCheck()
        {
            if (GameCatalog.All.Count != GameCatalog.ExpectedGameCount) return false;
            var seen = new System.Collections.Generic.HashSet<string>();
            foreach (var def in GameCatalog.All)
            {
                if (def == null || string.IsNullOrEmpty(def.Slug) || !seen.Add(def.Slug)) return false;
                if (GameCatalog.GetRigType(def.Slug) == null)
                {
                    Debug.LogError("[AppBootstrap] Missing rig type: " + def.RigTypeName);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs after the first scene loads. A bootstrap placed in the scene has already set
        /// Instance or can be found, so no second one is made. The fallback's Awake runs inside
        /// AddComponent.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void EnsureBootstrap()
        {
            if (Instance != null) return;
            if (FindFirstObjectByType<AppBootstrap>() != null) return;

            var go = new GameObject("ShapeForgeAutoBootstrap");
            go.AddComponent<AppBootstrap>();
            Debug.Log("[AppBootstrap] Scene had no bootstrap; created a runtime fallback.");
        }
    }
}
