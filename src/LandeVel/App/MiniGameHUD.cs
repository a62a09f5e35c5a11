/*
 * Builds and drives a floating score panel for one mini-game. Create parents a new object above a
 * board, and Build spawns a backdrop, an accent edge, five labels and a progress bar. Game code
 * then pushes values through the setters, which cache what is shown so that per-frame calls only
 * touch a label when its value changes. Update eases the bar toward the latest score fraction and
 * animates the score pop and the low-time pulse. LateUpdate turns the whole panel toward the main
 * camera every frame.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Mini-game HUD panel: title, score / target, timer and a progress bar.
    /// The panel itself is billboarded to face the player.
    /// </summary>
    public sealed class MiniGameHUD : MonoBehaviour
    {
        public WorldLabel Title;
        public WorldLabel Score;
        public WorldLabel Timer;
        public WorldLabel Hint;
        public WorldLabel Status;
        public Transform Panel;
        public Transform BarFill;

        private Camera _camera;
        private float _displayFill;
        private float _targetFill;
        private float _barWidth = 0.2f;

        /// <summary>
        /// int.MinValue means nothing has been shown yet. The first SetScore and SetTimer calls
        /// therefore always write, and the first score does not trigger a pop.
        /// </summary>
        private int _lastScore = int.MinValue;
        private int _lastTarget = int.MinValue;
        private int _lastTimer = int.MinValue;
        private float _scorePop;
        private string _lastHint;
        private string _lastStatus;

        public static MiniGameHUD Create(Transform parent, string title, float boardSize, Color accent)
        {
            var go = new GameObject("HUD");
            go.transform.SetParent(parent, false);
            // Height grows with the board: a 0.2 board puts the HUD 0.38 + 0.23 = 0.61 above the
            // parent.
            go.transform.localPosition = new Vector3(0f, 0.38f + boardSize * 1.15f, 0f);
            var hud = go.AddComponent<MiniGameHUD>();
            hud.Build(title, accent, boardSize);
            return hud;
        }

        private void Build(string title, Color accent, float boardSize)
        {
            // Width is 3.2 times the board size, held between 0.32 and 0.5. For example, a 0.12
            // board gives a panel 0.384 wide and 0.238 tall, with a bar 0.315 wide.
            float width = Mathf.Clamp(boardSize * 3.2f, 0.32f, 0.5f);
            float height = width * 0.62f;
            _barWidth = width * 0.82f;

            // Panel backdrop
            var panel = new GameObject("Panel");
            panel.transform.SetParent(transform, false);
            // Small z offsets keep the stacked quads out of each other's plane.
            panel.transform.localPosition = new Vector3(0f, 0f, 0.004f);
            panel.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Quad;
            panel.AddComponent<MeshRenderer>().material =
                MaterialLibrary.Transparent(new Color(0.03f, 0.045f, 0.07f, 1f), 0.72f);
            panel.transform.localScale = new Vector3(width, height, 1f);
            Panel = panel.transform;

            // accent edge line
            var edge = new GameObject("Edge");
            edge.transform.SetParent(transform, false);
            edge.transform.localPosition = new Vector3(0f, 0f, 0.005f);
            edge.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Quad;
            edge.AddComponent<MeshRenderer>().material = MaterialLibrary.Transparent(accent, 0.3f);
            edge.transform.localScale = new Vector3(width * 1.035f, height * 1.06f, 1f);

            // Labels
            Title = WorldLabel.Create("Title", transform, title, height * 0.16f, Color.white,
                new Vector3(0f, height * 0.3f, 0f), Quaternion.Euler(0f, 0f, 0f));
            // A long title would overhang the panel, so it is shrunk to 90% of the panel's width.
            float titleWidth = Title.Renderer.localBounds.size.x * Title.transform.localScale.x;
            if (titleWidth > width * 0.9f) Title.SetScaleMultiplier(width * 0.9f / titleWidth);
            Score = WorldLabel.Create("Score", transform, "0 / 120", height * 0.11f, accent,
                new Vector3(0f, height * 0.11f, 0f));
            Timer = WorldLabel.Create("Timer", transform, "80 s", height * 0.1f,
                new Color(0.85f, 0.9f, 1f), new Vector3(0f, height * 0.02f, 0f));
            Hint = WorldLabel.Create("Hint", transform, "", height * 0.075f,
                new Color(0.75f, 0.82f, 0.9f), new Vector3(0f, -height * 0.1f, 0f));
            Status = WorldLabel.Create("Status", transform, "", height * 0.085f,
                Color.white, new Vector3(0f, -height * 0.23f, 0f));

            // Progress bar background + fill
            var barBg = new GameObject("BarBg");
            barBg.transform.SetParent(transform, false);
            barBg.transform.localPosition = new Vector3(0f, -height * 0.35f, 0f);
            barBg.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Quad;
            barBg.AddComponent<MeshRenderer>().material =
                MaterialLibrary.Transparent(new Color(0.2f, 0.25f, 0.35f, 1f), 0.7f);
            barBg.transform.localScale = new Vector3(_barWidth, height * 0.035f, 1f);

            var fill = new GameObject("BarFill");
            fill.transform.SetParent(transform, false);
            // The fill starts at the bar's left end with near-zero width. Update widens it by
            // keeping its centre half its width to the right of that end.
            fill.transform.localPosition = new Vector3(-_barWidth * 0.5f, -height * 0.35f, -0.002f);
            fill.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Quad;
            fill.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(accent, 1.2f);
            fill.transform.localScale = new Vector3(0.001f, height * 0.03f, 1f);
            BarFill = fill.transform;

            _camera = Camera.main;
            // Opening pop from 84% to full size over 0.5 s. The tween is keyed to this component,
            // which is what OnDestroy cancels.
            transform.localScale = Vector3.one * 0.84f;
            Tweener.Play(this, 0.5f, t => transform.localScale = Vector3.one * Mathf.Lerp(0.84f, 1f, t), EaseType.OutBack);
        }

        public void SetScore(float value, float target)
        {
            int rounded = Mathf.RoundToInt(value);
            int roundedTarget = Mathf.RoundToInt(target);
            // The fill fraction is refreshed even when the rounded text is unchanged. A target
            // below 1 counts as 1, so 30 of 120 gives 0.25 and 0.5 of 0 gives 0.5.
            _targetFill = Mathf.Clamp01(value / Mathf.Max(1f, target));
            if (_lastScore == rounded && _lastTarget == roundedTarget) return;
            // A pop is queued only for changes after the first display.
            if (_lastScore != int.MinValue) _scorePop = 1f;
            _lastScore = rounded; _lastTarget = roundedTarget;
            Score.SetText(rounded + " / " + roundedTarget);
        }

        public void SetTimer(float seconds)
        {
            // Rounds up, so 14.2 s shows "15 s". Negative time shows 0.
            int rounded = Mathf.CeilToInt(Mathf.Max(0f, seconds));
            if (_lastTimer == rounded) return;
            _lastTimer = rounded;
            Timer.SetText(rounded + " s");
            // The colour is set only when the shown number changes, using the raw seconds at that
            // moment.
            Timer.SetColor(seconds < 15f ? new Color(1f, 0.45f, 0.4f) : new Color(0.85f, 0.9f, 1f));
        }

        public void SetHint(string text)
        {
            if (_lastHint == text) return;
            _lastHint = text;
            Hint.SetText(text);
        }

        public void SetStatus(string text, Color color)
        {
            // Text and colour share one cache key, so a colour change with the same text still
            // updates. For example, "WIN" in pure green gives "WIN|00FF00".
            string key = text + "|" + ColorUtility.ToHtmlStringRGB(color);
            if (_lastStatus == key) return;
            _lastStatus = key;
            Status.SetText(text);
            Status.SetColor(color);
        }

        private void Update()
        {
            if (BarFill == null) return;
            // The bar moves at most 0.75 of its length per second, so going from empty to full
            // takes about 1.33 s.
            _displayFill = Mathf.MoveTowards(_displayFill, _targetFill, Time.deltaTime * 0.75f);
            BarFill.localScale = new Vector3(
                Mathf.Max(0.001f, _barWidth * _displayFill), BarFill.localScale.y, BarFill.localScale.z);
            BarFill.localPosition = new Vector3(
                -_barWidth * 0.5f + _barWidth * _displayFill * 0.5f, BarFill.localPosition.y, BarFill.localPosition.z);

            // The pop falls from 1 to 0 in about 0.29 s. Squaring it makes the score text up to
            // 10% larger, settling back smoothly.
            _scorePop = Mathf.Max(0f, _scorePop - Time.deltaTime * 3.4f);
            if (Score != null) Score.SetScaleMultiplier(1f + 0.1f * _scorePop * _scorePop);

            if (Timer != null)
            {
                // The timer pulses ±6% while the shown value is 0 to 15. The >= 0 test excludes
                // the int.MinValue sentinel that stays until SetTimer is first called.
                bool critical = _lastTimer >= 0 && _lastTimer <= 15;
                Timer.SetScaleMultiplier(critical ? 1f + 0.06f * Mathf.Sin(Time.time * 7f) : 1f);
            }
        }

        private void OnDestroy() => Tweener.Cancel(this);

        private void LateUpdate()
        {
            // Camera.main is looked up again while it is missing, for example when there was no
            // main camera during Build.
            if (_camera == null) _camera = Camera.main;
            if (_camera == null) return;
            Vector3 toward = transform.position - _camera.transform.position;
            // LookRotation needs a nonzero direction, so nothing happens while the camera sits at
            // the panel.
            if (toward.sqrMagnitude < 0.0001f) return;
            // panel always faces the player
            transform.rotation = Quaternion.LookRotation(toward.normalized, Vector3.up);
        }
    }
}
