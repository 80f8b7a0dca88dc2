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
            // An output counts when, rounded at 0.5, it equals its label.
            NDArray hits = np.round(preds) == labels;
            return np.mean(hits);
        }
    }
}
