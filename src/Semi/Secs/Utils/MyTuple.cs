/*
 * A mutable pair holding two values of any types.
 */
namespace Semi.Secs.Utils
{
    /// <summary>
    /// replacement of KeyValuePair 
    /// </summary>
    public class MyTuple<TValue1, TValue2>
    {
        public TValue1 T1 { get; set; }

        public TValue2 T2 { get; set; }

        /// <summary>
        /// Leaves both values at their defaults.
        /// </summary>
        public MyTuple() { }
        public MyTuple(TValue1 t1, TValue2 t2)
        {
            T1 = t1;

            T2 = t2;
        }
    }
}
