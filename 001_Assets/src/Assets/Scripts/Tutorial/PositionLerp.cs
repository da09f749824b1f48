/*
 * Holds a serialized speed value and has no behaviour of its own.
 */
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    public class PositionLerp : MonoBehaviour
    {
        [SerializeField] private float lerpSpeed;
    }
}
