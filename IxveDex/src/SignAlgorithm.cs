/*
 * Names two hash algorithms, SHA1 and SHA256, as enum values.
 */
namespace IxveDex
{
    /// <summary>
    /// Without explicit values, SHA1 is 0 and SHA256 is 1.
    /// </summary>
    public enum SignAlgorithm { SHA1, SHA256 }
}
