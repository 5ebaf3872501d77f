// Stand-in for Risk of Rain 2's camera rig: it follows its target from behind, or, while a camera
// override is set, places its scene camera where the override says. No rendering.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    public class CameraRigController : MonoBehaviour
    {
        public Camera sceneCam;
        public LocalUser localUserViewer;
        public GameObject target;
        private ICameraStateProvider overrideCam;

        public static IReadOnlyList<CameraRigController> readOnlyInstancesList => FindObjectsOfType<CameraRigController>().ToList();

        /// <summary>
        /// lerpDuration is ignored here, so the override takes over at the next LateUpdate with no
        /// blend; the game's rig eases from its current view into the override over lerpDuration
        /// seconds.
        /// </summary>
        public void SetOverrideCam(ICameraStateProvider provider, float lerpDuration = 1f) => overrideCam = provider;
        public bool IsOverrideCam(ICameraStateProvider provider) => overrideCam == provider;

        private void LateUpdate()
        {
            if (!sceneCam) return;
            var state = new CameraState { position = sceneCam.transform.position, rotation = sceneCam.transform.rotation, fov = 60f };
            if (overrideCam is Object o ? (bool)o : overrideCam != null) overrideCam.GetCameraState(this, ref state);
            else if (target)
            {
                Vector3 look = target.GetComponent<InputBankTest>()?.aimDirection ?? Vector3.forward;
                look.y = 0f;
                look = look.sqrMagnitude > 0.01f ? look.normalized : Vector3.forward;
                state.position = target.transform.position + Vector3.up * 3f - look * 7f;
                state.rotation = Quaternion.LookRotation(target.transform.position + Vector3.up * 1.5f - state.position);
            }
            sceneCam.transform.SetPositionAndRotation(state.position, state.rotation);
            sceneCam.fieldOfView = state.fov;
        }
    }
}
