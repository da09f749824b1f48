/*
 * During Awake, registers this component in the shared scene-element registry under its
 * inspector-assigned reference asset.
 */
using UnityEngine;

namespace Assets.Scripts.SceneElements
{

    public class SceneElement : MonoBehaviour
    {
        [SerializeField]
        private SceneElementReference reference;

        private void Awake()
        {
            SceneElements.Register(reference, this);
        }
    }
}
