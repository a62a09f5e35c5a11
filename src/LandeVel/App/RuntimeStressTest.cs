/*
 * Runs an automated pass over the mini-game hub from one coroutine. Begin wires up the hub, host
 * and input, reads an optional game filter from the command line and starts Run. Run plays each
 * catalog game with scripted input, tests the preset entry flow, launches and exits every game
 * repeatedly with memory snapshots around it, and makes a batch of misuse calls. While _recording
 * is set, Update logs every frame time and LateUpdate samples the play space of the game held in
 * _curEntry, so PlayGame and the per-frame callbacks share those fields. Error-level logs are
 * counted through a log hook, and Finish turns all counters into pass/fail judgements, writes the
 * JSON report and can quit with exit code 0 or 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LandeVel.App
{
    // Stress harness: plays every mini game, then runs the harness phases and writes a report.
    //
    //   phase1  every game: scripted play for 30 s
    //   phase1b every game: gesture -> preview -> confirm entry flow
    //   phase2  churn: enter/exit every game repeatedly, then compare memory
    //   phase3  abuse: double-launch, exit-during-conversion, relaunch, emergency cleanup
    [DefaultExecutionOrder(1000)]
    public sealed class RuntimeStressTest : MonoBehaviour
    {
        /// <summary>
        /// Scripted play length per game in scaled seconds; with TimeScale 3 the default 30 s takes
        /// about 10 real seconds.
        /// </summary>
        public float PlaySeconds = 30f;
        /// <summary>
        /// Applied to Time.timeScale for the whole run and reset to 1 in Finish; scaled timers
        /// (play loop, probes, hand motion) speed up with it, while the spawn and exit timeouts use
        /// unscaled time.
        /// </summary>
        public float TimeScale = 3f;
        /// <summary>
        /// Number of counted churn passes run after one uncounted warm-up pass; each pass launches
        /// every catalog game once.
        /// </summary>
        public int ChurnPasses = 3;
        /// <summary>
        /// When set, Finish ends the application with exit code 0 on pass and 1 otherwise,
        /// including when the run stops before a report exists.
        /// </summary>
        public bool AutoQuit = true;

        ShapeForgeHub _hub;
        MiniGameHost _host;
        HandInputService _input;

        /// <summary>
        /// Frame times for the whole run, sized up front so the list rarely grows while measuring;
        /// only Finish reads it, for the run-wide percentiles.
        /// </summary>
        readonly List<float> _allFrames = new List<float>(60000);
        /// <summary>
        /// Frame times since the last PlayGame start, used for that game's stats and as the frame
        /// count that divides its GC bytes.
        /// </summary>
        readonly List<float> _gameFrames = new List<float>(4000);
        StressReport _report;
        /// <summary>
        /// Counts every error-level log not tagged [STRESS], with no cap, unlike _errors.
        /// </summary>
        int _errorCount;
        int _lastFrameStamp;
        bool _recording;
        /// <summary>
        /// At most 40 distinct, truncated error messages kept as samples for the report.
        /// </summary>
        readonly List<string> _errors = new List<string>();
        /// <summary>
        /// Every failed check appends a line here; an empty list at Finish means the run passed.
        /// </summary>
        readonly List<string> _failures = new List<string>();
        /// <summary>
        /// Slugs from the command-line filter; null means a full run with all phases and
        /// judgements.
        /// </summary>
        string[] _only;
        /// <summary>
        /// Turns on the periodic diag log inside PlayGame; it is set only together with the filter.
        /// </summary>
        bool _verbose;

        // sampled per-frame GC bytes attributed to the game being played
        long _lastMem;
        /// <summary>
        /// Sum of the positive per-frame growth in GC.GetTotalMemory while a game is tracked; drops
        /// caused by collections are skipped, not subtracted.
        /// </summary>
        double _gcAllocBytes;

        // per-game play-space probes; reset at each game spawn
        StressGameEntry _curEntry;
        /// <summary>
        /// Non-null _curEntry and _curRoot switch on the LateUpdate probes; PlayGame sets both when
        /// play starts and clears _curEntry when it ends.
        /// </summary>
        Transform _curRoot;
        Vector3 _curHead;
        /// <summary>
        /// _sampleClock accumulates scaled time and _sampleNext is the time of the next probe,
        /// starting at 1.5 s and advancing by 0.5 s per probe.
        /// </summary>
        float _sampleClock;
        float _sampleNext;

        /// <summary>
        /// Must be called once. It subscribes OnLog before anything else, so errors raised during
        /// the whole run are counted. A null hub leaves _input null, which Run detects after its
        /// first wait and answers with a failing Finish.
        /// </summary>
        public void Begin(ShapeForgeHub hub, MiniGameHost host)
        {
            _hub = hub;
            _host = host;
            _input = hub != null ? hub.Input : null;
            Application.logMessageReceived += OnLog;

            var args = Environment.GetCommandLineArgs();
            // The loop stops one short of the end so args[i + 1] always exists; if the flag
            // appears more than once, the last value wins. Example: "a,,b" gives {"a","b"} because
            // empty entries are dropped.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], "-shapeforge-stress-games", StringComparison.OrdinalIgnoreCase))
                {
                    _only = args[i + 1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    _verbose = true;
                }
            }
            StartCoroutine(Run());
        }

        void OnDestroy()
        {
            // Finish also unsubscribes, so the handler is detached on whichever path runs first.
            Application.logMessageReceived -= OnLog;
        }

        void OnLog(string condition, string stack, LogType type)
        {
            // Warnings and plain logs are ignored, so the harness's own LogWarning calls never
            // count.
            if (type != LogType.Error && type != LogType.Exception && type != LogType.Assert)
            {
                return;
            }
            // our own diagnostics are tagged; anything else is a real failure
            if (condition != null && condition.StartsWith("[STRESS]"))
            {
                return;
            }
            _errorCount++;
            // Sampling stops after 40 distinct messages but _errorCount keeps rising. A repeated
            // message counts each time yet is stored once, compared after truncation to 220
            // characters.
            if (_errors.Count < 40)
            {
                string line = condition ?? "";
                if (line.Length > 220)
                {
                    line = line.Substring(0, 220);
                }
                if (!_errors.Contains(line))
                {
                    _errors.Add(line);
                }
            }
        }

        void LateUpdate()
        {
            // Probes run only while PlayGame has a game in progress.
            if (_curEntry == null || _curRoot == null)
            {
                return;
            }
            _sampleClock += Time.deltaTime;
            // Example: with _sampleNext at 1.5, probes fire at about 1.5, 2.0 and 2.5 s of scaled
            // play. At most one probe runs per frame, so a long frame delays the probes rather
            // than running them twice.
            if (_sampleClock < _sampleNext)
            {
                return;
            }
            _sampleNext += 0.5f;
            string farthest;
            float radius = MeasurePlayRadius(_curRoot, out farthest);
            // Keeps the largest radius seen over the whole game, together with the renderer that
            // produced it.
            if (radius > _curEntry.playRadiusMeters)
            {
                _curEntry.playRadiusMeters = radius;
                _curEntry.farthestRenderer = farthest;
            }
            // Reach is measured from the head position fixed at spawn to the right index
            // fingertip, so head movement during play is not taken into account.
            float hand = Vector3.Distance(_input.Right.IndexTip, _curHead);
            if (hand > _curEntry.maxHandFromHeadMeters)
            {
                _curEntry.maxHandFromHeadMeters = hand;
            }
        }

        void Update()
        {
            if (!_recording)
            {
                return;
            }
            if (_curEntry != null)
            {
                // GC.GetTotalMemory(false) reads the managed heap size without forcing a
                // collection, so the measurement itself does not trigger GCs.
                long mem = GC.GetTotalMemory(false);
                // When _lastMem is zero, the reading only sets the baseline; a smaller reading
                // after a collection just moves the baseline down.
                if (_lastMem > 0 && mem > _lastMem)
                {
                    _gcAllocBytes += (mem - _lastMem);
                }
                _lastMem = mem;
            }
            // unscaled so the 3x playback distortion does not hide real heavy frames
            float ms = Time.unscaledDeltaTime * 1000f;
            // Both lists get every frame while recording, including spawn waits, churn and misuse
            // phases, so _gameFrames holds everything since its last clear in PlayGame.
            _allFrames.Add(ms);
            _gameFrames.Add(ms);
            _lastFrameStamp = Time.frameCount;
        }

        IEnumerator Run()
        {
            yield return new WaitForSeconds(1.0f);
            // Any missing reference ends the run at once; Finish then has no report and, with
            // AutoQuit, exits with code 1.
            if (_hub == null || _host == null || _input == null)
            {
                Debug.LogWarning("[STRESS] missing hub/host/input");
                Finish();
                yield break;
            }

            // -1 leaves frame pacing to the platform default instead of a fixed target, and the
            // 0.1 s cap on Time.deltaTime keeps a long hitch from advancing scripted play by more
            // than 0.1 s in one frame.
            Application.targetFrameRate = -1;
            Time.timeScale = TimeScale;
            Time.maximumDeltaTime = 0.1f;
            _recording = true;
            // The report exists only from here on; Finish's judgements, file write and summary
            // logs all require it.
            _report = new StressReport
            {
                timestamp = DateTime.UtcNow.ToString("o"),
                playSecondsPerGame = PlaySeconds,
                timeScale = TimeScale,
                games = GameCatalog.All.Count
            };

            Debug.Log("[STRESS] Phase 1: 30 s scripted play on all " + _report.games + " games");
            // The gen-0 collection count and scaled time are captured here, so the Phase 1 rate is
            // per scaled game-second: 12 collections over 120 s of Time.time gives 0.100.
            int gcStart = GC.CollectionCount(0);
            float phase1Start = Time.time;
            foreach (GameDefinition game in GameCatalog.All)
            {
                // Games not named in the filter are skipped entirely and leave no entry.
                if (_only != null && Array.IndexOf(_only, game.Slug) < 0)
                {
                    continue;
                }
                yield return PlayGame(game);
                yield return ExitAndSettle();
            }
            if (_only != null)
            {
                // diagnostic single-game run: skip the harness phases, still write a report
                Time.timeScale = 1.0f;
                // A filtered run resets the expected game count to the names in the filter, so
                // Finish compares spawned against the filter, not the catalog.
                _report.games = new HashSet<string>(_only).Count;
                Finish();
                yield break;
            }
            _report.gcCollectionsPhase1 = GC.CollectionCount(0) - gcStart;
            // Mathf.Max keeps the divisor at one second or more when almost no time passed.
            _report.gcPerGameSecond = _report.gcCollectionsPhase1 / Mathf.Max(1f, Time.time - phase1Start);
            Debug.Log("[STRESS] Phase 1 gen0 GCs=" + _report.gcCollectionsPhase1 + " per game-second=" + _report.gcPerGameSecond.ToString("F3"));

            Debug.Log("[STRESS] Phase 1b: gesture -> preview -> confirm entry flow");
            yield return EnterFlow();

            Debug.Log("[STRESS] Phase 2: enter/exit churn x" + ChurnPasses);
            // first pass repopulates the pools once; the memory baseline is measured after,
            // so the leak check compares like-for-like instead of cold-start growth
            yield return ChurnPass(false);
            // Settle runs before each memory snapshot, so both snapshots are taken after the same
            // exit, unload and collection steps.
            yield return Settle();
            CaptureMemory(true);
            // Only these passes add to churnPasses and churnLaunches.
            for (int pass = 0; pass < ChurnPasses; pass++)
            {
                yield return ChurnPass(true);
                _report.churnPasses++;
            }

            Debug.Log("[STRESS] Phase 3: misuse / abuse cases");
            yield return AbuseCases();
            yield return Settle();
            CaptureMemory(false);

            Time.timeScale = 1.0f;
            Finish();
        }

        IEnumerator PlayGame(GameDefinition game)
        {
            // The entry is built here and appended to the report whether or not the game spawns.
            var entry = new StressGameEntry { slug = game.Slug, objective = game.Objective.ToString() };
            _gameFrames.Clear();
            // Real hands stay in control during launch; the synthetic right hand is switched on
            // only once a session with a prop exists.
            _input.UseSyntheticHands = false;

            _hub.LaunchGame(game);
            float spawnWait = 0f;
            // The spawn wait is 6 real seconds, so TimeScale does not shorten it.
            while (_host.Session == null && spawnWait < 6f)
            {
                spawnWait += Time.unscaledDeltaTime;
                yield return null;
            }
            MiniGameSession session = _host.Session;
            // A missing session, build or prop counts as a hang and a failure. The entry is still
            // reported, but it is left out of spawned and the design tallies.
            if (session == null || session.Built == null || session.Built.Prop == null)
            {
                entry.spawned = false;
                _report.hangs++;
                _failures.Add("spawn timeout: " + game.Slug);
                _report.entries.Add(entry);
                yield break;
            }
            entry.spawned = true;
            entry.sizeMeters = session.Built.SizeMeters;
            entry.target = session.Target;
            Transform prop = session.Built.Prop;
            GrabInteractable grab = prop.GetComponent<GrabInteractable>();

            _input.UseSyntheticHands = true;
            float t = 0f;
            float nextDiag = 0f;
            // headset view: head camera (or the seated fall-back eye)
            float probeStart = 1.5f;
            Vector3 head = _input.HeadCamera != null
                ? _input.HeadCamera.transform.position
                : new Vector3(0f, 1.45f, -0.55f);
            // Head distance is measured once, to the game root, before play moves anything;
            // EvaluateDesignCriteria derives the angular span from it.
            entry.headDistanceMeters = Vector3.Distance(head, session.Built.Root.transform.position);
            // Resetting the byte counter and the memory baseline and then setting _curEntry starts
            // both the GC attribution in Update and the LateUpdate probes for this game.
            _gcAllocBytes = 0d;
            _lastMem = 0;
            _curEntry = entry;
            _curRoot = session.Built.Root.transform;
            _curHead = head;
            _sampleClock = 0f;
            _sampleNext = probeStart;
            var auto = new AutoPlayer(_input, session, game.Objective);
            // Play ends after PlaySeconds of scaled time, on a win or a loss, when the prop is
            // destroyed, or when its position becomes NaN or infinite.
            while (t < PlaySeconds && session != null && !session.IsWon && !session.IsLost)
            {
                float dt = Time.deltaTime;
                t += dt;
                if (prop == null)
                {
                    break;
                }
                auto.Step(t, dt);
                // The reward time is the first scaled second at which the score passes 0.05; a
                // negative value means no reward yet.
                if (entry.firstRewardSeconds < 0f && session.Score > 0.05f)
                {
                    entry.firstRewardSeconds = t;
                }
                // nextDiag starts at 0, so the first diag line is logged on the first frame and
                // then one every 3 scaled seconds.
                if (_verbose && t >= nextDiag)
                {
                    nextDiag += 3f;
                    Rigidbody rb = prop.GetComponent<Rigidbody>();
                    Debug.Log("[STRESS] diag " + game.Slug + " t=" + t.ToString("F1")
                        + " local=" + session.Built.Root.transform.InverseTransformPoint(prop.position).ToString("F3")
                        + " held=" + (grab != null && grab.IsHeld)
                        + " kin=" + (rb != null && rb.isKinematic)
                        + " vel=" + (rb != null ? rb.linearVelocity.magnitude.ToString("F2") : "-")
                        + " score=" + session.Score.ToString("F1") + " integ=" + session.Integrity.ToString("F0")
                        + " pen=" + session.PenaltyCount + ":" + session.LastPenalty
                        + " size=" + session.Built.SizeMeters.ToString("F3")
                        + " auto=" + auto.Describe());
                }
                Vector3 pp = prop.position;
                // Summing the components catches an infinity on any axis in a single test.
                if (float.IsNaN(pp.x) || float.IsNaN(pp.y) || float.IsNaN(pp.z) || float.IsInfinity(pp.x + pp.y + pp.z))
                {
                    entry.propNaN = true;
                    break;
                }
                // maxPropDistance is the largest straight-line distance of the prop from the game
                // root seen during play.
                float propDistance = Vector3.Distance(pp, session.Built.Root.transform.position);
                if (propDistance > entry.maxPropDistance)
                {
                    entry.maxPropDistance = propDistance;
                }
                yield return null;
            }
            // Session state is read before EvaluateDesignCriteria presses the exit button, so the
            // results reflect play and not teardown.
            if (session != null)
            {
                entry.scoreAt30s = session.Score;
                entry.won = session.IsWon;
                entry.lost = session.IsLost;
                entry.loseReason = session.LoseReason;
                entry.lastPenalty = session.LastPenalty;
                entry.penalties = session.PenaltyCount;
                entry.integrityAt30s = session.Integrity;
                // A win without any score above the threshold still records a reward time: the
                // moment play ended.
                if (entry.won && entry.firstRewardSeconds < 0f)
                {
                    entry.firstRewardSeconds = t;
                }
            }
            entry.grabbedByAutoplay = grab != null && grab.HasEverGrabbed;
            // Example: 204,800 positive bytes over 100 frames is 200 KB, or 2 KB per frame,
            // exactly the limit Finish allows. Max(1, …) avoids dividing by zero.
            entry.gcAllocKbPerFrame = (float)(_gcAllocBytes / 1024d / Mathf.Max(1, _gameFrames.Count));
            _gcAllocBytes = 0d;
            // Clearing _curEntry stops the LateUpdate probes before EvaluateDesignCriteria reads
            // the radius and hand reach.
            _curEntry = null;
            FillFrameStats(entry);

            // Synthetic hands are turned off before the exit button is pressed.
            _input.UseSyntheticHands = false;
            EvaluateDesignCriteria(entry, session, grab);

            _report.entries.Add(entry);
            // The check uses a fixed 30 s and does not depend on PlaySeconds; a shorter
            // PlaySeconds makes the window shorter in practice.
            if (entry.firstRewardSeconds >= 0f && entry.firstRewardSeconds <= 30f)
            {
                _report.rewardedWithin30s++;
            }
            if (entry.grabbedByAutoplay)
            {
                _report.grabbedByAutoplay++;
            }
            if (entry.won)
            {
                _report.wins++;
            }
            if (entry.propNaN)
            {
                _report.propNaN++;
            }
            // spawned is increased only here, after a session with a prop existed, so it equals
            // the number of games that reached play.
            _report.spawned++;
            Debug.Log("[STRESS] game " + game.Slug + " (" + game.Objective + ") reward@"
                + entry.firstRewardSeconds.ToString("F1") + "s score=" + entry.scoreAt30s.ToString("F1")
                + "/" + entry.target.ToString("F0") + " grabbed=" + entry.grabbedByAutoplay
                + (entry.lost ? " LOST:" + entry.loseReason : "")
                + " p99=" + entry.frameP99Ms.ToString("F1") + "ms"
                + " radius=" + entry.playRadiusMeters.ToString("F2") + " far=" + entry.farthestRenderer);
        }

        /// <summary>
        /// Returns the largest horizontal reach of any enabled mesh or skinned-mesh renderer under
        /// root: the flat distance from root to the bounds centre plus the larger of the x and z
        /// half-extents. Example: a centre 0.2 m to the side with extents x 0.05 and z 0.1 gives
        /// 0.3 m. who names the winner as parent/name; if nothing qualifies, it stays empty and the
        /// result is 0.
        /// </summary>
        static float MeasurePlayRadius(Transform root, out string who)
        {
            float best = 0f;
            who = "";
            Vector3 origin = root.position;
            // false excludes renderers on inactive objects; disabled renderers are skipped just
            // below.
            var all = root.GetComponentsInChildren<Renderer>(false);
            foreach (Renderer r in all)
            {
                if (r == null || !r.enabled)
                {
                    continue;
                }
                // geometry only
                if (!(r is MeshRenderer || r is SkinnedMeshRenderer))
                {
                    continue;
                }
                Bounds b = r.bounds;
                Vector3 d = b.center - origin;
                // Height is ignored, so tall geometry directly above the root adds nothing to the
                // radius.
                d.y = 0f;
                float reach = d.magnitude + Mathf.Max(b.extents.x, b.extents.z);
                if (reach > best)
                {
                    best = reach;
                    who = r.transform.parent != null
                        ? r.transform.parent.name + "/" + r.name
                        : r.name;
                }
            }
            return best;
        }

        /// <summary>
        /// Judges the comfort limits from the probes and presses the game's exit button as a live
        /// test, which ends the session. It must therefore run after all session state has been
        /// read.
        /// </summary>
        void EvaluateDesignCriteria(StressGameEntry entry, MiniGameSession session, GrabInteractable grab)
        {
            // Head distance is floored at 5 cm. Example: a radius of 0.3 m at 0.6 m gives
            // 2·atan(0.5) ≈ 53.1°, within the 60° limit.
            float dist = Mathf.Max(0.05f, entry.headDistanceMeters);
            entry.angularSpanDeg = 2f * Mathf.Atan(entry.playRadiusMeters / dist) * Mathf.Rad2Deg;
            // The allowed radius grows with built size: size 0.4 gives max(0.32, 0.2 + 0.18) =
            // 0.38 m, and any size under 0.28 m uses the 0.32 m floor.
            float maxRadius = Mathf.Max(0.32f, entry.sizeMeters * 0.5f + 0.18f);
            bool radiusOk = entry.playRadiusMeters <= maxRadius;
            bool handOk = entry.maxHandFromHeadMeters <= 0.85f;
            bool spanOk = entry.angularSpanDeg <= 60f;
            bool distOk = entry.headDistanceMeters <= 0.85f;
            // seatedOk needs all four checks; busStopPass below uses only the radius and
            // hand-reach checks.
            entry.seatedOk = radiusOk && handOk && spanOk && distOk;

            if (session != null && session.Built != null)
            {
                // true includes inactive buttons; if several match by name or Id, the last one in
                // hierarchy order is used.
                WorldButton[] buttons = session.Built.Root.transform.GetComponentsInChildren<WorldButton>(true);
                WorldButton exitButton = null;
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (buttons[i].gameObject.name == "GameExit" || buttons[i].Id == "GameExit")
                    {
                        exitButton = buttons[i];
                    }
                }
                if (exitButton != null && session.Built.Prop != null)
                {
                    // Clearance is the gap between the button edge and the prop's grab sphere,
                    // with 0.1 m assumed when the prop has no GrabInteractable. Example: 0.3 m
                    // apart with button width 0.1 and grab 0.1 gives 0.3 − 0.05 − 0.1 = 0.15 m.
                    float grabR = grab != null ? grab.GrabRadiusMeters : 0.1f;
                    float buttonR = exitButton.Size.x * 0.5f;
                    entry.exitClearanceMeters = Vector3.Distance(exitButton.transform.position, session.Built.Prop.position)
                        - buttonR - grabR;
                    // The press is checked synchronously: the button counts as working only if the
                    // host reports not being in a game right after Press returns.
                    exitButton.Press();
                    entry.exitButtonWorked = !_host.InGame;
                }
            }

            if (entry.seatedOk)
            {
                _report.airplaneSeatPass++;
            }
            if (radiusOk && entry.maxHandFromHeadMeters <= 0.85f)
            {
                _report.busStopPass++;
            }
            if (entry.exitButtonWorked)
            {
                _report.exitButtonPass++;
            }
            // The worst radius and span across games are reported but not judged.
            if (entry.playRadiusMeters > _report.worstPlayRadiusMeters)
            {
                _report.worstPlayRadiusMeters = entry.playRadiusMeters;
            }
            if (entry.angularSpanDeg > _report.worstAngularSpanDeg)
            {
                _report.worstAngularSpanDeg = entry.angularSpanDeg;
            }
        }

        /// <summary>
        /// Leaves the entry's frame fields untouched when no frames were recorded. The percentile
        /// index is floor(count × 0.99), clamped to the last element; 250 frames gives index 247.
        /// </summary>
        void FillFrameStats(StressGameEntry entry)
        {
            if (_gameFrames.Count == 0)
            {
                return;
            }
            // Sorting a copy leaves _gameFrames in arrival order.
            var sorted = new List<float>(_gameFrames);
            sorted.Sort();
            float sum = 0f;
            for (int i = 0; i < sorted.Count; i++)
            {
                sum += sorted[i];
            }
            entry.frameAvgMs = sum / sorted.Count;
            entry.frameP99Ms = sorted[Mathf.Clamp((int)(sorted.Count * 0.99f), 0, sorted.Count - 1)];
            entry.frameMaxMs = sorted[sorted.Count - 1];
        }

        /// <summary>
        /// Runs the hub's gesture entry path for presets 1 to 5: simulate the gesture, check that a
        /// preview matched a game, confirm, and time how long a session takes to appear.
        /// </summary>
        IEnumerator EnterFlow()
        {
            float totalPlay = 0f;
            // Every attempt increases the total, so Finish expects all five presets to succeed.
            for (int preset = 1; preset <= 5; preset++)
            {
                _report.enterPresetsTotal++;
                _input.UseSyntheticHands = false;
                if (_host.InGame)
                {
                    _host.Exit();
                }
                // One frame passes after any exit, and two more after the preset, before the
                // preview is checked.
                yield return null;
                _hub.SimulatePreset(preset);
                yield return null;
                yield return null;
                if (!_hub.HasPreview || !_hub.PreviewMatch.HasGame)
                {
                    _failures.Add("preset " + preset + " produced no matched game");
                    // A preset with no matched game is cancelled and skipped without being timed.
                    _hub.CancelPreview();
                    continue;
                }
                float playT = 0f;
                _hub.ConfirmConversion();
                // playT measures real seconds from confirm until a session exists, capped at 4 s;
                // only successful presets add to the average.
                while (_host.Session == null && playT < 4f)
                {
                    playT += Time.unscaledDeltaTime;
                    yield return null;
                }
                if (_host.Session == null)
                {
                    _failures.Add("preset " + preset + " confirm did not start a game");
                    // A failed confirm leaves the current state as it is; the next iteration exits
                    // if the host is still in a game.
                    continue;
                }
                totalPlay += playT;
                _report.enterPresetsOk++;
                yield return null;
                _host.Exit();
                yield return null;
            }
            // Average enter-to-play time over successful presets, or -1 when none succeeded.
            _report.enterToPlaySeconds = _report.enterPresetsOk > 0 ? totalPlay / _report.enterPresetsOk : -1f;
        }

        /// <summary>
        /// Waits up to 3 real seconds for the host to leave the game, then 50 ms more. A host that
        /// never leaves is not reported here.
        /// </summary>
        IEnumerator ExitAndSettle()
        {
            if (_host.InGame)
            {
                _host.Exit();
            }
            _input.UseSyntheticHands = false;
            float wait = 0f;
            while (_host.InGame && wait < 3f)
            {
                wait += Time.unscaledDeltaTime;
                yield return null;
            }
            yield return new WaitForSecondsRealtime(0.05f);
        }

        /// <summary>
        /// Used before memory snapshots and between misuse cases; its real-time waits keep it
        /// independent of TimeScale, with the unload and collection placed between the two waits.
        /// </summary>
        IEnumerator Settle()
        {
            if (_host.InGame)
            {
                _host.Exit();
            }
            yield return new WaitForSecondsRealtime(0.5f);
            // give deferred-destroyed scenes a chance to actually leave
            Resources.UnloadUnusedAssets();
            GC.Collect();
            yield return new WaitForSecondsRealtime(0.3f);
        }

        /// <summary>
        /// Launches each catalog game in turn, holds it for six frames with no play input and exits
        /// it. A spawn timeout counts as a hang and a failure in either mode; counted only controls
        /// churnLaunches.
        /// </summary>
        IEnumerator ChurnPass(bool counted)
        {
            foreach (GameDefinition game in GameCatalog.All)
            {
                _hub.LaunchGame(game);
                float wait = 0f;
                while (_host.Session == null && wait < 6f)
                {
                    wait += Time.unscaledDeltaTime;
                    yield return null;
                }
                if (_host.Session == null)
                {
                    _report.hangs++;
                    _failures.Add("churn spawn timeout: " + game.Slug);
                }
                else
                {
                    for (int i = 0; i < 6; i++)
                    {
                        yield return null;
                    }
                }
                // Exit follows without waiting for the host to become idle, and the next launch
                // comes one frame later.
                if (_host.InGame)
                {
                    _host.Exit();
                }
                if (counted)
                {
                    _report.churnLaunches++;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Indexes games 0 to 7, so it needs at least eight catalog games. errorsBefore lets it
        /// report error logs raised during these cases separately, although they also count toward
        /// the run-wide errorLogs.
        /// </summary>
        IEnumerator AbuseCases()
        {
            IReadOnlyList<GameDefinition> games = GameCatalog.All;
            int errorsBefore = _errorCount;

            // 1. exit while idle must be a harmless no-op
            Abuse("exit-when-idle", () => { _host.Exit(); });
            yield return null;

            // 2. double launch
            Abuse("double-launch", () =>
            {
                _hub.LaunchGame(games[0]);
                _hub.LaunchGame(games[0]);
            });
            // WaitSession waits for a session but does not require one, so a case that never
            // spawns passes unless it logs an error or throws.
            yield return WaitSession(5f);
            yield return Settle();

            // 3. launch over a running session
            Abuse("launch-over-running", () => { _hub.LaunchGame(games[1]); });
            yield return WaitSession(5f);
            Abuse("launch-over-running-2", () => { _hub.LaunchGame(games[2]); });
            yield return WaitSession(5f);
            yield return Settle();

            // 4. exit during conversion
            Abuse("exit-during-conversion", () =>
            {
                _hub.LaunchGame(games[3]);
                // Exit comes in the same call as the launch, before any frame has passed.
                _host.Exit();
            });
            yield return new WaitForSecondsRealtime(0.3f);
            yield return Settle();

            // 5. exit then immediate relaunch
            Abuse("exit-relaunch", () => { _hub.LaunchGame(games[4]); });
            yield return WaitSession(5f);
            Abuse("exit-relaunch-2", () =>
            {
                _host.Exit();
                _hub.LaunchGame(games[5]);
            });
            yield return WaitSession(5f);
            yield return Settle();

            // 6. emergency cleanup mid session
            Abuse("emergency-cleanup", () => { _hub.LaunchGame(games[6]); });
            yield return WaitSession(5f);
            // Emergency cleanup is followed only by a short real-time wait, not by Settle.
            Abuse("emergency-cleanup-2", () => { _host.EmergencyCleanup(); });
            yield return new WaitForSecondsRealtime(0.3f);

            // 7. hand-tracking loss mid round
            Abuse("hand-tracking-loss", () => { _hub.LaunchGame(games[7]); });
            yield return WaitSession(5f);
            // Synthetic hands are disabled while the session from case 7 keeps running; the next
            // case depends on that session still being alive.
            _input.UseSyntheticHands = false;
            yield return new WaitForSecondsRealtime(0.5f);

            // 8. rapid pause/restart spam
            if (_host.Session != null)
            {
                // Both spam cases run only when a session survived the hand loss; otherwise they
                // are skipped and not counted as cases.
                Abuse("pause-spam", () =>
                {
                    // All nine toggles, and the five restarts below, happen within one frame with
                    // no yield between them.
                    for (int i = 0; i < 9; i++)
                    {
                        _host.Session.TogglePause();
                    }
                });
                Abuse("restart-spam", () =>
                {
                    for (int i = 0; i < 5; i++)
                    {
                        _host.Session.Restart();
                    }
                });
            }
            yield return Settle();

            // 9. preset spam while nothing is playing
            Abuse("preset-spam", () =>
            {
                // Each preset is simulated and cancelled in the same frame and never confirmed.
                for (int p = 1; p <= 5; p++)
                {
                    _hub.SimulatePreset(p);
                    _hub.CancelPreview();
                }
            });
            yield return null;

            if (_errorCount > errorsBefore)
            {
                _failures.Add("abuse produced " + (_errorCount - errorsBefore) + " error log(s)");
            }
        }

        /// <summary>
        /// The timeout is in real seconds, and four extra frames follow whether or not a session
        /// appeared, so the caller cannot tell which happened.
        /// </summary>
        IEnumerator WaitSession(float timeout)
        {
            float wait = 0f;
            while (_host.Session == null && wait < timeout)
            {
                wait += Time.unscaledDeltaTime;
                yield return null;
            }
            for (int i = 0; i < 4; i++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Runs an action synchronously and records any thrown exception as an abuse failure, so
        /// the exception does not stop the coroutine. Errors that occur in later frames are seen
        /// only through the log hook.
        /// </summary>
        void Abuse(string name, System.Action action)
        {
            _report.abuseCases++;
            try
            {
                action();
            }
            catch (Exception e)
            {
                _report.abuseFailures++;
                _failures.Add("abuse '" + name + "' threw " + e.GetType().Name + ": " + e.Message);
            }
        }

        void CaptureMemory(bool baseline)
        {
            // GC.Collect runs first, and GetTotalMemory(true) also waits for a collection, so the
            // managed figure excludes garbage.
            GC.Collect();
            // The transform count includes inactive objects; materials and meshes come from
            // Resources.FindObjectsOfTypeAll, which also lists loaded assets that are in no scene.
            int transforms = FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
            Material[] mats = Resources.FindObjectsOfTypeAll<Material>();
            Mesh[] meshes = Resources.FindObjectsOfTypeAll<Mesh>();
            float managedMb = GC.GetTotalMemory(true) / (1024f * 1024f);
            // The native figure is Unity's total allocated memory in MB; both memory values are
            // reported but not judged.
            float nativeMb = UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / (1024f * 1024f);
            if (baseline)
            {
                _report.transformsBaseline = transforms;
                _report.materialsBaseline = mats.Length;
                _report.meshesBaseline = meshes.Length;
                _report.managedMemMbBaseline = managedMb;
                _report.nativeMemMbBaseline = nativeMb;
            }
            else
            {
                _report.transformsAfter = transforms;
                _report.materialsAfter = mats.Length;
                _report.meshesAfter = meshes.Length;
                _report.managedMemMbAfter = managedMb;
                _report.nativeMemMbAfter = nativeMb;
            }
        }

        /// <summary>
        /// Called once, at the end of Run or at one of its early exits. Recording and the log hook
        /// stop first, so nothing logged while judging or writing is counted.
        /// </summary>
        void Finish()
        {
            _recording = false;
            Application.logMessageReceived -= OnLog;
            Time.timeScale = 1.0f;

            if (_report != null)
            {
                _report.errorLogs = _errorCount;
                _report.errorSamples = _errors.ToArray();
                _report.totalFrames = _allFrames.Count;
                if (_allFrames.Count > 0)
                {
                    var sorted = new List<float>(_allFrames);
                    sorted.Sort();
                    float sum = 0f;
                    int over = 0;
                    for (int i = 0; i < sorted.Count; i++)
                    {
                        sum += sorted[i];
                        // 16.6 ms is one 60 Hz frame, measured in unscaled time.
                        if (sorted[i] > 16.6f)
                        {
                            over++;
                        }
                    }
                    _report.frameAvgMs = sum / sorted.Count;
                    // Example: 2000 frames give index 1900 for p95 and 1980 for p99.
                    _report.frameP95Ms = sorted[Mathf.Clamp((int)(sorted.Count * 0.95f), 0, sorted.Count - 1)];
                    _report.frameP99Ms = sorted[Mathf.Clamp((int)(sorted.Count * 0.99f), 0, sorted.Count - 1)];
                    _report.frameMaxMs = sorted[sorted.Count - 1];
                    _report.framesOver16_6ms = over;
                }

                // judgements — full runs only, or a filtered run would fail on its own filter
                if (_only == null)
                {
                    if (_report.exitButtonPass != _report.spawned)
                    {
                        _failures.Add("EXIT button failed in " + (_report.spawned - _report.exitButtonPass) + " games");
                    }
                    if (_report.enterPresetsOk != _report.enterPresetsTotal)
                    {
                        _failures.Add("gesture entry flow failed: " + _report.enterPresetsOk + "/" + _report.enterPresetsTotal);
                    }
                    if (_report.rewardedWithin30s != _report.spawned)
                    {
                        _failures.Add("no reward within 30 s in " + (_report.spawned - _report.rewardedWithin30s) + " games");
                    }
                    if (_report.busStopPass != _report.spawned)
                    {
                        _failures.Add("bus-stop footprint/reach exceeded in " + (_report.spawned - _report.busStopPass) + " games");
                    }
                    if (_report.airplaneSeatPass != _report.spawned)
                    {
                        _failures.Add("airplane-seat criteria failed in " + (_report.spawned - _report.airplaneSeatPass) + " games");
                    }
                    for (int i = 0; i < _report.entries.Count; i++)
                    {
                        StressGameEntry entry = _report.entries[i];
                        if (entry.gcAllocKbPerFrame > 2.0f)
                        {
                            _failures.Add("GC allocation " + entry.gcAllocKbPerFrame.ToString("F2") + " KB/frame in " + entry.slug);
                        }
                    }
                    // A run-wide p99 over 3 ms fails the run; it covers every recorded frame, not
                    // only play.
                    if (_report.frameP99Ms > 3.0f)
                    {
                        _failures.Add("p99 CPU frame cost " + _report.frameP99Ms.ToString("F2")
                            + " ms is too high for a ~4x slower Quest CPU at 72 Hz");
                    }
                }
                // This check applies to filtered runs too, where games was reset to the number of
                // names in the filter.
                if (_report.spawned != _report.games)
                {
                    _failures.Add("spawned " + _report.spawned + "/" + _report.games);
                }
                if (_report.propNaN > 0)
                {
                    _failures.Add("NaN prop transform in " + _report.propNaN + " games");
                }
                if (_report.errorLogs > 0)
                {
                    _failures.Add(_report.errorLogs + " error/exception log(s) during run");
                }
                if (_report.abuseFailures > 0)
                {
                    _failures.Add(_report.abuseFailures + " abuse case exception(s)");
                }
                // leak check: hierarchy must return to baseline, materials and meshes within a margin
                if (_report.transformsAfter - _report.transformsBaseline > 3)
                {
                    _failures.Add("transform leak: " + _report.transformsBaseline + " -> " + _report.transformsAfter);
                }
                if (_report.materialsAfter - _report.materialsBaseline > 30)
                {
                    _failures.Add("material leak: " + _report.materialsBaseline + " -> " + _report.materialsAfter);
                }
                if (_report.meshesAfter - _report.meshesBaseline > 30)
                {
                    _failures.Add("mesh leak: " + _report.meshesBaseline + " -> " + _report.meshesAfter);
                }

                _report.failures = _failures.ToArray();
                // passed is true only when no failure was recorded anywhere in the run.
                _report.passed = _failures.Count == 0;

                try
                {
                    // The file is overwritten on every run; a write failure is only logged as a
                    // warning and does not change the result or the exit code.
                    string path = Path.Combine(Application.persistentDataPath, "shapeforge_stress.json");
                    File.WriteAllText(path, JsonUtility.ToJson(_report, true));
                    Debug.Log("[STRESS] report: " + path);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[STRESS] could not write report: " + e.Message);
                }
                Debug.Log("[STRESS] RESULT"
                    + " passed=" + _report.passed
                    + " spawned=" + _report.spawned + "/" + _report.games
                    + " rewarded30s=" + _report.rewardedWithin30s
                    + " grabbed=" + _report.grabbedByAutoplay
                    + " wins=" + _report.wins
                    + " errors=" + _report.errorLogs
                    + " hangs=" + _report.hangs
                    + " frame avg=" + _report.frameAvgMs.ToString("F2") + "ms p99=" + _report.frameP99Ms.ToString("F2")
                    + "ms max=" + _report.frameMaxMs.ToString("F1")
                    + "ms over16.6=" + _report.framesOver16_6ms + "/" + _report.totalFrames
                    + " transforms=" + _report.transformsBaseline + "->" + _report.transformsAfter
                    + " materials=" + _report.materialsBaseline + "->" + _report.materialsAfter);
                Debug.Log("[STRESS] DESIGN busStop=" + _report.busStopPass + "/" + _report.spawned
                    + " airplaneSeat=" + _report.airplaneSeatPass + "/" + _report.spawned
                    + " exitButton=" + _report.exitButtonPass + "/" + _report.spawned
                    + " worstRadius=" + _report.worstPlayRadiusMeters.ToString("F2") + "m"
                    + " worstSpan=" + _report.worstAngularSpanDeg.ToString("F0") + "deg"
                    + " enter=" + _report.enterPresetsOk + "/" + _report.enterPresetsTotal
                    + " enterToPlay=" + _report.enterToPlaySeconds.ToString("F2") + "s");
                foreach (string f in _failures)
                {
                    Debug.Log("[STRESS] FAILURE: " + f);
                }
            }

            if (AutoQuit)
            {
                // A null report, from a run that stopped before Run created it, quits with code 1.
                Application.Quit(_report != null && _report.passed ? 0 : 1);
            }
        }

        // Scripted synthetic right hand, one simple strategy per objective.
        sealed class AutoPlayer
        {
            /// <summary>
            /// Holds the session and its prop and root, captured at construction; Step is called
            /// once per play frame and drives only the right hand, through SetSyntheticHand.
            /// </summary>
            readonly HandInputService _input;
            readonly MiniGameSession _session;
            readonly MiniGameObjective _objective;
            readonly Transform _prop;
            readonly Transform _root;
            /// <summary>
            /// The 0.03 m floor keeps size-scaled offsets and radii from shrinking to zero.
            /// </summary>
            readonly float _size;

            /// <summary>
            /// _hand is the last position sent; MoveToward and the Catch lift both start from it.
            /// </summary>
            Vector3 _hand;
            bool _hasHand;

            // lane state
            float _phaseClock;
            /// <summary>
            /// _phaseClock and _phase drive the Catch state machine, _orbit is the Stir angle in
            /// degrees, and _raceIdx counts checkpoints reached.
            /// </summary>
            int _phase;
            float _orbit;
            int _raceIdx;

            public AutoPlayer(HandInputService input, MiniGameSession session, MiniGameObjective objective)
            {
                _input = input;
                _session = session;
                _objective = objective;
                _prop = session.Built.Prop;
                _root = session.Built.Root.transform;
                _size = Mathf.Max(0.03f, session.Built.SizeMeters);
            }

            void Hand(Vector3 pos, Quaternion rot, bool pinch)
            {
                _hand = pos;
                _hasHand = true;
                _input.SetSyntheticHand(HandSide.Right, pos, rot, pinch);
            }

            /// <summary>
            /// Moves from the last sent position toward target by at most speed × dt metres; before
            /// any hand has been sent, it starts at the target. Example: 0.55 m/s at dt 0.03 moves
            /// at most 1.65 cm per frame.
            /// </summary>
            Vector3 MoveToward(Vector3 target, float speed, float dt)
            {
                if (!_hasHand)
                {
                    _hand = target;
                }
                return Vector3.MoveTowards(_hand, target, speed * dt);
            }

            // nearest child of the game root whose name starts with the prefix
            Transform FindChild(string prefix, bool activeOnly, Vector3 near)
            {
                Transform best = null;
                float bestDist = float.MaxValue;
                // Only direct children of the root are searched, and activeSelf ignores the
                // parent's state. It returns null when nothing matches, and a tie keeps the first
                // child found.
                for (int i = 0; i < _root.childCount; i++)
                {
                    Transform child = _root.GetChild(i);
                    if (!child.name.StartsWith(prefix))
                    {
                        continue;
                    }
                    if (activeOnly && !child.gameObject.activeSelf)
                    {
                        continue;
                    }
                    float d = Vector3.Distance(child.position, near);
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = child;
                    }
                }
                return best;
            }

            /// <summary>
            /// Places the right hand each frame from the prop's current position. Several
            /// strategies first hover on the prop without pinching for 0.4 s.
            /// </summary>
            public void Step(float t, float dt)
            {
                if (_prop == null)
                {
                    return;
                }
                Vector3 p = _prop.position;
                Quaternion identity = Quaternion.identity;

                switch (_objective)
                {
                    case MiniGameObjective.Spin:
                    {
                        if (t < 0.4f)
                        {
                            Hand(p, identity, false);
                        }
                        else
                        {
                            // Yaw grows by 600 degrees per scaled second while pinched, so at t =
                            // 1 s the angle is 600°.
                            Hand(p, Quaternion.Euler(0f, t * 600f, 0f), true);
                        }
                        break;
                    }
                    case MiniGameObjective.Balance:
                        // The hand hovers 12 cm above the prop and 10 cm toward −z, never
                        // pinching.
                        Hand(p + new Vector3(0f, 0.12f, -0.1f), identity, false);
                        break;
                    case MiniGameObjective.Catch:
                        PlayCatch(t, dt, p);
                        break;
                    case MiniGameObjective.Stir:
                    {
                        // The hand orbits at 420°/s on a horizontal circle of radius 0.65 × size
                        // around the prop; size 0.2 gives 13 cm.
                        _orbit += 420f * dt;
                        float orbitR = _size * 0.65f;
                        Hand(p + new Vector3(
                                Mathf.Cos(_orbit * Mathf.Deg2Rad) * orbitR, 0f,
                                Mathf.Sin(_orbit * Mathf.Deg2Rad) * orbitR),
                            identity, false);
                        break;
                    }
                    case MiniGameObjective.Aim:
                        PlayAim(t, dt);
                        break;
                    case MiniGameObjective.Defend:
                        // Defend here, and Steady below, keep the hand above the prop by 0.2 and
                        // 0.4 times size, never pinching.
                        Hand(p + Vector3.up * (_size * 0.2f), identity, false);
                        break;
                    case MiniGameObjective.Collect:
                        PlayCarry("Pickup", true, t, dt, p);
                        break;
                    case MiniGameObjective.Steady:
                        Hand(p + new Vector3(0f, _size * 0.4f, 0f), identity, false);
                        break;
                    case MiniGameObjective.Pour:
                    {
                        if (t < 0.4f)
                        {
                            Hand(p, identity, false);
                        }
                        else
                        {
                            // The tilt grows at 200°/s from t = 0.4 and reaches its 110° cap at t
                            // = 0.95 s.
                            Quaternion tilt = Quaternion.Euler(0f, 0f, Mathf.Min(110f, (t - 0.4f) * 200f));
                            Hand(p, tilt, true);
                        }
                        break;
                    }
                    case MiniGameObjective.Race:
                        PlayRace(t, dt, p);
                        break;
                    default:
                        // Objectives not listed hold the hand on the prop and pinch after 0.4 s.
                        Hand(p, identity, t > 0.4f);
                        break;
                }
            }

            /// <summary>
            /// After 0.4 s, pinches and drags the hand at 0.55 m/s toward the nearest child named
            /// with the prefix, measured from the prop; with no such child, the hand stays on the
            /// prop.
            /// </summary>
            void PlayCarry(string prefix, bool activeOnly, float t, float dt, Vector3 p)
            {
                Quaternion identity = Quaternion.identity;
                if (t < 0.4f)
                {
                    Hand(p, identity, false);
                    return;
                }
                Transform target = FindChild(prefix, activeOnly, p);
                Vector3 goal = target != null ? target.position : p;
                Hand(MoveToward(goal, 0.55f, dt), identity, true);
            }

            /// <summary>
            /// Builds the text for the verbose diag line: the objective, race index and last hand
            /// position, plus the nearest active Pickup's name, its distance from the prop and how
            /// many Pickup children are active, when one exists.
            /// </summary>
            public string Describe()
            {
                Transform pk = FindChild("Pickup", true, _prop.position);
                int active = 0;
                for (int i = 0; i < _root.childCount; i++)
                {
                    if (_root.GetChild(i).name.StartsWith("Pickup") && _root.GetChild(i).gameObject.activeSelf)
                    {
                        active++;
                    }
                }
                return _objective + " raceIdx=" + _raceIdx
                    + " hand=" + _hand.ToString("F3")
                    + (pk != null ? " nearestPickup=" + pk.name + "@"
                        + Vector3.Distance(pk.position, _prop.position).ToString("F3") + " active=" + active : "");
            }

            void PlayRace(float t, float dt, Vector3 p)
            {
                Quaternion identity = Quaternion.identity;
                if (t < 0.4f)
                {
                    Hand(p, identity, false);
                    return;
                }
                // Checkpoint0 to Checkpoint3 are visited in turn, using the index modulo 4.
                Transform cp = _root.Find("Checkpoint" + (_raceIdx % 4));
                Vector3 goal = cp != null ? cp.position : p;
                // The next checkpoint is taken once the prop is within 0.8 × size/2: size 0.3
                // gives 0.12 m. The hand still moves toward the old goal in this frame.
                if (cp != null && Vector3.Distance(p, goal) < _size * 0.5f * 0.8f)
                {
                    _raceIdx++;
                }
                Hand(MoveToward(goal, 0.55f, dt), identity, true);
            }

            /// <summary>
            /// Never pinches. The hand sits 0.9 × size above the prop and 1.2 × size toward −z,
            /// facing the nearest active AimTarget child, or +z when there is none.
            /// </summary>
            void PlayAim(float t, float dt)
            {
                // point the hand at the nearest active target
                Transform target = FindChild("AimTarget", true, _prop.position);
                Vector3 handPos = _prop.position + new Vector3(0f, _size * 0.9f, -_size * 1.2f);
                Vector3 dir = target != null ? target.position - handPos : Vector3.forward;
                // A near-zero direction gives LookRotation nothing to face, so +z is used instead.
                if (dir.sqrMagnitude < 0.000001f)
                {
                    dir = Vector3.forward;
                }
                Hand(handPos, Quaternion.LookRotation(dir.normalized, Vector3.up), false);
            }

            // grab, lift, release while rising, then catch it on the way down and repeat
            void PlayCatch(float t, float dt, Vector3 p)
            {
                Quaternion identity = Quaternion.identity;
                // _phaseClock counts scaled time within the current phase and is reset on every
                // transition.
                _phaseClock += dt;
                GrabInteractable grab = _prop.GetComponent<GrabInteractable>();
                switch (_phase)
                {
                    case 0:
                        // Phase 0 hovers on the prop, pinches after 0.3 s and moves to phase 1 at
                        // 0.6 s.
                        Hand(p, identity, _phaseClock > 0.3f);
                        if (_phaseClock > 0.6f)
                        {
                            _phase = 1;
                            _phaseClock = 0f;
                        }
                        break;
                    case 1:
                        // Phase 1 lifts at 1.8 m/s while pinched until the hand is more than 1.5 ×
                        // size + 4 cm above the root; for size 0.2 that is 0.34 m.
                        Hand(_hand + Vector3.up * (1.8f * dt), identity, true);
                        if (_hand.y > _session.Built.Root.transform.position.y + _size * 1.5f + 0.04f)
                        {
                            _phase = 2;
                            _phaseClock = 0f;
                        }
                        break;
                    case 2:
                        // Phase 2 releases the pinch but keeps rising at 1.4 m/s for 0.25 s.
                        Hand(_hand + Vector3.up * (1.4f * dt), identity, false);
                        if (_phaseClock > 0.25f)
                        {
                            _phase = 3;
                            _phaseClock = 0f;
                        }
                        break;
                    case 3:
                    {
                        // Phase 3 moves at 2.5 m/s to wait 1 × size above the root under the prop
                        // and pinches once the falling prop comes within 10 cm, catching it on the
                        // way down. Held, the hand lowers it and lifts again in phase 1 once it is
                        // below 0.8 × size; with nothing held after 1.8 s it restarts at phase 0.
                        float height = p.y - _root.position.y;
                        bool held = grab != null && grab.IsHeld;
                        bool falling = grab != null && grab.Body != null && grab.Body.linearVelocity.y < 0f;
                        Vector3 under = new Vector3(p.x, _root.position.y + _size, p.z);
                        Hand(MoveToward(held ? _hand + Vector3.down * 0.05f : under, 2.5f, dt), identity,
                            held || (falling && Vector3.Distance(_hand, p) < 0.1f));
                        if (held && height < _size * 0.8f)
                        {
                            _phase = 1;
                            _phaseClock = 0f;
                        }
                        else if (!held && _phaseClock > 1.8f)
                        {
                            _phase = 0;
                            _phaseClock = 0f;
                        }
                        break;
                    }
                }
            }
        }
    }
}
