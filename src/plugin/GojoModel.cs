/*
 * Builds the body's visual and the character-select display from the bundled prefabs. AttachToBody
 * puts a scaled copy of the model under the body's model transform and adds the swap and animator
 * components, and it does nothing unless the bundle loaded. CreateDisplay wraps the display model
 * in a cloned root that carries the display voice component.
 */
using GojoMod.Components;
using R2API;
using RoR2;
using UnityEngine;

namespace GojoMod
{
    internal static class GojoModel
    {
        internal const string VisualName = "GojoVisual";

        // Divide out the body prefab's own scale so it comes out the same whatever the body used.
        internal const float GameScale = 1.2f;

        internal static void AttachToBody(GameObject bodyPrefab)
        {
            if (!GojoBundle.Loaded)
            {
                return; // keeps Commando's model
            }
            Transform modelBase = bodyPrefab.GetComponent<ModelLocator>().modelTransform;
            GameObject visual = Object.Instantiate(GojoBundle.gojo, modelBase);
            visual.name = VisualName;
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            // Only the x axis is read, and a zero or negative value falls back to 1 so the
            // division below stays defined.
            float parentScale = modelBase.lossyScale.x;
            // Example: a parent lossy scale of 1.2 gives a local scale of 1, so the model ends at
            // a world scale of 1.2.
            visual.transform.localScale = Vector3.one * GameScale / (parentScale > 0f ? parentScale : 1f);
            bodyPrefab.AddComponent<GojoModelSwap>();
            bodyPrefab.AddComponent<GojoAnimator>();
        }

        internal static GameObject CreateDisplay()
        {
            GameObject root = PrefabAPI.InstantiateClone(new GameObject("TaldezoGojoDisplayRoot"), "TaldezoGojoDisplay", false);
            GameObject model = Object.Instantiate(GojoBundle.gojoDisplay, root.transform);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            model.transform.localScale = Vector3.one * GameScale;
            root.AddComponent<GojoDisplayVoice>();
            return root;
        }
    }
}
