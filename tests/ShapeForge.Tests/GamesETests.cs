/*
 * Games group E launched through the hub, each driven through the synthetic hands and the prop:
 * one test per game sees a rule of its own folder answer and its round end by its own state
 * machine or timer.
 */
using System;
using LandeVel.App;
using UnityEngine;
using Xunit;
using C4 = DalroLin.Chapter4;

namespace ShapeForge.Tests
{
    [Collection("Engine")]
    public sealed class GamesETests
    {
        static readonly Quaternion Down = Quaternion.Euler(90f, 0f, 0f);

        static void Until(App app, Func<bool> done, float seconds = 8f)
        {
            for (int i = 0; i < seconds / App.Frame && !done(); i++) app.Step();
            Assert.True(done());
        }

        /// <summary>The prop, once it has settled on the board.</summary>
        static Transform Prop(App app)
        {
            app.Step(30);
            return app.Host.Session.Built.Prop;
        }

        /// <summary>Holds the right hand's pointer at a pose for some frames.</summary>
        static void Hold(App app, Vector3 at, Quaternion rotation, bool pinch = false, int frames = 1)
        {
            app.Hand(HandSide.Right, at, rotation, pinch);
            app.Step(frames);
        }

        [Fact]
        public void TortoiseBastion_PalmHeldOnTheShellFiresTheCannonAndFireballsEndTheSiege()
        {
            using var app = App.Start();
            app.Launch("tortoise_bastion");
            var sim = app.Rig<C4.TortoiseBastion.TortoiseRig>().Simulation;
            Transform shell = Prop(app);
            // The palm, 4.5 cm behind a pointer aimed down, presses 2 cm into the shell's crown for a
            // second; the unturned cannon points at the first dragon.
            Vector3 crown = shell.position + Vector3.up * (shell.lossyScale.x * 0.5f - 0.02f);
            Hold(app, crown + Vector3.up * 0.2f, Down, false, 20);
            Hold(app, crown - Vector3.up * 0.045f, Down, false, 80);
            Hold(app, crown + Vector3.up * 0.2f, Down, false, 20);
            Assert.True(sim.CannonFired);
            Assert.Equal(2, sim.Dragons[0].Hp);
            Until(app, () => sim.SiegeEnded, 90f);
            Assert.Equal(0, sim.Integrity);
            Console.WriteLine($"DBG t={Time.time} score={sim.Score} ric={sim.Ricochets} abs={sim.Absorbs} pen={sim.Penetrations}");
        }
    }
}
