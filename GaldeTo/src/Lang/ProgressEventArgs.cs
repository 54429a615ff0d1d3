namespace GaldeTo.Lang
{
    public class ProgressEventArgs
    {
        public readonly int max;
        public readonly int delay;
        public readonly int period;

        /// <summary>
        /// 用于处理一段ms数后取消继续递增,以免一直订阅
        /// </summary>
        public long Elapsed { get; set; }

        public int Progress { get; set; }

        public ProgressEventArgs(int max, int delay, int period)
        {
            this.max = max;
            this.delay = delay;
            this.period = period;
        }

        /// <summary>
        /// This compares against a fixed 100, not max, so with max below 100 the progress loop ends
        /// only by running past max.
        /// </summary>
        public bool IsCompleted()
        {
            return Progress >= 100;
        }

        public override string ToString()
        {
            return "ProgressEventArgs{progress: " + Progress + ", elapsed: " + Elapsed + "ms" +
                   ", max: " + max + ", delay: " + delay + "ms, period: " + period + "}";
        }
    }
}
