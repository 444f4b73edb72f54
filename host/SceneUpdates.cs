// The update check's part of the scene (J24, J25): UpdateManager's gear icon plays its animation when an
// update is available; its other texts, icons and the update menu are the blank placeholders.
using UnityEngine;
using UnityEngine.UI;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildUpdates()
        {
            var gear = Ui("gearIcon", singletons[typeof(UpdateManager)].transform);
            gear.AddComponent<Image>();
            gear.AddComponent<Animator>();
            Set<UpdateManager>("gearIcon", gear);
        }
    }
}
