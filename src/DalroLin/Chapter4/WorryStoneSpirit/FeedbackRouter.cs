/*
 * Appends every emitted StoneEvent to a list in emit order; nothing here reads or clears it.
 */
using System.Collections.Generic;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Collects emitted stone events.
    /// </summary>
    public class FeedbackRouter
    {
        public List<StoneEvent> Events { get; } = new List<StoneEvent>();

        public void Emit(StoneEvent evt)
        {
            Events.Add(evt);
        }
    }
}
