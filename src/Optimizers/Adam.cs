/*
 * Adam optimizer: keeps running first and second moment estimates for each parameter and
 * bias-corrects them by the iteration number. It steps each parameter by rate·m̂/(√v̂+ε), with an
 * optional 1/(1+decay·t) rate decay. Moment state lives in dictionaries keyed by layer name and
 * parameter key and starts as zeros on first use.
 */
using NeuralNetwork.NumSharp.Layers;
using System;
using System.Collections.Generic;
using System.Linq;
using NumSharp;

namespace NeuralNetwork.NumSharp.Optimizers
{
    public class Adam : BaseOptimizer
    {
        public float Beta1 { get; set; }
        public float Beta2 { get; set; }

        Dictionary<string, NDArray> ms;
        Dictionary<string, NDArray> vs;

        int[] shapes = null;
        int shapesCount = -1;
        double[] data = null;
        NDArray flatBuf;
        int buffSize = -1;

        public Adam(float lr = 0.01f, float beta_1 = 0.9f, float beta_2 = 0.999f, float decayRate = 0)
            : base(lr, "adam")
        {
            Beta1 = beta_1;
            Beta2 = beta_2;
            DecayRate = decayRate;
            ms = new Dictionary<string, NDArray>();
            vs = new Dictionary<string, NDArray>();
        }

        /// <summary>
        /// Element-wise square root through a reused double buffer, reshaped with the cached shape
        /// array.
        /// </summary>
        public NDArray sqrt(NDArray array)
        {
            if (shapesCount != array.ndim)
            {
                shapesCount = array.ndim;
                shapes = new int[shapesCount];
                for (int i = 0; i < shapesCount; i++)
                {
                    shapes[i] = (int)array.shape[i];
                }
            }

            flatBuf = array.flat;
            
            if(buffSize != flatBuf.size)
            {
                buffSize = (int)flatBuf.size;
                data = new double[flatBuf.size];
            }

            for (int i = 0; i < buffSize; i++)
            {
                data[i] = (double)flatBuf[i];
            }

            for (int i = 0; i < buffSize; i++)
            {
                data[i] = Math.Sqrt((float)data[i]);
            }

            return new NDArray(data).reshape(shapes);
        }

        /// <summary>
        /// Scratch fields that Update overwrites for each parameter.
        /// </summary>
        string paramName = string.Empty;
        string varName = string.Empty ;
        NDArray m_cap;
        NDArray v_cap;
        NDArray sq;

        NDArray grad;
        NDArray param;

        public override void Update(int iteration, BaseLayer layer)
        {
            // The step at this iteration uses the decayed rate. LearningRate itself stays as set.
            float rate = LearningRate;
            // Example: lr 0.01, DecayRate 0.1 and iteration 10 give a step rate of 0.01/2 = 0.005.
            if (DecayRate > 0f)
                rate *= 1f / (1 + DecayRate * iteration);

            // Iterates a copy because each parameter is reassigned inside the loop. Grads must
            // hold every key in Parameters.
            foreach (KeyValuePair<string, NDArray> kvp in layer.Parameters.ToList()) 
            {
                paramName = kvp.Key;
                // Layers need distinct names, since two layers with the same name would share
                // moment state.
                varName = layer.Name + "_" + kvp.Key;
                param = kvp.Value;

                grad = layer.Grads[paramName];

                if (!ms.ContainsKey(varName))
                {
                    ms[varName] = np.zeros(param.shape);
                }

                if (!vs.ContainsKey(varName))
                {
                    vs[varName] = np.zeros(param.shape);
                }

                ms[varName] = Beta1 * ms[varName] + (1 - Beta1) * grad;
                vs[varName] = Beta2 * vs[varName] + (1 - Beta2) * np.multiply(grad, grad);

                // Iteration must be at least 1, since at 0 the divisor is 0. At iteration 1 with
                // Beta1 0.9, m is 0.1·grad, so m_cap is exactly grad.
                m_cap = ms[varName] / (1 - (float)Math.Pow(Beta1, iteration));
                v_cap = vs[varName] / (1 - (float)Math.Pow(Beta2, iteration));

                sq = np.sqrt(v_cap);

                layer.Parameters[paramName] = param - rate * m_cap / (sq + Epsilon);
            }
        }
    }
}
