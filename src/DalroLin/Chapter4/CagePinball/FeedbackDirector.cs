/*
 * Counts active particles against a fixed budget of 850. SpawnParticles caps the total there, so
 * 800 plus 100 gives 850, and Reset sets it back to zero.
 */
using System;

namespace DalroLin.Chapter4.CagePinball
{
    // Procedural feedback limits, particle caps, and visual emissive state triggers.
    public class FeedbackDirector
    {
        public int ParticleBudget => CagePinballConfig.MaxParticleBudget;
        public int ActiveParticles { get; private set; }
        
        public void SpawnParticles(int count)
        {
            ActiveParticles = Math.Min(ParticleBudget, ActiveParticles + count);
        }
        
        public void Reset()
        {
            ActiveParticles = 0;
        }
    }
}
