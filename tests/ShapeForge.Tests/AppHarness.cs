/*
 * Starts the program as the Player does (AppBootstrap through its RuntimeInitializeOnLoadMethod) on the
 * engine stand-in, steps frames at a fixed frame time, and launches games through the hub as the
 * program does. Every test class that boots the app joins the "Engine" collection: the engine is static.
 */
using System;
using System.IO;
using LandeVel.App;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShapeForge.Tests
{
    [CollectionDefinition("Engine")]
    public sealed class EngineCollection { }

    public sealed class App : IDisposable
    {
        public const float Frame = 1f / 72f;

        public AppBootstrap Boot => AppBootstrap.Instance;
        public ShapeForgeHub Hub => Boot.Hub;
        public MiniGameHost Host => Boot.Host;
        public HandInputService Hands => Boot.Input;

        App() { }

        /// <summary>A fresh engine, a fresh preferences folder, the program booted and one frame run.</summary>
        public static App Start(bool dismissWelcome = true)
        {
            Engine.Reset();
            Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "shapeforge-tests", Guid.NewGuid().ToString("N"));
            Engine.Boot(typeof(AppBootstrap).Assembly);
            var app = new App();
            app.Step();
            if (dismissWelcome)
            {
                UnityEngine.Object.FindFirstObjectByType<WelcomeOverlay>()?.DismissNow();
                app.Step(2);
            }
            return app;
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Step(Frame);
        }

        public void Seconds(float seconds) => Step(Mathf.CeilToInt(seconds / Frame));

        /// <summary>Launches a catalogue game as the menu's game button does and waits for its session.</summary>
        public MiniGameSession Launch(string slug)
        {
            Hub.LaunchGame(GameCatalog.BySlug(slug));
            for (int i = 0; i < 10 && Host.Session == null; i++) Step();
            Assert.NotNull(Host.Session);
            return Host.Session;
        }

        /// <summary>Steps until done holds, for at most some seconds, and asserts that it does.</summary>
        public void Until(Func<bool> done, float seconds = 8f)
        {
            for (int i = 0; i < seconds / Frame && !done(); i++) Step();
            Assert.True(done());
        }

        /// <summary>The running game's prop, once it has settled on the board.</summary>
        public Transform SettledProp()
        {
            Step(30);
            return Host.Session.Built.Prop;
        }

        /// <summary>The running game's prop, made kinematic so a test's poses hold.</summary>
        public Transform PinnedProp()
        {
            Transform prop = Host.Session.Built.Prop;
            prop.GetComponent<Rigidbody>().isKinematic = true;
            return prop;
        }

        /// <summary>Holds the right hand's pointer at a pose for some frames.</summary>
        public void Hold(Vector3 at, Quaternion rotation, bool pinch = false, int frames = 1)
        {
            Hand(HandSide.Right, at, rotation, pinch);
            Step(frames);
        }

        public T Rig<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

        /// <summary>Drives a synthetic hand, the path the self-test uses.</summary>
        public void Hand(HandSide side, Vector3 position, Quaternion rotation, bool pinching = false)
        {
            Hands.UseSyntheticHands = true;
            Hands.SetSyntheticHand(side, position, rotation, pinching);
        }

        public void Dispose() => Engine.Reset();
    }
}
