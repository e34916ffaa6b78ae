/*
 * Times one tokenize-then-infer run with a single stopwatch and reports token counts, durations
 * and tokens per second on one line. The stopwatch starts in the constructor. TokenizationComplete
 * records the tokenize time and restarts from zero, InferenceComplete records the inference time
 * and fills in the totals, and StringReport reads the result, so the calls must come in that
 * order.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Ozeki
{
    public class OzPerformanceReport
    {
        public int InputTokenCount;
        public int OutputTokenCount;
        public int TotalTokenCount;
        public long TokenizeMS;
        public long InferenceMS;
        public long TotalTimeMS;
        Stopwatch _stopWatch;

        public void Start()
        {
            // Has no effect while the stopwatch still runs from the constructor, so tokenize time
            // counts from construction.
            _stopWatch.Start();
        }

        public void TokenizationComplete(int inputTokenCount)
        {
            _stopWatch.Stop();
            this.TokenizeMS = _stopWatch.ElapsedMilliseconds;
            // Reset before Start so the inference time excludes the tokenize time.
            _stopWatch.Reset();
            this.InputTokenCount = inputTokenCount;
            _stopWatch.Start();
        }

        public void InferenceComplete(int outputTokenCount)
        {
            _stopWatch.Stop();
            this.InferenceMS = _stopWatch.ElapsedMilliseconds;
            this.OutputTokenCount = outputTokenCount;
            this.TotalTimeMS = TokenizeMS + InferenceMS;
            this.TotalTokenCount = InputTokenCount + OutputTokenCount;
        }

        public OzPerformanceReport()
        {
            _stopWatch = Stopwatch.StartNew();
        }

        public string StringReport()
        {
            // A zero duration makes these floating-point divisions give Infinity or NaN instead of
            // throwing.
            double totalTokPerSec = TotalTokenCount / ((double)TotalTimeMS / 1000);
            double tokenizeTokPerSec = InputTokenCount / ((double)TokenizeMS / 1000);
            double inferenceTokPerSec = OutputTokenCount / ((double)InferenceMS / 1000);

            StringBuilder sb = new StringBuilder();
            sb.Append("Total time: " + formatTime(this.TotalTimeMS) + " sec, " + this.TotalTokenCount.ToString() + " tok (" + numFormat(totalTokPerSec) + " tok/sec); ");
            sb.Append("Tokenization: " + formatTime(this.TokenizeMS) + " sec, " + InputTokenCount.ToString() + " tok (" + numFormat(tokenizeTokPerSec) + " tok/sec); ");
            sb.Append("Inference: " + formatTime(this.InferenceMS) + " sec, " + OutputTokenCount.ToString() + " tok (" + numFormat(inferenceTokPerSec) + " tok/sec); ");

            return sb.ToString();
        }

        string formatTime(long ms)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(ms);
            // Uses Minutes rather than TotalMinutes, so whole hours drop out; for example, 61500
            // ms formats as 01:01.500.
            return string.Format("{0:D2}:{1:D2}.{2:D3}", ts.Minutes, ts.Seconds, ts.Milliseconds);
        }

        string numFormat(double value)
        {
            return value.ToString("F2");
        }
    }
}
