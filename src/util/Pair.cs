/*
 * A mutable holder of two values, set through its properties.
 */
namespace weltator.util
{
    public class Pair<TFirst, TSecond>
    {
        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }
}
