/*
 * Feed-forward network that chains layers, trains them with a cost and an optimizer, and predicts.
 * Train is a Unity coroutine. Each epoch it slices the data into row batches, runs the layers
 * forward, takes the loss and an optional metric, backpropagates from the last layer to the first,
 * and then lets the optimizer update every layer, yielding a frame between steps. Batch results
 * are averaged into the history lists and reported through EpochEnd. Predict goes through each
 * layer's ForwardPredict and OutputPredict instead of Forward and Output.
 */
using NeuralNetwork.NumSharp.Cost;
using NeuralNetwork.NumSharp.Layers;
using NeuralNetwork.NumSharp.Metrics;
using NeuralNetwork.NumSharp.Optimizers;
using NumSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NeuralNetwork.NumSharp
{
    public class NeuralNet
    {
        public List<BaseLayer> Layers { get; set; }
        public BaseOptimizer Optimizer { get; set; }
        public BaseCost Cost { get; set; }
        public BaseMetric Metric { get; set; }
        public List<float> TrainingLoss { get; set; }
        public List<float> TrainingMetrics { get; set; }
        /// <summary>
        /// Loss and metric values for the current epoch's batches, cleared when each epoch starts.
        /// </summary>
        List<float> batchLoss = new List<float>();
        List<float> batchMetrics = new List<float>();

        public string Type = string.Empty;
        NDArray xtrain;
        NDArray ytrain;
        public bool IsTraining = false;
        

        public event EventHandler<EpochEndEventArgs> EpochEnd;

        /// <summary>
        /// Optimizer and cost are required and throw when null; metric may be null, and Train then
        /// skips metric work.
        /// </summary>
        public NeuralNet(BaseOptimizer optimizer,
                      BaseCost cost,
                      BaseMetric metric = null)
        {
            Layers = new List<BaseLayer>();
            TrainingLoss = new List<float>();
            TrainingMetrics = new List<float>();
            if (optimizer == null)
            {
                throw new Exception("Need optimizer");
            }
            Optimizer = optimizer;
            if (cost == null)
            {
                throw new Exception("Need cost");
            }
            Cost = cost;
            Metric = metric;
        }
        
        public void Add(BaseLayer layer)
        {
            Layers.Add(layer);
        }
        
        /// <summary>
        /// Drops training data, epoch buffers, history, the metric and each layer's saved state,
        /// and marks training stopped. Optimizer, Cost and Layers stay.
        /// </summary>
        public void ClearBeforeSave()
        {
            batchLoss.Clear();
            batchMetrics.Clear();
            xtrain = null;
            ytrain = null;
            Metric = null;
            TrainingLoss.Clear();
            TrainingMetrics.Clear();

            foreach (BaseLayer layer in Layers)
                layer.ClearbeforeSave();

            IsTraining = false;
        }
        
        /// <summary>
        /// Runs as a coroutine, and IsTraining stays true until it ends. The epoch index i,
        /// starting at 1, is the iteration passed to the optimizer, so every batch in an epoch uses
        /// the same value.
        /// </summary>
        public IEnumerator Train(NDArray x, NDArray y, int numIterations, int batchSize, bool calcMetrics = false)
        {
            IsTraining = true;

            for (int i = 1; i <= numIterations; i++)
            {
                int start = 0;
                System.Diagnostics.Stopwatch epochWatch = System.Diagnostics.Stopwatch.StartNew();
                batchLoss.Clear();
                batchMetrics.Clear();
                while (true)
                {
                    int fin = start + batchSize;
                    if (x is null || y is null)
                    {
                        break;
                    }
                    // Rows start..fin form one batch through NumSharp's string slice. With 100
                    // rows and batchSize 32, batches start at 0, 32, 64 and 96, and the loop ends
                    // when start reaches 128.
                    xtrain = x[start + ":" + fin];
                    yield return new WaitForEndOfFrame();
                    ytrain = y[start + ":" + fin];
                    yield return new WaitForEndOfFrame();

                    if (xtrain is null)
                    {
                        break;
                    }

                    // A null met along the way leaves only this epoch's batch loop; the epoch
                    // still closes and the next one starts.
                    bool breakit = false;
                    lastLayer = null;
                    foreach (BaseLayer layer in Layers)
                    {
                        if (lastLayer == null)
                        {
                            layer.Forward(xtrain);
                        }
                        else
                        {
                            if (lastLayer.Output is null)
                            {
                                breakit = true;
                                break;
                            }

                            layer.Forward(lastLayer.Output);
                        }
                        this.lastLayer = layer;
                        yield return new WaitForEndOfFrame();
                    }


                    if (breakit)
                        break;

                    if (lastLayer == null)
                        break;

                    NDArray outs = lastLayer.Output;
                    if (ytrain is null || ytrain is null)
                    {
                        break;
                    }
                    NDArray loss = Cost.Forward(outs, ytrain);
                    // Every value of the cost output is appended, so the epoch loss is the mean
                    // over all recorded values.
                    batchLoss.AddRange(loss.Data<float>());
                    yield return new WaitForEndOfFrame();

                    if (calcMetrics && Metric != null)
                    {
                        NDArray metrics = Metric.Calculate(outs, ytrain);
                        batchMetrics.AddRange(metrics.Data<float>());
                    }
                    yield return new WaitForEndOfFrame();

                    if (ytrain is null)
                    {
                        break;
                    }
                    NDArray gradOutput = Cost.Backward(outs, ytrain);

                    curGradOutput = gradOutput;

                    for (int li = Layers.Count - 1; li >= 0; li--)
                    {
                        layer = Layers[li];
                        // FullyConnected layers are backpropagated here: the activation's gradient
                        // comes first, then InputGrad = grad·Wᵀ and Grads["w"] = Inputᵀ·grad.
                        // Other layers use their own Backward.
                        if (layer is FullyConnected)
                        {
                            if (layer.Activation != null)
                            {
                                layer.Activation.Backward(curGradOutput);
                                if (layer.Activation.InputGrad is null)
                                {
                                    breakit = true;
                                    break;
                                }
                                else
                                {
                                    curGradOutput = layer.Activation.InputGrad;
                                }
                            }

                            NDArray weightsT = layer.Parameters["w"].transpose();
                            // The gradient's columns must match the layer's output width. On a
                            // mismatch the whole coroutine ends with IsTraining false and no
                            // EpochEnd for this epoch.
                            if (weightsT.Shape[0] != curGradOutput.Shape[1])
                            {
                                UnityEngine.Debug.LogError("WTF in ML");
                                IsTraining = false;
                                yield break;
                            }

                            layer.InputGrad = np.dot(curGradOutput, weightsT);
                            yield return new WaitForEndOfFrame();

                            if (layer.Input is null)
                            {
                                breakit = true;
                                break;
                            }

                            layer.Grads["w"] = np.dot(layer.Input.transpose(), curGradOutput);
                        }
                        else
                        {
                            layer.Backward(curGradOutput);
                        }

                        if (layer.InputGrad is null)
                        {
                            breakit = true;
                            break;
                        }

                        // The layer's input gradient becomes the output gradient for the layer
                        // before it.
                        curGradOutput = layer.InputGrad;   
                        yield return new WaitForEndOfFrame();
                    }

                    if (breakit || Optimizer == null)
                        break ;

                    // Runs only after the whole backward pass, so every gradient comes from the
                    // same batch.
                    foreach (BaseLayer ll in Layers)
                    {
                        Optimizer.Update(i, ll);
                        yield return new WaitForEndOfFrame();
                    }

                    start += batchSize;

                    if (start >= x.shape[0])
                    {
                        break;
                    }
                }
    
                // Averages are rounded to two decimals: batch losses 0.514 and 0.498 average 0.506
                // and are stored as 0.51.
                if(batchMetrics.Count > 0)
                    TrainingMetrics.Add(calcMetrics && Metric != null ? (float)Math.Round(batchMetrics.Average(), 2) : 0f);
                if (batchLoss.Count > 0)
                {
                    float epochLoss = (float)Math.Round(batchLoss.Average(), 2);
                    TrainingLoss.Add(epochLoss);
                    // Raised only when some loss was recorded. The metric passed is this epoch's
                    // value, or 0 when none was taken.
                    EpochEnd?.Invoke(this, new EpochEndEventArgs(i, epochLoss, batchMetrics.Count > 0 ? TrainingMetrics.Last() : 0f, epochWatch.ElapsedMilliseconds));
                }
            }

            IsTraining = false;
            yield return null;
        }

        /// <summary>
        /// These fields are Train's. ForwardPredict keeps its own last layer, so Predict may run
        /// while Train is suspended at a yield.
        /// </summary>
        BaseLayer lastLayer;
        NDArray curGradOutput;
        BaseLayer layer;
        
        public NDArray Predict(NDArray x)
        {
            return ForwardPredict(x);
        }

        /// <summary>
        /// Layers must not be empty: with none, lastLayer stays null and reading its OutputPredict
        /// throws.
        /// </summary>
        NDArray ForwardPredict(NDArray x)
        {
            BaseLayer lastLayer = null;
            foreach (BaseLayer layer in Layers)
            {
                if (lastLayer == null)
                {
                    layer.ForwardPredict(x);
                }
                else
                {
                    layer.ForwardPredict(lastLayer.OutputPredict);
                }
                lastLayer = layer;
            }
            return lastLayer.OutputPredict;
        }

        /// <summary>
        /// Chains each layer's own Backward from last to first, without Train's FullyConnected
        /// handling. It writes into the same curGradOutput and layer fields that Train uses.
        /// </summary>
        void Backward(NDArray gradOutput)
        {
            curGradOutput = gradOutput;
            for (int li = Layers.Count - 1; li >= 0; li--)
            {
                layer = Layers[li];
                layer.Backward(curGradOutput);
                curGradOutput = layer.InputGrad;
            }
        }

    }
}
