using NumSharp;

namespace NeuralNetwork.NumSharp.Metrics
{
    public class Accuacy : BaseMetric
    {
        public Accuacy() : base("accurary")
        {
        }

        public override NDArray Calculate(NDArray preds, NDArray labels)
        {
            // argmax without an axis gives one flattened index for the whole array. The result is
            // 1 when both maxima sit at the same position, otherwise 0.
            int a = np.argmax(preds);
            int b = np.argmax(labels);
            NDArray acc = (NDArray)(a == b);
            return np.mean(acc);
        }
    }
}
