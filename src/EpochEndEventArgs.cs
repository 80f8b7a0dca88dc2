/*
 * Immutable data that NeuralNet passes with EpochEnd: epoch number, rounded mean loss and metric,
 * and elapsed milliseconds.
 */
namespace NeuralNetwork.NumSharp
{
    public class EpochEndEventArgs
    {
        public int Epoch { get; }
        public float Loss { get; }
        public float Metric { get; }
        public long Duration { get; }

        public EpochEndEventArgs(int epoch, float loss, float metric, long duration)
        {
            Epoch = epoch;
            Loss = loss;
            Metric = metric;
            Duration = duration;
        }
    }
}
