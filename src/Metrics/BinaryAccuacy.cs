using NumSharp;

namespace NeuralNetwork.NumSharp.Metrics
{
    public class BinaryAccuacy : BaseMetric
    {
        /// <summary>
        /// Registers the name "binary_accurary" with BaseMetric.
        /// </summary>
        public BinaryAccuacy() : base("binary_accurary")
        {
        }

        public override NDArray Calculate(NDArray preds, NDArray labels)
        {
            return null;
        }
    }
}
