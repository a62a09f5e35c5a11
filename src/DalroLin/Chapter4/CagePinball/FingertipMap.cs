/*
 * Keeps the latest 2D position for each of five finger slots, 0 to 4; any other index is ignored
 * and leaves every slot as it was.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Maps physical fingertips to 5 virtual 2D bumper positions on a table.
    public class FingertipMap
    {
        public Vector2[] BumperPositions2D { get; } = new Vector2[5];

        public void UpdateFingertip(int fingerIndex, Vector2 pos2D)
        {
            if (fingerIndex >= 0 && fingerIndex < 5)
            {
                BumperPositions2D[fingerIndex] = pos2D;
            }
        }
    }
}
