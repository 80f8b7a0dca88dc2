/*
 * Logistic activation used as a layer's Activation. Backward uses σ′ = σ(1 − σ) from the Output of
 * the last Forward, so it must follow Forward, not ForwardPredict.
 */
using NumSharp;

namespace NeuralNetwork.NumSharp.Layers
{
    public class Sigmoid : BaseLayer
    {
        public Sigmoid() : base("sigmoid")
        {
        }

        public override void Forward(NDArray x)
        {
            Output = 1 / (1 + np.exp(-x));
        }

        public override void ForwardPredict(NDArray x)
        {
            OutputPredict = 1 / (1 + np.exp(-x));
        }

        public override void Backward(NDArray grad)
        {
            InputGrad = grad * Output * (1 - Output);
        }
    }
}
