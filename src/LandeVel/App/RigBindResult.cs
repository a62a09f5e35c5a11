/*
 * Carries a rig bind outcome; Success requires a rig component and a null or empty Error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    public struct RigBindResult
    {
        public Component Rig;
        public int BoundTransforms;
        public List<Transform> Parts;
        public string Error;

        public bool Success => Rig != null && string.IsNullOrEmpty(Error);
    }
}
