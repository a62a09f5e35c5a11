/*
 * Data for one collectible light: its lane, its height in mm, and whether it has been taken.
 */
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class Firefly
    {
        public int Id;
        public float HeightMm;
        public Lane Lane;
        public bool IsCollected;
    }
}
