/*
 * Plain record for one star fragment: its latitude and longitude in degrees, its cell on the 96 by
 * 48 abrasion grid, and its reveal and loss flags.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Represents a star fragment model with spherical geodesic parameters.
    /// </summary>
    public class Fragment
    {
        public int Id;
        public float LatitudePhiDeg;
        public float LongitudeLambdaDeg;
        public int GridX;
        public int GridY;

        public bool IsRevealed;
        /// <summary>
        /// FragmentField sets at most one of IsRevealed and IsLost.
        /// </summary>
        public bool IsLost; // Swallowed by tide

        public Fragment(int id, float phi, float lambda, int gx, int gy)
        {
            Id = id;
            LatitudePhiDeg = phi;
            LongitudeLambdaDeg = lambda;
            GridX = gx;
            GridY = gy;
            IsRevealed = false;
            IsLost = false;
        }
    }
}
