/*
 * Hands out consecutive integers from a shared static counter, starting at zero.
 */
namespace NeuralNetwork.NumSharp
{
    public class Util
    {
        static int counter = 0;

        public static int GetNext()
        {
            return counter++;
        }
    }
}
