/*
 * Reports progress and messages for a long run in one of two modes: a fixed three-line header at
 * the top of a console window, or plain lines on the given writers. Plain lines are used when
 * output is redirected or console calls fail. PrepareConsole, called by both constructors, picks
 * the mode by setting _consoleEnabled, and any later console exception switches to plain mode for
 * good. WriteConsoleProgress redraws the TITLE, DESCRIPTION and PROGRESS header, and
 * WriteConsoleMessage scrolls messages in the area below it, both under a spin lock on
 * _consoleInUse. An optional log file receives errors and logged messages and is flushed after
 * each write.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Isotope3D
{
    public class ConsoleStatusReporter : IStatusReporter
    {
        private readonly TextWriter _stdOut;
        private readonly TextWriter _stdErr;
        private readonly bool _logEnabled;
        private readonly StreamWriter _log;
        private bool _consoleEnabled;

        private string _title;
        private string _description = "";
        /// <summary>
        /// Values below 0 mean no progress yet and print as an empty PROGRESS value, so starting at
        /// -1 keeps the header blank until a percentage arrives.
        /// </summary>
        private float _percentComplete = -1;
        /// <summary>
        /// It is filled with WindowWidth spaces in PrepareConsole and written three times to wipe
        /// the header rows.
        /// </summary>
        private string _blankLine;
        /// <summary>
        /// _curRow is the last row a message went to, and _messageAreaTopLine is the first row
        /// under the header.
        /// </summary>
        private int _curRow;
        private int _messageAreaTopLine;

        /// <summary>
        /// It is 0 when the console is free and 1 while a SpinLockHolder holds it; volatile lets
        /// spinning threads see the release written by Dispose.
        /// </summary>
        private volatile int _consoleInUse;

        public ConsoleStatusReporter(string title, string logFilename, TextWriter stdOut, TextWriter stdErr)
        {
            _title = title;
            _stdOut = stdOut;
            _stdErr = stdErr;

            // A null or empty name turns logging off, and so does a file that can't be created, so
            // the constructor does not fail on a bad log path.
            _logEnabled = !String.IsNullOrEmpty(logFilename);
            if (_logEnabled)
            {
                try
                {
                    _log = File.CreateText(logFilename);
                }
                catch (Exception)
                {
                    _logEnabled = false;
                }
            }

            PrepareConsole();
        }

        public ConsoleStatusReporter(string title, StreamWriter logFile, TextWriter stdOut, TextWriter stdErr)
        {
            _title = title;
            _stdOut = stdOut;
            _stdErr = stdErr;

            // The caller keeps ownership of this writer, and nothing in this class closes it.
            _logEnabled = logFile != null;
            _log = logFile;

            PrepareConsole();
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // Setting the title only updates the window caption, and the TITLE header line
                // picks up the new value on the next redraw. A failure here drops the reporter to
                // plain output.
                if (_consoleEnabled)
                {
                    try
                    {
                        Console.Title = _title;
                    }
                    catch (Exception)
                    {
                        _consoleEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Use it with a using block: the constructor spins until it flips _consoleInUse from 0 to
        /// 1, and Dispose sets it back to 0. It isn't reentrant, so code already holding it must
        /// not create another on the same thread or it spins forever.
        /// </summary>
        public class SpinLockHolder : IDisposable
        {
            private readonly ConsoleStatusReporter _reporter;

            public SpinLockHolder(ConsoleStatusReporter reporter)
            {
                _reporter = reporter;
                SpinWait.SpinUntil(() =>
                                       Interlocked.CompareExchange(ref reporter._consoleInUse, 1, 0) == 0
                    );
            }

            public void Dispose()
            {
                _reporter._consoleInUse = 0;
            }
        }

        /// <summary>
        /// In console mode the error replaces the DESCRIPTION line, keeps the current percentage
        /// and has no "Error:" prefix. Otherwise it goes to the error writer with the prefix, and
        /// the log gets the prefixed line whenever logging is on.
        /// </summary>
        public void ReportError(string error)
        {
            if (_consoleEnabled)
            {
                WriteConsoleProgress(error, _percentComplete);
            }
            else
            {
                _stdErr.WriteLine(String.Format("Error: {0}", error));
            }
            if (_logEnabled)
            {
                _log.WriteLine(String.Format("Error: {0}", error));
                _log.Flush();
            }
        }

        /// <summary>
        /// The overall percentage is ignored, and only the step percentage is shown.
        /// </summary>
        public void ReportProgress(string message, float stepPercentComplete, float overallPercentComplete)
        {
            ReportProgress(message, stepPercentComplete);
        }

        public void ReportProgress(string message, float stepPercentComplete)
        {
            WriteConsoleProgress(message, stepPercentComplete);
        }

        /// <summary>
        /// This keeps the last description, which in console mode is the possibly truncated copy.
        /// </summary>
        public void ReportProgress(float percentComplete)
        {
            WriteConsoleProgress(_description, percentComplete);
        }

        public void ReportDescription(string message)
        {
            WriteConsoleProgress(message, _percentComplete);
        }

        /// <summary>
        /// It writes with no newline and nothing reaches the screen, so callers supply their own
        /// line breaks.
        /// </summary>
        public void LogMessage(string message)
        {
            if (_logEnabled)
            {
                _log.Write(message);
                _log.Flush();
            }
        }

        public void LogMessage(string format, params object[] items)
        {
            LogMessage(String.Format(format, items));
        }

        /// <summary>
        /// The message is shown in the message area and, unlike LogMessage, written to the log as a
        /// whole line.
        /// </summary>
        public void LogOutputMessage(string message)
        {
            WriteConsoleMessage(message);

            if (_logEnabled)
            {
                _log.WriteLine(message);
                _log.Flush();
            }
        }

        public void LogOutputMessage(string format, object[] items)
        {
            LogOutputMessage(String.Format(format, items));
        }

        public void OutputMessage(string message)
        {
            WriteConsoleMessage(message);
        }

        public void OutputMessage(string format, params object[] items)
        {
            OutputMessage(String.Format(format, items));
        }

        private void PrepareConsole()
        {
            // Redirected output has no window to place the cursor in, so plain lines are written.
            if (Console.IsOutputRedirected)
            {
                return;
            }
            try
            {
                // Encoding and clearing run before the header is drawn, so a failure in any setup
                // call lands in the catch and leaves plain mode.
                var utf = new UTF8Encoding();
                Console.OutputEncoding = utf;
                using (new SpinLockHolder(this))
                {
                    Console.Clear();
                    Console.Title = _title + " " + Application.ProductVersion;
                    Console.CursorTop = 0;
                    Console.CursorLeft = 0;
                    Console.SetCursorPosition(0, 0);
                    Console.WriteLine("TITLE: {0}", _title);
                    Console.WriteLine("DESCRIPTION: ");
                    Console.WriteLine("PROGRESS: ");
                    Console.WriteLine();
                    _blankLine = new string(' ', Console.WindowWidth);
                    // After the four WriteLine calls the cursor sits on row 4, so
                    // _messageAreaTopLine is 4 and _curRow drops to 3. The first message then
                    // lands on row 4 once WriteConsoleMessage increments it.
                    _curRow = Console.CursorTop;
                    _messageAreaTopLine = _curRow;
                    _curRow--;
                    // Console mode is only switched on after every setup call has succeeded.
                    _consoleEnabled = true;
                }
            }
            catch
            {
                _consoleEnabled = false;
            }
        }

        private void WriteConsoleProgress(string description, float percentComplete)
        {
            _percentComplete = percentComplete;
            // One decimal is shown, e.g. 12 prints as 12.0, and negative values print nothing.
            var percentCompleteStr = _percentComplete < 0 ? "" : _percentComplete.ToString("F1");
            if (_consoleEnabled)
            {
                try
                {
                    using (new SpinLockHolder(this))
                    {
                        // The description is kept short enough that "DESCRIPTION: " plus the text
                        // fits inside the window width and can't wrap into the next header row. At
                        // 80 columns the limit is 80 - 13 - 1 = 66, and longer text is cut to 66
                        // characters.
                        var descMaxLen = Console.WindowWidth - "DESCRIPTION: ".Length - 1;
                        _description = description.Length < descMaxLen
                                          ? description
                                          : description.Substring(0, descMaxLen);
                        // The cursor is saved here and restored after drawing, so the header
                        // redraw leaves it where it was.
                        int col = Console.CursorLeft;
                        int row = Console.CursorTop;
                        Console.SetCursorPosition(0, 0);
                        // Three full-width blank writes clear rows 0 to 2 before the header is
                        // rewritten, so shorter new text leaves no leftover characters.
                        Console.Write(_blankLine);
                        Console.Write(_blankLine);
                        Console.Write(_blankLine);
                        Console.SetCursorPosition(0, 0);
                        Console.WriteLine("TITLE: {0}", _title);
                        Console.WriteLine("DESCRIPTION: {0}", _description);
                        Console.WriteLine("PROGRESS: {0}", percentCompleteStr);
                        Console.SetCursorPosition(col, row);
                    }
                }
                catch (Exception ex)
                {
                    // Probably the only thing that can blow up here is if the user resizes the Console such that the system can't work
                    // with mapping the location of the cursor or window, although I have seen some random weirdness when minimizing
                    // the Console Window sometimes.
                    _stdErr.WriteLine(ex.Message);
                    _consoleEnabled = false;
                }
            }
            else
            {
                // Plain mode keeps the full description untruncated and prints a whole three-line
                // block for each update.
                _description = description;
                _stdOut.WriteLine("\nTITLE: {0}\nDESCRIPTION: {1}\nPROGRESS: {2}",
                    _title, _description,
                    percentCompleteStr);
            }
        }

        private void WriteConsoleMessage(string message)
        {
            if (_consoleEnabled)
            {
                // Splitting on both '\r' and '\n' with empty entries removed drops blank lines, so
                // a \r\n pair yields no empty row.
                var lines = message.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    // Each line is cut into chunks of WindowWidth - 1 characters, so at 80 columns
                    // a 200-character line prints as 79, 79 and 42 characters on three rows.
                    var maxLen = Console.WindowWidth - 1;
                    var start = 0;
                    var str = line.Substring(start);
                    while (!String.IsNullOrEmpty(str))
                    {
                        string subStr;
                        if (str.Length > maxLen)
                        {
                            subStr = line.Substring(start, maxLen);
                            start += maxLen;
                        }
                        else
                        {
                            subStr = line.Substring(start);
                            start = line.Length;

                        }

                        try
                        {
                            using (new SpinLockHolder(this))
                            {
                                // Rows advance until the bottom row of the window. From then on
                                // everything below the first message row moves up one, and the new
                                // chunk is written over the bottom row that MoveBufferArea left
                                // blank.
                                if (_curRow < (Console.WindowHeight - 1))
                                {
                                    _curRow++;
                                }
                                else
                                {
                                    Console.MoveBufferArea(0, 
                                        _messageAreaTopLine + 1, 
                                        Console.WindowWidth, 
                                        Console.WindowHeight - _messageAreaTopLine - 1,
                                        0, 
                                        _messageAreaTopLine);
                                }
                                Console.SetCursorPosition(0, _curRow);
                                Console.Write(subStr);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Probably the only thing that can blow up here is if the user resizes the Console such that the system can't work
                            // with mapping the location of the cursor or window
                            _stdErr.WriteLine(ex.Message);
                            _consoleEnabled = false;
                        }
                        str = line.Substring(start);
                    }
                }
            }
            else
            {
                // Plain mode writes the message unchanged, with no splitting or wrapping.
                _stdOut.WriteLine(message);
            }
        }
    }
}
