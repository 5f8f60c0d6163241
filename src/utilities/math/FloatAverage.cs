/*
 * Keeps the latest samples in a fixed-size ring buffer and reports a weighted average. The newest
 * sample has weight 1, and each older one has the multiplier times the weight of the next newer
 * one.
 */
using System.Collections.Generic;

namespace alsanex.ralleria.utilities.math
{
    public class FloatAverage
    {
        public const int DEFAULT_SAMPLE_COUNT = 10;
        public const float DEFAULT_WEIGHT_MULTIPLIER = 0.5f;

        private List<float> _Buffer;
        private int _BufferIndex;
        private int _SampleCount;
        private float _WeightMultiplier;

        public FloatAverage() : this(DEFAULT_SAMPLE_COUNT, DEFAULT_WEIGHT_MULTIPLIER)
        {
        }

        /// <summary>
        /// aMaxSamples must be positive, because Add takes the index modulo the buffer size.
        /// </summary>
        public FloatAverage(int aMaxSamples, float aWeightMultiplier)
        {
            _Buffer = new List<float>(new float[aMaxSamples]);

            _WeightMultiplier = aWeightMultiplier;
        }

        public float Value
        {
            get
            {
                return CalculateAverage();
            }
        }

        public void Add(float aSample)
        {
            _Buffer[_BufferIndex] = aSample;
            _BufferIndex = (_BufferIndex + 1) % _Buffer.Count;
            if (_SampleCount < _Buffer.Count)
            {
                ++_SampleCount;
            }
        }

        public void Clear()
        {
            // Only the count is reset; old values stay in the buffer but are never read, since the
            // average covers just the newest _SampleCount entries.
            _SampleCount = 0;
        }

        protected float CalculateAverage()
        {
            if (_SampleCount == 0)
            {
                return 0.0f;
            }
            float theSum = 0.0f;
            float theIndex = 0.0f;
            float theWeight = 1.0f;
            // Walks back from the newest sample; j starts one buffer length high so j % Count
            // stays non-negative, and theIndex sums the weights. With multiplier 0.5 and samples 2
            // then 4: (4·1 + 2·0.5) / 1.5 = 3.33.
            for (int i = 0, j = _BufferIndex - 1 + _Buffer.Count; i < _SampleCount; i++, j--)
            {
                theSum += theWeight * _Buffer[j % _Buffer.Count];
                theIndex += theWeight;
                theWeight *= _WeightMultiplier;
            }
            return theSum / theIndex;
        }
    }
}
