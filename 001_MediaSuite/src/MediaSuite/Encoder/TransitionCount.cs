/*
 * Exposes one static, mutable integer, Count, shared across the process and starting at 113.
 */
using System.Text;

namespace MediaSuite.Encoder
{
    public class TransitionCount
    {
        public static int Count = 113;
    }
}
