/*
 * Reports how many logical processors the runtime sees for this process.
 */
using System;

namespace MediaSuite.Core
{
    public static class SystemInfo
    {
        public static int GetCpuNumberOfLogicalProcessors()
        {
            return Environment.ProcessorCount;
        }
    }
}
