// Stand-in for Unity's Animator: keeps the state it was last asked to cross-fade to, and the clips
// that the bundle entry lists. No animation.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController = new RuntimeAnimatorController();

        /// <summary>Stand-in only: the state last given to CrossFadeInFixedTime.</summary>
        public string currentState { get; private set; }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => currentState = stateName;
    }
}
