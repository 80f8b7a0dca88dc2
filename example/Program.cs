// The start. Unity loads these scripts in the game; here this program does the host's part on the
// stand-ins in stubs/ and no more: it makes the GameObject, runs the frames and steps the training
// coroutine one step a frame, as StartCoroutine would.
using System;
using System.Collections;
using NeuralNetwork.NumSharp;
using NeuralNetwork.NumSharp.Cost;
using NeuralNetwork.NumSharp.Layers;
using NeuralNetwork.NumSharp.Metrics;
using NeuralNetwork.NumSharp.Optimizers;
using NumSharp;
using UnityEngine;

GameObject game = new GameObject();
GogGalaxyManager galaxy = game.AddComponent<GogGalaxyManager>();
galaxy.clientID = args.Length > 0 ? args[0] : "example-client";
galaxy.clientSecret = args.Length > 1 ? args[1] : "example-secret";
galaxy.Init();
galaxy.AddAchievementToQueue("FIRST_STEPS");
galaxy.AddAchievementToQueue("FIRST_STEPS");
galaxy.AddAchievementToQueue("TRUTH_TABLE");

BaseOptimizer adam = BaseOptimizer.Get("adam");
adam.LearningRate = 0.1f;
NeuralNet net = new NeuralNet(adam, new MeanSquaredError(), new BinaryAccuacy());
net.Add(new FullyConnected(3, 8, new Sigmoid()));
net.Add(new FullyConnected(8, 1, new Sigmoid()));
net.EpochEnd += (sender, end) => Console.WriteLine("Epoch " + end.Epoch + ": loss " + end.Loss + ", binary accuracy " + end.Metric);

// OR, with a constant third input that stands in for a bias.
NDArray x = np.array(new float[,] { { 0, 0, 1 }, { 0, 1, 1 }, { 1, 0, 1 }, { 1, 1, 1 } });
NDArray y = np.array(new float[,] { { 0 }, { 1 }, { 1 }, { 1 } });
IEnumerator training = net.Train(x, y, 20, 1, true);

// Each frame runs the manager's Update, then one step of the coroutine. Sign-in, the stats request
// and the unlocks take the first frames.
while (training.MoveNext())
{
    game.SendMessage("Update");
}

Console.WriteLine("Predict:");
Console.WriteLine(net.Predict(x).ToString());

UnityEngine.Object.Destroy(game);
Console.WriteLine("GOG Galaxy initialized: " + GogGalaxyManager.IsInitialized());
