/*
 * Lets a tracked hand pick up a rigidbody by pinching near it, carry it while the pinch holds, and
 * throw it on release. Each Update either follows the holding hand or looks for the nearest
 * tracked hand within GrabRadiusMeters. It grabs on a new pinch, or on an ongoing pinch well
 * inside the radius. While held, the body is kinematic and the transform eases toward the pointer
 * pose. On release, physics returns and a clamped velocity, from smoothed object motion plus
 * scaled hand velocity, is applied. Setup must supply input and body first, and it records the
 * pose ReturnHome uses.
 */
using System;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Physical grab behaviour: grab the object with a pinch near it, then release to
    /// let it drop and bounce naturally. Release velocity is blended from hand velocity and
    /// the object's own smoothed motion so throws feel physical.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class GrabInteractable : MonoBehaviour
    {
        public HandInputService Input;
        public Rigidbody Body;
        /// <summary>
        /// A new pinch grabs within this radius; an ongoing pinch grabs only within 0.65 of it,
        /// 0.091 m at the default.
        /// </summary>
        public float GrabRadiusMeters = 0.14f;
        /// <summary>
        /// Hand velocity is scaled by ThrowScale on release, then the total is capped at
        /// MaxThrowSpeed.
        /// </summary>
        public float ThrowScale = 0.85f;
        public float MaxThrowSpeed = 5.5f;
        public bool CanGrab = true;

        /// <summary>
        /// Null while free; otherwise, the hand holding the object.
        /// </summary>
        HandSide? _heldBy;
        /// <summary>
        /// Stored in pointer-local space, so the object keeps its place relative to the hand as the
        /// hand turns.
        /// </summary>
        Vector3 _localOffset;
        Quaternion _grabRotation;
        Quaternion _lastHandRotation;
        Vector3 _lastPosition;
        /// <summary>
        /// Per-frame velocity of the object itself, low-pass filtered; it is the base of the throw
        /// velocity.
        /// </summary>
        Vector3 _smoothVelocity;
        float _grabStartTime;
        Transform _home;
        Vector3 _homePosition;
        Quaternion _homeRotation;

        public event Action Grabbed;
        public event Action Released;

        public bool IsHeld => _heldBy.HasValue;
        public bool HasEverGrabbed { get; private set; }
        /// <summary>
        /// Reports Right while nothing holds the object, so check IsHeld first.
        /// </summary>
        public HandSide HeldBy => _heldBy ?? HandSide.Right;

        /// <summary>
        /// Without this call, Update does nothing, because Input and Body stay null.
        /// </summary>
        public void Setup(HandInputService input, Rigidbody body)
        {
            Input = input;
            Body = body;
            _home = transform;
            _homePosition = transform.position;
            _homeRotation = transform.rotation;
            if (Body != null)
            {
                Body.useGravity = true;
                Body.linearDamping = 0.15f;
                Body.angularDamping = 0.2f;
            }
        }

        public void SetHome(Vector3 position, Quaternion rotation)
        {
            _homePosition = position;
            _homeRotation = rotation;
        }

        /// <summary>
        /// Teleports to the home pose, lets go of a holding hand, restores gravity and clears both
        /// velocities.
        /// </summary>
        public void ReturnHome()
        {
            _heldBy = null;
            if (Body != null)
            {
                Body.isKinematic = false;
                Body.useGravity = true;
                Body.linearVelocity = Vector3.zero;
                Body.angularVelocity = Vector3.zero;
            }
            transform.position = _homePosition;
            transform.rotation = _homeRotation;
        }

        void Update()
        {
            if (Input == null || Body == null) return;

            if (_heldBy.HasValue)
            {
                var hand = Input.GetHand(_heldBy.Value);
                // Losing tracking counts the same as ending the pinch.
                if (!hand.IsTracked || !hand.IsPinching)
                {
                    Release(hand);
                    return;
                }
                Vector3 target = hand.PointerPosition + hand.PointerRotation * _localOffset;
                // Adds the hand's rotation since last frame to the held rotation, so the object
                // turns with the hand from its pose at pickup.
                Quaternion deltaRot = hand.PointerRotation * Quaternion.Inverse(_lastHandRotation);
                _grabRotation = deltaRot * _grabRotation;

                // The object covers 45% of the remaining gap per 72 Hz frame, at any frame rate,
                // so it trails fast hand motion slightly and a long frame is no catch-up burst.
                transform.position = Vector3.Lerp(transform.position, target, 1f - Mathf.Pow(0.55f, Time.deltaTime * 72f));
                transform.rotation = Quaternion.Slerp(transform.rotation, _grabRotation, 0.4f);

                // Each frame's velocity is measured from where the transform actually moved and
                // blended 35% into the running value; the floor on deltaTime avoids dividing by
                // zero.
                _smoothVelocity = Vector3.Lerp(_smoothVelocity,
                    (transform.position - _lastPosition) / Mathf.Max(0.0001f, Time.deltaTime), 0.35f);
                _lastPosition = transform.position;
                _lastHandRotation = hand.PointerRotation;
                return;
            }

            if (!CanGrab) return;

            HandSide? best = null;
            float bestDist = float.MaxValue;
            // Right is checked second and wins only if it is strictly closer, so Left wins ties.
            TryHand(HandSide.Left, ref best, ref bestDist);
            TryHand(HandSide.Right, ref best, ref bestDist);

            if (best.HasValue)
            {
                var hand = Input.GetHand(best.Value);
                // At the default radius, a new pinch grabs at 0.12 m, but a pinch already held
                // when the hand arrives needs 0.091 m or less.
                if (hand.PinchStarted || (hand.IsPinching && Vector3.Distance(hand.PointerPosition, transform.position) < GrabRadiusMeters * 0.65f))
                    Grab(best.Value, hand);
            }
        }

        void TryHand(HandSide side, ref HandSide? best, ref float bestDist)
        {
            var hand = Input.GetHand(side);
            if (!hand.IsTracked) return;
            float d = Vector3.Distance(hand.PointerPosition, transform.position);
            if (d < GrabRadiusMeters && d < bestDist) { bestDist = d; best = side; }
        }

        /// <summary>
        /// Public so callers can force a grab; it is ignored while already held.
        /// </summary>
        public void Grab(HandSide side, HandState hand)
        {
            if (IsHeld) return;
            _heldBy = side;
            HasEverGrabbed = true;
            _grabStartTime = Time.time;
            _lastHandRotation = hand.PointerRotation;
            _lastPosition = transform.position;
            _smoothVelocity = Vector3.zero;
            Vector3 offset = transform.position - hand.PointerPosition;
            // Long offsets are shortened along the same direction, for example from 0.3 m to 0.14
            // m at the default radius.
            float maxRadius = Mathf.Max(0.14f, GrabRadiusMeters);
            if (offset.magnitude > maxRadius)
                offset = offset.normalized * maxRadius;
            _localOffset = Quaternion.Inverse(hand.PointerRotation) * offset;
            _grabRotation = transform.rotation;

            // Kinematic, so physics does not fight the transform writes made in Update.
            Body.isKinematic = true;
            Body.useGravity = false;
            Body.linearVelocity = Vector3.zero;
            Body.angularVelocity = Vector3.zero;

            Grabbed?.Invoke();
            if (AudioDirector.Instance != null) AudioDirector.Instance.Click();
            Input.Haptic(side, 0.5f, 0.05f);
        }

        /// <summary>
        /// Takes the hand's current state for velocities; it does nothing when the object is not
        /// held.
        /// </summary>
        public void Release(HandState hand)
        {
            if (!_heldBy.HasValue) return;
            var side = _heldBy.Value;
            _heldBy = null;

            Body.isKinematic = false;
            Body.useGravity = true;

            // Example: smoothed (1,0,0) plus hand (4,0,0) × 0.85 gives 4.4 m/s, under the cap; a
            // total of 6 m/s would be cut to 5.5.
            Vector3 velocity = _smoothVelocity + (hand.IsTracked ? hand.Velocity * ThrowScale : Vector3.zero);
            if (velocity.magnitude > MaxThrowSpeed) velocity = velocity.normalized * MaxThrowSpeed;
            Body.linearVelocity = velocity;
            // The hand's angular velocity arrives in degrees per second and is converted to the
            // radians Rigidbody expects.
            Body.angularVelocity = hand.IsTracked ? hand.AngularVelocityDeg * Mathf.Deg2Rad : Vector3.zero;

            Released?.Invoke();
            // The whoosh plays only for holds longer than 0.15 s, so quick taps get just the
            // release haptic.
            if (Time.time - _grabStartTime > 0.15f && AudioDirector.Instance != null)
                AudioDirector.Instance.Whoosh();
            Input.Haptic(side, 0.25f, 0.04f);
        }

        void OnCollisionEnter(Collision collision)
        {
            // Any collision with a relative speed above 0.5 m/s plays a click, whether or not the
            // object was thrown.
            if (AudioDirector.Instance != null && collision.relativeVelocity.magnitude > 0.5f)
                AudioDirector.Instance.Click();
        }
    }
}
