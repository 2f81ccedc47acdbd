/*
 * Offers three console writers. Error and Always write straight to the process console, while Info
 * can be silenced under a test runner or redirected for a while. Info is silent only when one
 * environment variable is set and a second one is unset or empty. RedirectInfo swaps Info's
 * writers and returns a scope whose Dispose puts back the pair that was active before, so nested
 * redirects unwind correctly when disposed in reverse order.
 */
using System;
using System.IO;

namespace Unity.IL2CPP.Common
{
    public static class ConsoleOutput
    {
        public static readonly IConsoleOutput Error = new ErrorOutput();
        public static readonly IConsoleOutput Info = new InfoOutput();
        /// <summary>
        /// Always is a separate ErrorOutput instance, so it is never silenced.
        /// </summary>
        public static readonly IConsoleOutput Always = new ErrorOutput();

        public interface IConsoleOutput
        {
            TextWriter Stdout { get; }
            TextWriter Stderr { get; }
            void WriteLine();
            void WriteLine(string msg);
            void WriteLine(object obj);
            void WriteLine(string msg, params object[] args);
        }


        private class ErrorOutput : IConsoleOutput
        {
            public TextWriter Stdout => Console.Out;
            public TextWriter Stderr => Console.Error;

            public void WriteLine() => Console.WriteLine();
            public void WriteLine(string msg) => Console.WriteLine(msg);
            public void WriteLine(object obj) => Console.WriteLine(obj);
            public void WriteLine(string msg, params object[] args) => Console.WriteLine(msg, args);
        }

        private class InfoOutput : IConsoleOutput
        {
            private TextWriter _currentStdout;
            private TextWriter _currentStderr;

            public InfoOutput()
            {
                // Chosen once at construction; in silent mode both writers start as
                // TextWriter.Null.
                _currentStdout = Silent ? TextWriter.Null : Console.Out;
                _currentStderr = Silent ? TextWriter.Null : Console.Error;
            }

            public TextWriter Stdout => _currentStdout;
            public TextWriter Stderr => _currentStderr;

            static bool Silent
            {
                // For example, with the runner variable set to "1" and the disable variable unset,
                // this is true; setting the disable variable to any non-empty value makes it
                // false.
                get { return IsRunningUnderTestRunner && !IsTestRunnerDisableSilent; }
            }

            static bool IsRunningUnderTestRunner
            {
                get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("IL2CPP_TEST_RUNNING_UNDER_TEST_RUNNER")); }
            }

            static bool IsTestRunnerDisableSilent
            {
                get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("IL2CPP_TEST_RUNNING_DISABLE_SILENT")); }
            }

            public IDisposable BeginCustomOutput(TextWriter stdout, TextWriter stderr)
            {
                // The scope captures the writers before they are replaced, and that capture is
                // what lets Dispose restore them.
                var disposable = new CustomOutputScope(this, _currentStdout, _currentStderr);
                _currentStdout = stdout;
                _currentStderr = stderr;
                return disposable;
            }

            void SetCustomOutput(TextWriter stdout, TextWriter stderr)
            {
                _currentStdout = stdout;
                _currentStderr = stderr;
            }

            public void WriteLine()
            {
                // Silent is read from the environment again on every call, so even a redirected
                // writer gets nothing from WriteLine while silent; code that uses Stdout or Stderr
                // directly bypasses this check.
                if (Silent) return;
                _currentStdout.WriteLine();
            }
            public void WriteLine(string msg)
            {
                if (Silent) return;
                _currentStdout.WriteLine(msg);
            }
            /// <summary>
            /// obj.ToString() is called directly, so a null obj throws NullReferenceException even
            /// when silent.
            /// </summary>
            public void WriteLine(object obj) => WriteLine(obj.ToString());
            /// <summary>
            /// Formatting happens before the silence check, so a bad format string throws even when
            /// output is suppressed.
            /// </summary>
            public void WriteLine(string msg, params object[] args) => WriteLine(string.Format(msg, args));

            class CustomOutputScope : IDisposable
            {
                private TextWriter _previousStdout;
                private TextWriter _previousStderr;
                private InfoOutput _parent;

                public CustomOutputScope(InfoOutput parent, TextWriter previousStdout, TextWriter previousStderr)
                {
                    _parent = parent;
                    _previousStdout = previousStdout;
                    _previousStderr = previousStderr;
                }

                public void Dispose()
                {
                    // Restores the writers captured when this scope began, not the defaults;
                    // disposing scopes out of order leaves the pair captured by whichever scope
                    // was disposed last.
                    _parent.SetCustomOutput(_previousStdout, _previousStderr);
                }
            }
        }

        public static IDisposable RedirectInfo(TextWriter stdout, TextWriter stderr)
        {
            // The cast holds because Info is always created as an InfoOutput.
            return ((InfoOutput)Info).BeginCustomOutput(stdout, stderr);
        }
    }
}
