/*
 * A Graphic whose mesh, dirtying and rebuild overrides all do nothing. It draws no geometry while
 * still counting as a Graphic for UI event raycasts.
 */
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class EmptyImage : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {

        }

        protected override void UpdateGeometry()
        {

        }

        public override void SetVerticesDirty()
        {

        }

        public override void SetMaterialDirty()
        {

        }

        public override void Rebuild(CanvasUpdate update)
        {

        }
    }
}
