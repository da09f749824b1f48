/*
 * An asset used as a lookup key; Get returns the scene component registered under it.
 */
using UnityEngine;

namespace Assets.Scripts.SceneElements
{
    [CreateAssetMenu(menuName = "Data/Scene Element Reference")]
    public class SceneElementReference : ScriptableObject
    {
        public SceneElement Get()
        {
            return SceneElements.Get(this);
        }
    }
}
