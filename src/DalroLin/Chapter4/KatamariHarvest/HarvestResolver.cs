/*
 * Decides when the rolling sphere captures a meadow entity or sets off a mine, and keeps the
 * score, the capture chain and a stun timer. CheckCapture tests one entity and calls either
 * Capture or TriggerMine. Update must run each frame to end a stun, because CheckCapture rejects
 * everything while stunned. Feedback events go out through OnFeedback.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    /// <summary>
    /// HarvestResolver processes capture eligibility, chain counts, and scoring.
    /// </summary>
    public class HarvestResolver
    {
        public float Score { get; private set; }
        public int Chain { get; private set; }
        public float LastCaptureTime { get; private set; } = -999f;
        public bool IsStunned { get; private set; }
        public float StunTimer { get; private set; }

        /// <summary>
        /// Chain counts above 10 add nothing, so the multiplier runs from 1.0 to 2.5.
        /// </summary>
        public float Multiplier => 1f + 0.15f * Mathf.Min(Chain, 10);

        public event Action<FeedbackEvent> OnFeedback;

        public bool CheckCapture(StickySphere sphere, Vector2 spherePos, HarvestEntity entity, float now)
        {
            if (entity.Captured || IsStunned) return false;

            float dist = Vector2.Distance(spherePos, entity.Position);

            if (entity.Kind == HarvestKind.Mine)
            {
                // Mines are never marked captured, so once the stun ends, a sphere still within
                // radius + 11 mm sets the same mine off again.
                if (dist <= sphere.RadiusMm + 11f)
                {
                    TriggerMine(sphere);
                    return false;
                }
                return false;
            }

            // The sphere must reach within 30% of the entity's radius and also be big enough. At
            // sphere radius 40, a 20 mm entity is caught within 46.01 mm, while any entity over 34
            // mm is ignored.
            bool consumeCondition = dist <= sphere.RadiusMm + 0.30f * entity.RadiusMm + 0.01f &&
                                    entity.RadiusMm <= 0.85f * sphere.RadiusMm;

            if (consumeCondition)
            {
                Capture(sphere, entity, now);
                return true;
            }

            return false;
        }

        public void Capture(StickySphere sphere, HarvestEntity entity, float now)
        {
            if (entity.Captured) return;
            entity.Captured = true;

            // now must come from the same clock on every call. The first capture compares against
            // −999 and starts the chain at 0. Three captures each within 1.2 s of the last give
            // chains 0, 1 and 2, so the third earns mass × 1.3, e.g. 10 → 13.
            if (now - LastCaptureTime <= KatamariHarvestConfig.ChainTimeoutSec && LastCaptureTime >= 0f)
            {
                Chain++;
            }
            else
            {
                Chain = 0;
            }
            LastCaptureTime = now;

            float mult = Multiplier;
            sphere.SetMass(sphere.Mass + entity.Mass);
            Score += Mathf.Round(entity.Mass * mult);

            if (entity.Kind == HarvestKind.Barn)
            {
                Score += 150;
            }

            switch (entity.Kind)
            {
                case HarvestKind.Sheep: OnFeedback?.Invoke(FeedbackEvent.SheepCapture); break;
                case HarvestKind.Fence: OnFeedback?.Invoke(FeedbackEvent.FenceCapture); break;
                case HarvestKind.Barn:  OnFeedback?.Invoke(FeedbackEvent.BarnCapture);  break;
            }

            // ChainStep is raised on every capture, even one that restarted the chain at 0.
            OnFeedback?.Invoke(FeedbackEvent.ChainStep);
        }

        public void TriggerMine(StickySphere sphere)
        {
            sphere.ApplyMineDamage();
            Chain = 0;
            IsStunned = true;
            StunTimer = 0.8f;
            OnFeedback?.Invoke(FeedbackEvent.MineTrigger);
        }

        public void Update(float dt)
        {
            if (IsStunned)
            {
                StunTimer -= dt;
                if (StunTimer <= 0f)
                {
                    IsStunned = false;
                }
            }
        }

        public void ResetChain()
        {
            Chain = 0;
            // LastCaptureTime is kept, so a capture within 1.2 s of the last one still counts the
            // chain up again, from 0 to 1.
            OnFeedback?.Invoke(FeedbackEvent.ChainBreak);
        }
    }
}
