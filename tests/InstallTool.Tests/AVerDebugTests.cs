/*
 * Checks that AVerDebug.Log reaches the process-wide Trace listeners when given a string and a
 * boxed number. Each message must end in CRLF.
 */
using System.Diagnostics;
using System.Text;
using DorteRo;
using Xunit;

namespace InstallTool.Tests
{
    public class AVerDebugTests
    {
        /// <summary>
        /// Collects all text written to it. WriteLine appends only \n, so the \r\n the assertions
        /// look for must come from the logged text itself.
        /// </summary>
        class Capture : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { Text.Append(message); }
            public override void WriteLine(string message) { Text.Append(message + "\n"); }
        }

        [Fact]
        public void LogReachesTraceListeners()
        {
            var capture = new Capture();
            Trace.Listeners.Add(capture);
            try
            {
                AVerDebug.Log("logged text");
                AVerDebug.Log((object)12345);
            }
            finally
            {
                // Removed in finally because Trace.Listeners is shared by the whole process, and a
                // leftover listener would keep collecting other output.
                Trace.Listeners.Remove(capture);
            }
            Assert.Contains("logged text\r\n", capture.Text.ToString());
            Assert.Contains("12345\r\n", capture.Text.ToString());
        }
    }
}
