/*
 * Mean absolute error metric: subtracts labels from predictions element by element, takes absolute
 * values by copying them into a double array reshaped to the input's shape, and averages all
 * elements into one value.
 */
using NumSharp;
using System;

namespace NeuralNetwork.NumSharp.Metrics
{
    public class MeanAbsoluteError : BaseMetric
    {
        public MeanAbsoluteError() : base("mean_absolute_error")
        {
        }

        public NDArray abs(NDArray array)
        {
            int shapesCount = array.ndim;
            int[] shapes = new int[shapesCount];
            for (int i = 0; i < shapesCount; i++)
            {
                shapes[i] = (int)array.shape[i];
            }
            NDArray flatBuf = array.flat;
            double[] data = new double[flatBuf.size];

            for (int i = 0; i < flatBuf.size; i++)
            {
                data[i] = (double)flatBuf[i];
            }

            for (int i = 0; i < flatBuf.size; i++)
            {
                data[i] = Math.Abs((float)data[i]);
            }

            return new NDArray(data).reshape(shapes);
        }


        /// <summary>
        /// Example: preds [1, 3] and labels [2, 1] give diffs [-1, 2], absolute values [1, 2] and a
        /// mean of 1.5.
        /// </summary>
        public override NDArray Calculate(NDArray preds, NDArray labels)
        {
            NDArray diff = preds - labels;
            NDArray absDiff = abs(diff);
            return np.mean(absDiff);
        }
    }
}
