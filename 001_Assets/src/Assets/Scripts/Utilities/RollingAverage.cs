/*
 * Averages the most recent samples and keeps a running sum, so Average needs no loop.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Utilities
{
    public class RollingAverage
    {
        private readonly Queue<float> samples = new Queue<float>();
        private readonly int maxSamples;
        private float sum;

        public RollingAverage(int sampleCount, float initial)
        {
            // Counts below 1 become 1, and the queue starts full of initial, so Average never
            // divides by zero. With 3 and 0, adding 6 gives 0,0,6 and an average of 2.
            maxSamples = sampleCount < 1 ? 1 : sampleCount;
            for (int i = 0; i < maxSamples; i++)
                AddSample(initial);
        }

        public float Average
        {
            get { return sum / samples.Count; }
        }

        public void AddSample(float sample)
        {
            samples.Enqueue(sample);
            sum += sample;
            if (samples.Count > maxSamples)
                sum -= samples.Dequeue();
        }
    }
}
