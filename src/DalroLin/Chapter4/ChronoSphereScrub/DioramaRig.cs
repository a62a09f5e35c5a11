using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Visibility state of the diorama geometry fragments.
    /// </summary>
    public class DioramaRig
    {
        /// <summary>
        /// Whether the diorama falling geometry fragments are visible in the scene.
        /// </summary>
        public bool IsVisible { get; set; } = true;
    }
}
