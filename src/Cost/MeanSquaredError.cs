/*
 * Mean squared error over every element of the predictions, with Backward giving the matching
 * gradient for each element.
 */
using NumSharp;

namespace NeuralNetwork.NumSharp.Cost
{
    public class MeanSquaredError : BaseCost
    {
        public MeanSquaredError() : base("mean_squared_error")
        {
        }

        /// <summary>
        /// Mean of (preds − labels)² over all elements.
        /// </summary>
        public override NDArray Forward(NDArray preds, NDArray labels)
        {
            return np.mean(np.power(preds - labels, 2));
        }

        public override NDArray Backward(NDArray preds, NDArray labels)
        {
            // Dividing by preds.size keeps this the derivative of the mean: for preds [1, 3] and
            // labels [0, 3], Forward gives (1 + 0) / 2 = 0.5 and Backward gives [1, 0].
            return 2 * (preds - labels) / preds.size;
        }
    }
}
