/*
 * Trains small two-layer sigmoid nets on the OR table, stepping Train's coroutine by hand. The
 * tests check the drop in loss, the EpochEnd events, the metrics, one Adam step, predicting in the
 * middle of training, and ClearBeforeSave. NewNet seeds NumSharp's generator before building, so
 * every call starts from the same weights.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NeuralNetwork.NumSharp;
using NeuralNetwork.NumSharp.Cost;
using NeuralNetwork.NumSharp.Layers;
using NeuralNetwork.NumSharp.Metrics;
using NeuralNetwork.NumSharp.Optimizers;
using NumSharp;
using Xunit;

public class NeuralNetTests
{
    /// <summary>
    /// Unlike the example's input there is no constant third column, and the layers have no bias.
    /// </summary>
    static readonly NDArray X = np.array(new float[,] { { 0, 0 }, { 0, 1 }, { 1, 0 }, { 1, 1 } });
    static readonly NDArray Y = np.array(new float[,] { { 0 }, { 1 }, { 1 }, { 1 } });

    static NeuralNet NewNet()
    {
        np.random.seed(1);
        NeuralNet net = new NeuralNet(new Adam(0.1f), new MeanSquaredError(), new BinaryAccuacy());
        net.Add(new FullyConnected(2, 4, new Sigmoid()));
        net.Add(new FullyConnected(4, 1, new Sigmoid()));
        return net;
    }

    /// <summary>
    /// Drains a coroutine the way a host would, one MoveNext per frame, ignoring what it yields.
    /// </summary>
    static void Run(IEnumerator coroutine)
    {
        while (coroutine.MoveNext())
        {
        }
    }

    [Fact]
    public void TrainLowersTheLoss()
    {
        NeuralNet net = NewNet();
        // Loss before training; training must at least halve it.
        float before = (float)net.Cost.Forward(net.Predict(X), Y);
        List<EpochEndEventArgs> ends = new List<EpochEndEventArgs>();
        net.EpochEnd += (sender, end) => ends.Add(end);

        Run(net.Train(X, Y, 50, 2, true));

        Assert.True((float)net.Cost.Forward(net.Predict(X), Y) < before / 2);
        // One EpochEnd per epoch is expected, numbered from 1, each carrying the same loss and
        // metric that the net records in TrainingLoss and TrainingMetrics.
        Assert.Equal(Enumerable.Range(1, 50), ends.Select(end => end.Epoch));
        Assert.Equal(net.TrainingLoss, ends.Select(end => end.Loss));
        Assert.Equal(net.TrainingMetrics, ends.Select(end => end.Metric));
        Assert.True(net.TrainingLoss.Last() < net.TrainingLoss.First());
        Assert.Equal(1f, net.TrainingMetrics.Last());
        // The constructor must throw for a null optimizer or a null cost.
        Assert.Throws<System.Exception>(() => new NeuralNet(null, new MeanSquaredError()));
        Assert.Throws<System.Exception>(() => new NeuralNet(new Adam(), null));
    }

    [Fact]
    public void MetricsScoreTheirRows()
    {
        NDArray preds = np.array(new float[,] { { 0.6f, 0.4f }, { 0.1f, 0.9f } });
        NDArray labels = np.array(new float[,] { { 1, 0 }, { 0, 1 } });
        Assert.Equal(1.0, (double)new Accuacy().Calculate(preds, labels), 5);
        Assert.Equal(0.5, (double)new Accuacy().Calculate(preds, np.array(new float[,] { { 1, 0 }, { 1, 0 } })), 5);
        // Rounding each prediction at 0.5 gives [[1, 0], [0, 1]], which agrees with these labels
        // in 3 of 4 places, so the result is 0.75.
        Assert.Equal(0.75, (double)new BinaryAccuacy().Calculate(preds, np.array(new float[,] { { 1, 0 }, { 0, 0 } })), 5);
        // (|1 − 2| + |3 − 1|) / 2 = 1.5.
        Assert.Equal(1.5, (double)new MeanAbsoluteError().Calculate(np.array(new float[] { 1, 3 }), np.array(new float[] { 2, 1 })), 5);
    }

    [Fact]
    public void AdamStepsAgainstTheGradientAtTheDecayedRate()
    {
        Assert.IsType<Adam>(BaseOptimizer.Get("adam"));
        // An unknown name must give null rather than throw.
        Assert.Null(BaseOptimizer.Get("sgd"));

        Adam adam = new Adam(0.1f, decayRate: 1f);
        FullyConnected layer = new FullyConnected(1, 1);
        // Weight and gradient are set by hand so that the single step can be worked out exactly.
        layer.Parameters["w"] = np.array(new double[,] { { 1 } });
        layer.Grads["w"] = np.array(new double[,] { { 0.5 } });

        adam.Update(1, layer);

        // At iteration 1 the bias-corrected step is 1, times 0.1 / (1 + 1·1).
        Assert.Equal(0.95, (double)layer.Parameters["w"][0, 0], 4);
        // The decay must scale only the step; LearningRate itself stays 0.1.
        Assert.Equal(0.1f, adam.LearningRate);
    }

    [Fact]
    public void PredictBetweenTrainingFramesLeavesTrainingWhole()
    {
        NeuralNet net = NewNet();
        IEnumerator training = net.Train(X, Y, 5, 2);

        while (training.MoveNext())
        {
            // Predict runs between every two training steps, yet training must still end with one
            // loss per epoch, so predicting must not disturb the state that training keeps between
            // frames.
            Assert.Equal(new long[] { 4, 1 }, net.Predict(X).shape);
        }

        Assert.Equal(5, net.TrainingLoss.Count);
    }

    [Fact]
    public void ClearBeforeSaveKeepsOnlyParameters()
    {
        NeuralNet net = NewNet();
        Run(net.Train(X, Y, 2, 2, true));
        // Predictions are taken before clearing and compared at the end, to show that the weights
        // survive.
        double[] predicted = net.Predict(X).ToArray<double>();

        net.ClearBeforeSave();

        Assert.Empty(net.TrainingLoss);
        Assert.Empty(net.TrainingMetrics);
        Assert.Null(net.Metric);
        foreach (BaseLayer layer in net.Layers)
        {
            Assert.True(layer.Input is null && layer.Output is null && layer.OutputPredict is null && layer.InputGrad is null);
            Assert.Empty(layer.Grads);
            Assert.True(layer.Activation.Output is null && layer.Activation.OutputPredict is null && layer.Activation.InputGrad is null);
            // Only w remains, as FullyConnected has no bias parameter.
            Assert.Single(layer.Parameters);
        }
        Assert.Equal(predicted, net.Predict(X).ToArray<double>());
    }
}
