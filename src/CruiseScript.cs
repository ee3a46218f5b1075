/*
 * Runs a background loop driven entirely through two host callbacks: CallParameter reads settings
 * and CallFunction invokes named actions. The host sets IsCruising and IsAnalyzing and then calls
 * Start. The loop thread ends itself once both flags are false, so turning a flag on again later
 * needs another Start.
 */
using System;
using System.Threading;
using IScript;

namespace Video
{
    /// <summary>
    /// Moves the camera through the angles of the setting cruise in turn, waiting cruisewait ms
    /// at each, and runs an analysis pass whenever analysing, until neither is wanted.
    /// </summary>
    public class CruiseScript : ICruiseAnalyzeScript
    {
        private bool isAnalyzing;
        private bool isCruising;
        /// <summary>
        /// True while a loop thread exists. Start sets it and Run clears it under the same lock, so
        /// at most one loop runs.
        /// </summary>
        private bool isRunning;
        private Func<string, object[], object> callFunction;
        private Func<string, string> callParameter;

        public bool IsAnalyzing
        {
            get { return isAnalyzing; }
            set { isAnalyzing = value; }
        }

        public bool IsCruising
        {
            get { return isCruising; }
            set { isCruising = value; }
        }

        public Func<string, object[], object> CallFunction
        {
            get { return callFunction; }
            set { callFunction = value; }
        }

        public Func<string, string> CallParameter
        {
            get { return callParameter; }
            set { callParameter = value; }
        }

        /// <summary>
        /// Always returns true. A call while the loop runs starts nothing new, and the running loop
        /// picks up the flags on its next turn.
        /// </summary>
        public bool Start()
        {
            lock (this)
            {
                if (!isRunning)
                {
                    isRunning = true;
                    Thread thread = new Thread(Run);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            return true;
        }

        private void Run()
        {
            // Taken modulo the number of angles on each turn, so with cruise "0,90,180" the turns
            // go 0, 90, 180, 0 and so on.
            int next = 0;
            while (true)
            {
                lock (this)
                {
                    // The exit is decided under the lock Start takes, so a Start made after
                    // setting a flag either finds this thread still going or starts a new one.
                    if (!isCruising && !isAnalyzing)
                    {
                        isRunning = false;
                        return;
                    }
                }

                if (isCruising)
                {
                    // Both settings are read on every turn, so edits take effect at the next
                    // angle. A missing setting or a non-numeric entry throws on this thread.
                    string[] angles = callParameter("cruise").Split(',');
                    callFunction("GoHorizon", new object[] { int.Parse(angles[next++ % angles.Length]) });
                    Thread.Sleep(int.Parse(callParameter("cruisewait")));
                }
                // Runs after the cruise wait, so a pass follows the move. With cruising off,
                // passes follow each other with no pause.
                if (isAnalyzing)
                    callFunction("AnalyzeStrategy", new object[0]);
            }
        }
    }
}
