using AlriLin.DI;
using UnityEngine;
using UnityEngine.UI;

namespace AlriLin.URP.InputGuard
{
    /// <summary>
    /// The guard against input for what lies under modal windows, in the scene it lives in.
    /// </summary>
    public class InputGuard : BaseManager
    {
        public OverlayGuard OverlayGuard { get; private set; }

        protected override void InstallBindings(ModuleInject inject)
        {
            base.InstallBindings(inject);
            OverlayGuard = new OverlayGuard(transform);
        }
    }

    public class OverlayGuard
    {
        internal OverlayGuard(Transform parent)
        {
            OverlayCanvas = new GameObject("OverlayCanvas", typeof(Canvas), typeof(Image));
            OverlayCanvas.transform.SetParent(parent, false);
            OverlayCanvas.SetActive(false);
        }

        /// <summary>A full-screen canvas with an image, shown behind modal windows.</summary>
        public GameObject OverlayCanvas { get; }
    }
}
