/*
 * Mutable record of a launch outcome: success, error text, slug, rig type, bound-transform count
 * and size.
 */
namespace LandeVel.App
{
    public sealed class LaunchReport
    {
        public bool Success;
        public string Slug;
        public string RigType;
        public int BoundTransforms;
        public string Error;
        public float SizeMeters;
    }
}
