/*
 * Holds one spike height per lane, all starting at 450 mm.
 */
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class SpikeBank
    {
        public float[] SpikeHeightMm { get; } = new float[] { 450f, 450f, 450f };

        public void RetractLane(Lane lane, float amountMm = 40f)
        {
            // The lane is used as an array index, so it must be 0 to 2.
            SpikeHeightMm[(int)lane] += amountMm;
        }
    }
}
