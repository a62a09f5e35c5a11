/*
 * Appends each emitted WeebleEvent to a list in emit order, never clearing it.
 */
using System.Collections.Generic;

namespace DalroLin.Chapter4.WeebleSumo
{
    public class FeedbackRouter
    {
        public List<WeebleEvent> Events { get; } = new List<WeebleEvent>();

        public void Emit(WeebleEvent evt)
        {
            Events.Add(evt);
        }
    }
}
