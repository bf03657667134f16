namespace Lanteno.Utils.Data
{
    /// <summary>
    /// Two values kept together. It is a class, so every holder of a pair sees a Second set
    /// through any of them.
    /// </summary>
    /// <typeparam name="TFirst">Type of the first value</typeparam>
    /// <typeparam name="TSecond">Type of the second value</typeparam>
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        /// <summary>
        /// The first value
        /// </summary>
        public TFirst First { get; private set; }

        /// <summary>
        /// The second value
        /// </summary>
        public TSecond Second { get; set; }
    }
}
