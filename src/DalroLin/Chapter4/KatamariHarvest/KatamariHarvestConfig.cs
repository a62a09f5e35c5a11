/*
 * Sets the rolling ball's size limits and its chain and season timing, and names the season
 * states, harvest kinds and feedback events. RadiusMinMm 14 and RadiusCapMm 60 bound the radius on
 * either side of the 33.5 mm ball value.
 */
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    public static class KatamariHarvestConfig
    {
        public const float BallRadiusMm         = 33.5f;
        public const float MassFloor            = 60f;
        public const float RadiusCapMm          = 60f;
        public const float RadiusMinMm          = 14f;
        public const float ChainTimeoutSec      = 1.2f;
        public const float SeasonDurationSec    = 90f;
    }

    public enum SeasonState { Onboarding, InSeason, Rest, Completed, Failed }
    /// <summary>
    /// Sheep, Fence and Barn each have their own capture event, while Mine maps to MineGuard and
    /// MineTrigger instead.
    /// </summary>
    public enum HarvestKind { Sheep, Fence, Barn, Mine }

    public enum FeedbackEvent
    {
        RollStart,
        CircularStrokeQuality,
        SheepCapture,
        FenceCapture,
        BarnCapture,
        ChainStep,
        ChainBreak,
        MineGuard,
        MineTrigger,
        TierUp,
        QuotaMet,
        SeasonEnd,
        OffTray,
    }
}
