using NumSharp;

namespace NeuralNetwork.NumSharp.Cost
{
    public abstract class BaseCost
    {
        public string Name { get; set; }

        public BaseCost(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The loss of preds against labels.
        /// </summary>
        public abstract NDArray Forward(NDArray preds, NDArray labels);

        /// <summary>
        /// The gradient of that loss with respect to preds.
        /// </summary>
        public abstract NDArray Backward(NDArray preds, NDArray labels);
    }
}
