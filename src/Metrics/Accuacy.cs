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
            // argmax along axis 1 gives each row's class. The result is the share of rows whose
            // classes match.
            NDArray a = np.argmax(preds, 1);
            NDArray b = np.argmax(labels, 1);
            NDArray acc = a == b;
            return np.mean(acc);
        }
    }
}
