// Stand-in for the Unity engine, not the real thing: the host side that boots the program and runs
// its frames (used by the Player and the tests). Not Unity API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        static string s_PersistentDataPath;

        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }

        public static string PersistentDataPath
        {
            get => s_PersistentDataPath ?? Path.Combine(LocalDataFolder(), "ShapeForge");
            set => s_PersistentDataPath = value;
        }

        static string LocalDataFolder()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            return string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
        }

        /// <summary>Destroys every live object at once and clears time, input, quit state, physics and coroutines, and reseeds Random.</summary>
        public static void Reset()
        {
            Application.ClearLogHandlersInternal();
            Object.DestroyAll();
            MonoBehaviour.ResetInternal();
            Application.targetFrameRate = -1;
            Time.ResetInternal();
            Random.ResetInternal();
            Input.ResetInternal();
            PlayerPrefs.ResetInternal();
            Resources.ResetInternal();
            PhysicsWorld.Reset();
            ScreenCapture.ResetInternal();
            QuitRequested = false;
            ExitCode = 0;
        }

        /// <summary>Calls asm's [RuntimeInitializeOnLoadMethod] methods: BeforeSceneLoad ones, then the others.</summary>
        public static void Boot(Assembly asm)
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }
            var before = new List<MethodInfo>();
            var after = new List<MethodInfo>();
            foreach (var type in types)
            {
                if (type == null) continue;
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    // Only BeforeSceneLoad is split out: every other load type runs afterwards, in
                    // the order reflection lists the methods, whereas Unity runs
                    // SubsystemRegistration, AfterAssembliesLoaded and BeforeSplashScreen methods
                    // before BeforeSceneLoad ones.
                    if (a != null) (a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? before : after).Add(m);
                }
            }
            before.AddRange(after);
            foreach (var m in before)
            {
                try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogExceptionInternal(e); }
            }
        }

        /// <summary>One frame that took frameSeconds of wall time.</summary>
        public static void Step(float frameSeconds)
        {
            Time.BeginFrame(frameSeconds);
            Input.BeginFrameInternal();
            MonoBehaviour.RunStarts();
            // Physics advances once per frame by the frame's delta time here, unlike Unity's
            // fixed-timestep steps.
            PhysicsWorld.Advance(Time.deltaTime);
            MonoBehaviour.RunUpdates();
            MonoBehaviour.RunCoroutines();
            MonoBehaviour.RunLateUpdates();
            ScreenCapture.EndOfFrameInternal();
            if (Object.ProcessPendingDestroys()) MonoBehaviour.CompactInternal();
            Time.frameCount++;
        }

        public static void PressKey(KeyCode k) => Input.EnqueueInternal(Input.Press, (int)k, 0f, 0f);
        public static void HoldKey(KeyCode k) => Input.EnqueueInternal(Input.Hold, (int)k, 0f, 0f);
        public static void ReleaseKey(KeyCode k) => Input.EnqueueInternal(Input.Release, (int)k, 0f, 0f);
        public static void SetMousePosition(float x, float y) => Input.EnqueueInternal(Input.Move, 0, x, y);
        public static void SetMouseButton(int button, bool down) => Input.EnqueueInternal(Input.Button, button, down ? 1f : 0f, 0f);
    }
}
