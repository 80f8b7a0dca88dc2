using NumSharp;
using System.Collections.Generic;

namespace NeuralNetwork.NumSharp.Layers
{
    public abstract class BaseLayer
    {
        public string Name { get; set; }
        public NDArray Input { get; set; }
        public NDArray Output { get; set; }
        public NDArray OutputPredict { get; set; }
        public NDArray InputGrad { get; set; }
        public Dictionary<string, NDArray> Parameters { get; set; }
        public Dictionary<string, NDArray> Grads { get; set; }
        public BaseLayer Activation { get; set; }

        /// <summary>
        /// Util.GetNext() is appended to the name, so every layer's Name is unique.
        /// </summary>
        public BaseLayer(string name)
        {
            Name = name + Util.GetNext();
            Parameters = new Dictionary<string, NDArray>();
            Grads = new Dictionary<string, NDArray>();
        }

        public abstract void Forward(NDArray x);

        public abstract void ForwardPredict(NDArray x);

        public abstract void Backward(NDArray grad);

        /// <summary>
        /// Drops everything but Parameters, in this layer and in its Activation.
        /// </summary>
        public void ClearbeforeSave()
        {
            Input = null;
            Output = null;
            OutputPredict = null;
            InputGrad = null;
            Grads.Clear();
            Activation?.ClearbeforeSave();
        }
    }
}
