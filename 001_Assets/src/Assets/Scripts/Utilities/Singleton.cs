/*
 * Keeps one static Instance per T. Awake always sets it, OnEnable sets it only while it is null,
 * and the first read with none set searches the scene, so a later Awake replaces an earlier
 * instance.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T mInstance;

        public static T Instance
        {
            get
            {
                if (mInstance == null) mInstance = FindObjectOfType<T>();
                return mInstance;
            }
        }

        public void Awake()
        {
            mInstance = this as T;
        }

        protected void OnEnable()
        {
            if (mInstance == null) mInstance = this as T;
        }
    }
}
