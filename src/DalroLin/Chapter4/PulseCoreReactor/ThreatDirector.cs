/*
 * Holds one public flag, true by default, saying whether the threat stream is active.
 */
using System.Diagnostics.CodeAnalysis;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// ThreatDirector represents threat stream active/inactive status.
    /// </summary>
    public class ThreatDirector
    {
        public bool IsActive { get; set; } = true;
    }
}
