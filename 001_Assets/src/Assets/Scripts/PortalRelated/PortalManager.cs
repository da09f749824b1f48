using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.PortalRelated
{
    /// <summary>
    /// Handed the definition of world bounds, in addition to a tag designating what game objects are portals,
    /// this manager will take each portal and associate it with another portal.  Each entrance portal gets
    /// a randomly chosen exit portal that lies within the world bounds.
    /// </summary>
    public class PortalManager : MonoBehaviour
    {
        //Transform references to world bounds
        [SerializeField]
        private Transform right;
        [SerializeField]
        private Transform left;
        [SerializeField]
        private Transform top;
        [SerializeField]
        private Transform bottom;

        //List of portals
        private List<GameObject> portalList = new List<GameObject>();
        [SerializeField]
        private float inset = 10f;

        [SerializeField]
        private string portalTag = "Portal";

        [SerializeField]
        private float shuffleTime = 30f;
        /// <summary>
        /// Assigned in Start and null before then.
        /// </summary>
        public static PortalManager manager;

        /// <summary>
        /// Bounds are shrunk by inset on every side: with left at x=0, right at x=100 and inset 10,
        /// only x from 10 to 90 passes.
        /// </summary>
        bool CheckInBounds(GameObject portal)
        {
            //This should never happen, but lets leave this in as a safeguard
            if (portal == null)
            {
                Debug.Log("Portal passed in to CheckInBounds was null");
                return false;
            }

            //Store copy transform instead of property call again in if statement
            Transform t = portal.transform;

            //Check if we are not in the specified bounds
            if (t.position.x < left.position.x + inset || t.position.x > right.position.x -inset || t.position.y > top.position.y-inset || t.position.y < bottom.position.y +inset)
            {
                 //Not in bounds
                return false;
            }

            //Portal is in bounds
            return true;
        }

        void Start()
        {
            manager = this;
            // Portals are collected once; any portal tagged later is never given an exit.
            portalList.AddRange(GameObject.FindGameObjectsWithTag(portalTag));
            // Runs at once, then every shuffleTime seconds, giving every portal a new exit each
            // time.
            InvokeRepeating("ShufflePortals", 0f, shuffleTime);
        }

        void ShufflePortals()
        {
            //Iterate through the portal list
            foreach (GameObject portal in portalList)
            {
                //Generate an exit portal for the given portal
                GenerateExitPortal(portal);
            }
        }

        //Generate an exit portal for the given portal
        void GenerateExitPortal(GameObject entrancePortal)
        {
            //Store a copy for script component of the portal
            PortalScript script = entrancePortal.GetComponent<PortalScript>();

            List<GameObject> newList = new List<GameObject>();

            //Iterate through the list of portals
            for (int j = 0; j < portalList.Count; ++j)
            {
                //Store exit portal in array
                GameObject exitPortal = portalList[j];

                //Dont set exit portal as the same as the entry as this will cause an infinite loop
                if (exitPortal == entrancePortal)
                {
                    // Skipping the entrance keeps a portal from sending the user back to itself.
                    continue;
                }

                //Confirm if the exit portal is in bounds of the boundary
                bool inBoundsFirst = CheckInBounds(exitPortal);
                if(!inBoundsFirst)
                {
                    continue;
                }

                newList.Add(exitPortal);
           }

            // With no other in-bounds portal, the entrance becomes its own exit.
            if (newList.Count == 0)
            {
                script.ExitPortal = entrancePortal;
                return;
            }
            
            //Cache a copy of a random number generator
            System.Random r = new System.Random();
            // The index is uniform in [0, size), so picking from the shuffled array is still one
            // uniform random choice.
            var size = newList.Count;

            //Generate a random number between 0 and the size of our list - keep in mind that the max is exclusive
            int index = r.Next(0, size);

            //Create an array from the list
            GameObject[] newArray = new GameObject[newList.Count];

            // Copy so that Shuffle reorders the array and leaves newList untouched.
            for (int i = 0; i < newList.Count; i ++)
            {
                newArray[i] = newList[i];
            }

            //Shuffle the new array
            Shuffle(newArray);

            //Set the entrance's exit portal based on the index generated.
            GameObject exportal = newArray[index];

            script.ExitPortal = exportal;
        }

        void Shuffle(GameObject[] exitArray)
        {
            System.Random r = new System.Random();
            // Fisher-Yates: j is drawn from 0 to i inclusive, so each element can stay in place.
            for (int i = exitArray.Length - 1; i > 0; --i)
            {
                int j = r.Next(0, i + 1);
                GameObject temp = exitArray[i];
                exitArray[i] = exitArray[j];
                exitArray[j] = temp;
            }
        }
    }
}
