/*
 * Random source with the same method shapes as System.Random.
 */
namespace Talritix.Common.Basic.PRNG;

public interface IRandom
{
    int Next();
    int Next(int maxValue);
    int Next(int minValue, int maxValue);
    long NextInt64();
    double NextDouble();
    void NextBytes(byte[] bytes);
}
