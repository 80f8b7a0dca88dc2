/*
 * Shared base for optimizers that holds name, learning rate, momentum, decay rate and epsilon;
 * subclasses apply Update to one layer per call.
 */
using NeuralNetwork.NumSharp.Layers;
using NumSharp;

namespace NeuralNetwork.NumSharp.Optimizers
{
    public abstract class BaseOptimizer
    {
        public string Name { get; set; }
        public float LearningRate { get; set; }
        public float Momentum { get; set; }
        public float DecayRate { get; set; }
        public float Epsilon = 1e-7f;

        public BaseOptimizer(float lr,
                             string name)
        {
            this.LearningRate = lr;
            this.Name = name;
        }

        /// <summary>
        /// Returns a default Adam for exactly "adam", otherwise null.
        /// </summary>
        public static BaseOptimizer Get(string name)
        {
            BaseOptimizer optimizer = null;
            
            if (name == "adam")
            {
                optimizer = new Adam();
            }

            return optimizer;
        }

        public abstract void Update(int iteration, BaseLayer layer);
    }
}
