/*
 * The contract for a cruise and analysis loop that reaches the camera only through the host's
 * function and parameter callbacks.
 */
using System;

namespace IScript
{
    public interface ICruiseAnalyzeScript
    {
        bool IsAnalyzing { get; set; }
        bool IsCruising { get; set; }
        Func<string, object[], object> CallFunction { get; set; }
        Func<string, string> CallParameter { get; set; }

        bool Start();
    }
}
