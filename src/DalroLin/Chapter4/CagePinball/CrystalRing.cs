/*
 * Tracks eight crystal slots that all start intact. Each slot can break only once, so BrokenCount
 * counts distinct broken slots.
 */
namespace DalroLin.Chapter4.CagePinball
{
    // Crystal breakouts and surface collision slots.
    public class CrystalRing
    {
        public const int TotalSlots = 8;
        public bool[] Slots { get; } = new bool[TotalSlots];
        public int BrokenCount { get; private set; }

        public CrystalRing()
        {
            Reset();
        }

        public void Reset()
        {
            for (int i = 0; i < TotalSlots; i++)
            {
                Slots[i] = true;
            }
            BrokenCount = 0;
        }

        public bool BreakSlot(int index)
        {
            // An index out of range, or a slot already broken, returns false and leaves the count
            // unchanged.
            if (index >= 0 && index < TotalSlots && Slots[index])
            {
                Slots[index] = false;
                BrokenCount++;
                return true;
            }
            return false;
        }
    }
}
