/*
 * Runs an automated pass over the hub and every catalogued game from a coroutine and records the
 * outcome in a JSON report. Begin stores the hub and host and starts Run. Run first previews five
 * gesture presets. Then, for each game, it launches it, waits for a session, reads the bind
 * report, drives a synthetic right hand over the prop, spins the prop's rigidbody, lets the
 * session tick, and records score and state. Finish writes the report and can quit with an exit
 * code that reflects the failures.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// JsonUtility writes the public field names as JSON keys, so renaming a field changes the
    /// report format.
    /// </summary>
    [Serializable]
    public sealed class SelfTestEntry
    {
        public string slug;
        public string rigType;
        public bool spawned;
        public bool rigBound;
        public int boundTransforms;
        public string error;
        public float sizeMeters;
        public float scoreAfterTick;
        public float timeLeftAfterTick;
        public float propAngularSpeedDeg;
        public bool sessionPlaying;
        public bool grabbed;
        public string objective;
    }

    /// <summary>
    /// entries starts as an empty list, so Add works at once and a run with no games still writes
    /// an array.
    /// </summary>
    [Serializable]
    public sealed class SelfTestReport
    {
        public string timestamp;
        public int total;
        public int spawned;
        public int rigBound;
        public int failed;
        public string[] gesturePresets;
        public string[] gestureMatches;
        public List<SelfTestEntry> entries = new List<SelfTestEntry>();
    }

    public sealed class RuntimeSelfTest : MonoBehaviour
    {
        /// <summary>
        /// When true, Finish quits with code 0 on success and 1 otherwise; Application.Quit has no
        /// effect inside the editor.
        /// </summary>
        public bool AutoQuit = true;
        public bool CaptureScreenshots = false;
        /// <summary>
        /// This is measured with scaled Time.deltaTime, so a changed timeScale stretches or shrinks
        /// the real wait, and the same holds for TickSeconds.
        /// </summary>
        public float SpawnTimeoutSeconds = 5f;
        public float TickSeconds = 0.35f;

        private ShapeForgeHub _hub;
        private MiniGameHost _host;
        private SelfTestReport _report;

        public void Begin(ShapeForgeHub hub, MiniGameHost host)
        {
            _hub = hub;
            _host = host;
            StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            yield return new WaitForSeconds(1.0f);
            // A failed check reaches Finish before any report exists, so no file is written and,
            // with AutoQuit on, the exit code is 1.
            if (_hub == null || _host == null)
            {
                Debug.LogError("[SELFTEST] Missing hub/host");
                Finish(false);
                yield break;
            }

            if (CaptureScreenshots)
            {
                Screenshot.Capture("hub");
                yield return new WaitForSeconds(0.35f);
            }

            _report = new SelfTestReport
            {
                timestamp = DateTime.UtcNow.ToString("o"),
                total = GameCatalog.All.Count
            };

            Debug.Log("[SELFTEST] Starting 50-game unified runtime test");

            // --- Gesture dictionary check through the hub's own preview API ---
            string[] expectedPresets = { "TrueSphere", "ProlateSpheroid", "OblateSpheroid", "Hemisphere", "DomedBowl" };
            var presets = new List<string>();
            var matches = new List<string>();
            for (int i = 1; i <= 5; i++)
            {
                _hub.SimulatePreset(i);
                yield return null;
                // Two frames pass after each preset so the hub can update its preview before it is
                // read. The expected names appear only in the log line.
                yield return null;
                var kind = _hub.PreviewShape.Kind.ToString();
                presets.Add(kind);
                // A preset with no matching game records 'none', which keeps presets and matches
                // aligned by index.
                matches.Add(_hub.PreviewMatch.HasGame ? _hub.PreviewMatch.Game.Slug : "none");
                Debug.Log($"[SELFTEST] preset {i} -> {kind} (expected {expectedPresets[i - 1]}) -> {matches[i - 1]}");
                if (CaptureScreenshots)
                {
                    Screenshot.Capture($"preview_{i}_{kind}");
                    yield return new WaitForSeconds(0.25f);
                }
                // Each preview is cancelled before the next preset is simulated.
                _hub.CancelPreview();
                yield return null;
            }
            _report.gesturePresets = presets.ToArray();
            _report.gestureMatches = matches.ToArray();

            foreach (var game in GameCatalog.All)
            {
                var entry = new SelfTestEntry
                {
                    slug = game.Slug,
                    rigType = game.RigTypeName,
                    objective = game.Objective.ToString()
                };

                // --- Launch ---
                _hub.LaunchGame(game);

                float t = 0f;
                // Polls every frame until a session exists or the timeout passes; the default 5 s
                // at 60 fps is about 300 frames.
                while (_host.Session == null && t < SpawnTimeoutSeconds)
                {
                    t += Time.deltaTime;
                    yield return null;
                }

                if (_host.Session == null)
                {
                    entry.spawned = false;
                    entry.error = "timeout waiting for session";
                    Debug.LogError($"[SELFTEST] FAIL spawn {game.Slug}");
                }
                else
                {
                    entry.spawned = true;
                    // A session without a built scene records a size of 0.
                    entry.sizeMeters = _host.Session.Built != null ? _host.Session.Built.SizeMeters : 0f;

                    var launchReport = _host.LastReport;
                    // A missing bind report counts as unbound, with zero bindings and an empty
                    // error.
                    entry.rigBound = launchReport != null && launchReport.Success;
                    entry.boundTransforms = launchReport != null ? launchReport.BoundTransforms : 0;
                    entry.error = launchReport != null ? launchReport.Error : "";

                    if (CaptureScreenshots)
                    {
                        Screenshot.Capture($"game_{game.Slug}");
                        yield return new WaitForSeconds(0.2f);
                    }

                    // --- Mechanic probe: grab + move the prop through the synthetic hand. ---
                    var prop = _host.Session.Built != null ? _host.Session.Built.Prop : null;
                    var body = prop != null ? prop.GetComponent<Rigidbody>() : null;
                    var grab = prop != null ? prop.GetComponent<GrabInteractable>() : null;
                    var input = _hub != null ? _hub.Input : null;
                    // The hand starts 2 cm above the prop and is held 8 frames with the flag set.
                    // It then moves 10 cm up and 5 cm right for 8 more frames, and clears the flag
                    // for 5 frames before real hands return. grabbed reads whether the
                    // interactable ever recorded a grab.
                    if (input != null && prop != null)
                    {
                        input.UseSyntheticHands = true;
                        var rot = Quaternion.LookRotation(Vector3.forward, Vector3.up);
                        var start = prop.position + Vector3.up * 0.02f;
                        input.SetSyntheticHand(HandSide.Right, start, rot, true);
                        for (int k = 0; k < 8; k++) yield return null;
                        var end = start + Vector3.up * 0.10f + Vector3.right * 0.05f;
                        input.SetSyntheticHand(HandSide.Right, end, rot, true);
                        for (int k = 0; k < 8; k++) yield return null;
                        input.SetSyntheticHand(HandSide.Right, end, rot, false);
                        for (int k = 0; k < 5; k++) yield return null;
                        input.UseSyntheticHands = false;
                        entry.grabbed = grab != null && grab.HasEverGrabbed;
                    }

                    // Also nudge it physically so velocity-based games see a spin.
                    try
                    {
                        if (body != null)
                        {
                            body.WakeUp();
                            body.angularVelocity = Vector3.up * 30f;
                            body.AddTorque(Vector3.up * 3f, ForceMode.Impulse);
                            body.AddForce(Vector3.up * 0.8f, ForceMode.Impulse);
                            // The reading is converted from radians to degrees, so an unchanged 30
                            // rad/s reports about 1719 degrees per second.
                            entry.propAngularSpeedDeg = body.angularVelocity.magnitude * Mathf.Rad2Deg;
                        }
                    }
                    catch (Exception e)
                    {
                        // A nudge failure is appended to any bind error rather than replacing it.
                        entry.error += " nudge:" + e.Message;
                    }

                    // --- Tick scoring / objective ---
                    float tick = 0f;
                    // The session runs for TickSeconds of scaled time before its score, time left
                    // and play state are sampled. A value of -1 marks a session that disappeared
                    // in the meantime.
                    while (tick < TickSeconds)
                    {
                        tick += Time.deltaTime;
                        yield return null;
                    }

                    entry.scoreAfterTick = _host.Session != null ? _host.Session.Score : -1f;
                    entry.timeLeftAfterTick = _host.Session != null ? _host.Session.TimeLeft : -1f;
                    entry.sessionPlaying = _host.Session != null && _host.Session.IsPlaying;

                    if (!entry.rigBound)
                    {
                        Debug.LogError($"[SELFTEST] FAIL rig {game.Slug}: {entry.error}");
                    }
                    else
                    {
                        Debug.Log($"[SELFTEST] OK {game.Slug} bindings={entry.boundTransforms} grabbed={entry.grabbed} score={entry.scoreAfterTick:F1}");
                    }
                }

                _report.entries.Add(entry);
                if (entry.spawned) _report.spawned++;
                if (entry.rigBound) _report.rigBound++;
                // A game that never spawned is also unbound, so it adds to failed only once.
                if (!entry.spawned || !entry.rigBound) _report.failed++;

                // Reset back to idle between games so each one starts clean.
                if (_host.InGame) _host.Exit();
                yield return new WaitForSeconds(0.15f);
            }

            // Success requires every game to spawn and bind; the preset results never affect it.
            Finish(_report.failed == 0);
        }

        private void Finish(bool success)
        {
            if (_report != null)
            {
                try
                {
                    // The report goes to the platform's persistent data folder under a fixed name
                    // and overwrites the previous run. The true argument asks JsonUtility for
                    // indented output.
                    var path = Path.Combine(Application.persistentDataPath, "shapeforge_selftest.json");
                    File.WriteAllText(path, JsonUtility.ToJson(_report, true));
                    Debug.Log($"[SELFTEST] report: {path}");
                }
                catch (Exception e)
                {
                    // A write failure is only logged, so the result line and the quit still
                    // happen.
                    Debug.LogWarning($"[SELFTEST] could not write report: {e.Message}");
                }

                Debug.Log($"[SELFTEST] RESULT success={success} spawned={_report.spawned}/{_report.total} rigBound={_report.rigBound} failed={_report.failed}");
            }

            if (!AutoQuit) return;

            Application.Quit(success ? 0 : 1);
        }
    }
}
