/*
 * Holds two plain integer counters, Deaths and IntersitialDeathCounter, as read/write properties;
 * nothing here changes, limits or resets them.
 */
using UnityEngine;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerDeathCounter : MonoBehaviour
    {

        public int Deaths
        {
            get { return deaths; }
            set { deaths = value; }
        }

        public int IntersitialDeathCounter
        {
            get { return interstitalDeathCounter; }
            set { interstitalDeathCounter = value; }
        }

        private int deaths, interstitalDeathCounter;
    }
}
