/*
 * Exposes a single flag, always true, saying audio feedback mapping is available.
 */
using System.Diagnostics.CodeAnalysis;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// FeedbackRouter reports whether audio feedback mapping is available.
    /// </summary>
    public class FeedbackRouter
    {
        public bool HasAudioMapping { get; } = true;
    }
}
