/*
 * Defines two state sets, one for a vent's lifecycle and one for the phase flow of a run.
 */
using UnityEngine;

namespace DalroLin.Chapter4.GeyserVenting
{
    public enum VentState
    {
        Incipient,
        Bloom,
        Active,
        Sealed,
    }

    public enum PhaseState
    {
        Brief,
        Active,
        PhaseClear,
        RunOver,
    }
}
