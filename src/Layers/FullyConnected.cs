/*
 * A dense layer with no bias. Both forward passes multiply by the weight matrix w and then run the
 * optional activation. ForwardPredict writes only OutputPredict, so a prediction leaves the Input
 * that Backward reads untouched.
 */
using NumSharp;

namespace NeuralNetwork.NumSharp.Layers
{
    public class FullyConnected : BaseLayer
    {
        /// <summary>
        /// The weights "w" start random normal. There is no bias.
        /// </summary>
        public FullyConnected(int inputDim, int outputNeurons, BaseLayer activation = null)
            : base("fc")
        {
            // w has shape (inputDim, outputNeurons), so an (n, inputDim) batch maps to (n,
            // outputNeurons).
            Parameters["w"] = np.random.normal(0, 1, new Shape(inputDim, outputNeurons));
            Activation = activation;
        }

        public override void Forward(NDArray x)
        {
            Input = x;
            Output = np.dot(x, Parameters["w"]);
            if (Activation != null)
            {
                Activation.Forward(Output);
                Output = Activation.Output;
            }
        }

        public override void ForwardPredict(NDArray x)
        {
            OutputPredict = np.dot(x, Parameters["w"]);
            if (Activation != null)
            {
                Activation.ForwardPredict(OutputPredict);
                OutputPredict = Activation.OutputPredict;
            }
        }

        /// <summary>
        /// The same steps that NeuralNet.Train takes inline for this layer.
        /// </summary>
        public override void Backward(NDArray grad)
        {
            // The activation ran last in Forward, so its gradient is taken first.
            if (Activation != null)
            {
                Activation.Backward(grad);
                grad = Activation.InputGrad;
            }
            // With grad of shape (n, out), the input gradient grad·wᵀ has shape (n, in), and the
            // weight gradient Inputᵀ·grad has shape (in, out), matching w.
            InputGrad = np.dot(grad, Parameters["w"].transpose());
            Grads["w"] = np.dot(Input.transpose(), grad);
        }
    }
}
