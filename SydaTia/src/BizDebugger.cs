using System.Diagnostics;
using NLog;

namespace SydaTia
{
    /// <summary>
    /// Writes timing notes to the debug log: each line tells the time since the debugger was made.
    /// </summary>
    public class BizDebugger
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static BizDebugger instance = new BizDebugger();

        private readonly string name;
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public static BizDebugger Instance
        {
            get { return instance; }
        }

        public BizDebugger() : this(string.Empty)
        {
        }

        public BizDebugger(string name)
        {
            this.name = name;
        }

        public void Debug(string message)
        {
            string text = string.Format("{0}{1} ({2} ms)", string.IsNullOrEmpty(name) ? "" : name + ": ", message, watch.ElapsedMilliseconds);
            logger.Debug(text);
        }
    }
}
