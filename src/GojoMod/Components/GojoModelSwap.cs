/*
 * Hides every renderer under the character model that is not part of the GojoVisual child, and
 * gives CharacterModel a RendererInfo array built from that child's single-material renderers.
 * Start gathers both sets once, and Apply reasserts them in Start and again in every LateUpdate,
 * so a hidden renderer switched back on or a replaced baseRendererInfos is overridden by the next
 * frame. SetEyesUncovered swaps materials on the visual's skinned meshes. It caches the original
 * material arrays on its first call so that later calls can restore them.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace GojoMod.Components
{
    // hides the stock rig so only GojoVisual shows. the swap is done through
    // baseRendererInfos, which is pointed at GojoVisual's own renderers.
    public class GojoModelSwap : MonoBehaviour
    {
        CharacterModel characterModel;
        CharacterModel.RendererInfo[] gojoInfos;
        Renderer[] hiddenRenderers;

        void Start()
        {
            ModelLocator locator = GetComponent<ModelLocator>();
            Transform modelTransform = locator ? locator.modelTransform : null;
            Transform gojo = modelTransform ? modelTransform.Find(GojoModel.VisualName) : null;

            // Without a model or a GojoVisual child the component disables itself, so LateUpdate
            // never runs Apply with unset arrays.
            if (!gojo)
            {
                enabled = false;
                return;
            }

            characterModel = modelTransform.GetComponent<CharacterModel>();

            // Inactive renderers are included, and the set makes the exclusion filter below a
            // constant-time lookup per renderer.
            var ours = new HashSet<Renderer>(
                gojo.GetComponentsInChildren<Renderer>(true));

            // only single-material renderers go into baseRendererInfos
            gojoInfos = ours.Where(r => r.sharedMaterials.Length <= 1).Select(r => new CharacterModel.RendererInfo
            {
                renderer = r,
                defaultMaterial = r.sharedMaterial,
                defaultShadowCastingMode = ShadowCastingMode.On,
                ignoreOverlays = false
            }).ToArray();

            // Everything else under the model, inactive ones included, is forced off.
            hiddenRenderers = modelTransform.GetComponentsInChildren<Renderer>(true)
                .Where(r => !ours.Contains(r)).ToArray();

            Apply();
        }

        void LateUpdate()
        {
            Apply();
        }

        /// <summary>
        /// Both arrays are filled lazily on the first SetEyesUncovered call and share indices.
        /// blindfold keeps each renderer's material array as it was at that moment, so every later
        /// call starts from those arrays and not from an already swapped set.
        /// </summary>
        SkinnedMeshRenderer[] gojoRenderers;
        Material[][] blindfold;

        internal void SetEyesUncovered(bool uncovered)
        {
            Transform gojo = GetComponent<ModelLocator>()?.modelTransform?.Find(GojoModel.VisualName);

            // If the visual or the bundle is missing, nothing changes and the cache stays unbuilt.
            if (!gojo || !GojoBundle.bundle) return;

            if (gojoRenderers == null)
            {
                gojoRenderers = gojo.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                blindfold = gojoRenderers.Select(r => r.sharedMaterials).ToArray();
            }

            for (int i = 0; i < gojoRenderers.Length; i++)
            {
                Material[] original = blindfold[i];

                // Covering again just restores the cached array.
                if (!uncovered)
                {
                    gojoRenderers[i].sharedMaterials = original;
                    continue;
                }

                // This is the first material named "hidden__..." on this renderer, or null. For
                // [A_P1, hidden__A_P2] the result is [hidden__A_P2, bundle asset "A_P2"].
                Material hidden = original.FirstOrDefault(m => m && m.name.StartsWith("hidden__"));

                gojoRenderers[i].sharedMaterials = original.Select(m =>
                {
                    if (!m) return m;

                    // a hidden P2 material is replaced by its visible counterpart from the bundle
                    if (m.name.StartsWith("hidden__") && m.name.EndsWith("_P2"))
                    {
                        // If the bundle has no asset under the stripped name, the hidden material
                        // is kept.
                        return GojoBundle.bundle.LoadAsset<Material>(m.name.Substring("hidden__".Length)) ?? m;
                    }

                    // P1 takes the renderer's hidden material
                    if (m.name.EndsWith("_P1") && hidden)
                    {
                        return hidden;
                    }

                    return m;
                }).ToArray();
            }
        }

        /// <summary>
        /// Forwards to the instance method on body's GojoModelSwap, if body has one.
        /// </summary>
        internal static void SetEyesUncovered(GameObject body, bool uncovered)
        {
            body?.GetComponent<GojoModelSwap>()?.SetEyesUncovered(uncovered);
        }

        void Apply()
        {
            foreach (Renderer r in hiddenRenderers)
            {
                // The check skips renderers destroyed since Start.
                if (r) r.forceRenderingOff = true;
            }

            if (characterModel)
            {
                // This is a reference comparison, so the array is reassigned only when something
                // else has replaced or cleared it.
                if (characterModel.baseRendererInfos == null || characterModel.baseRendererInfos != gojoInfos)
                {
                    characterModel.baseRendererInfos = gojoInfos;
                }
            }
        }
    }
}
