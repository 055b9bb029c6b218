// Stands in for Spine's runtime (Spine, Spine.Unity): a skeleton that keeps the skin set on it.
namespace Spine
{
    public class Skin
    {
        public string Name { get; }
        public Skin(string name) { Name = name; }
    }

    public class Skeleton
    {
        public Skin Skin { get; private set; }
        public void SetSkin(string skinName) => Skin = new Skin(skinName);
        public void SetToSetupPose() { }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimator : UnityEngine.Behaviour
    {
        public Skeleton skeleton { get; } = new Skeleton();
    }
}
