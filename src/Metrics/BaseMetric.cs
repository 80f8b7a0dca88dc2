/*
 * Base for metrics: each has a display name and reduces predictions and labels to an NDArray.
 */
using NumSharp;

namespace NeuralNetwork.NumSharp.Metrics
{
    public abstract class BaseMetric
    {
        public string Name { get; set; }

        public BaseMetric(string name)
        {
            Name = name;
        }

        public abstract NDArray Calculate(NDArray preds, NDArray labels);
    }
}
