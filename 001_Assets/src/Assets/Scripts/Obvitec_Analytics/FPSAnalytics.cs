/*
 * On the local player only, samples the frame time every sampleInterval seconds into a rolling
 * average of numSamples values. Every reportInterval seconds it sends an "averageFPS" analytics
 * event with the reciprocal of that average.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.ObvitecAnalytics
{
    /// <summary>
    /// Exists on the Player
    /// </summary>
    public class FPSAnalytics : NetworkBehaviour
    {
        [SerializeField]
        private float reportInterval;

        [SerializeField]
        private int numSamples;

        [SerializeField]
        private float sampleInterval;

        RollingAverage average;

        float sampleNext;
        float reportNext;

        void Start()
        {
            if (!isLocalPlayer)
                return;

            // The average is seeded with the current frame time.
            average = new RollingAverage(numSamples, Time.deltaTime);

            sampleNext = Time.time + sampleInterval;
            reportNext = Time.time + reportInterval;
        }

        void Update()
        {
            if (!isLocalPlayer)
                return;

            // Time.time only increases, so each check fires at most once per interval.
            if(Time.time > sampleNext)
            {
                sampleNext = Time.time + sampleInterval;
                average.AddSample(Time.deltaTime);
            }

            if(Time.time > reportNext)
            {
                reportNext = Time.time + reportInterval;

                // Converts seconds per frame to frames per second. For example, an average of 0.02
                // s reports 50.
                Analytics.CustomEvent("averageFPS", new Dictionary<string, object>
            {
                {"average", 1.0f / average.Average }
            });
            }
        }

    }
}
