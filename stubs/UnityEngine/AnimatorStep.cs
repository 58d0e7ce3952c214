// Stand-in for Unity's animation update: after the scripts' Update, every active and enabled Animator
// takes its pending trigger, runs its state's time and fires the state's animation events.
namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static partial void __StepSystems()
        {
            foreach (GameObject go in GameObject.__all.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.__components.ToArray())
                {
                    if (c is Animator animator && animator.enabled && !animator.__destroyed)
                    {
                        animator.__Step(Time.deltaTime);
                    }
                }
            }
        }
    }
}
