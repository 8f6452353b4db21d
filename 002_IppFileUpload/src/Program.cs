/*
 * Reads key=value command-line arguments, sets up NLog file logging, and starts the WinForms
 * MainForm with the resulting settings, returning an exit code to the caller. Main calls
 * InitLogger before anything is logged, then passes args to ParseProgramArguments, which builds a
 * dictionary keyed by ProgramArgument. Main turns those strings into typed values with defaults,
 * logs them, and hands them to the MainForm constructor. Any exception from this path sets
 * ExitCode to 1, and its final value is what the process returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace IppFileUpload
{
    internal static class Program
    {
        #region Logger

        /// <summary>
        /// Main calls InitLogger before its first call on this logger, so the file target set up
        /// there receives every message.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("Program");

        /// <summary>
        /// Replaces the whole NLog configuration so that every logger writes Info and above to
        /// log.txt in the application base directory, each line prefixed with the time as HH:mm:ss.
        /// </summary>
        private static void InitLogger()
        {
            // Step 1. Create configuration object
            var config = new LoggingConfiguration();

            // Step 2. Create targets and add them to the configuration
            var fileTarget = new FileTarget { FileName = "${basedir}/log.txt", Layout = "${date:format=HH\\:mm\\:ss} ${message}" };
            config.AddTarget("file", fileTarget);

            // Step 3. Define rules

            var fileRule = new LoggingRule("*", LogLevel.Info, fileTarget);
            config.LoggingRules.Add(fileRule);

            // Step 4. Activate the configuration
            LogManager.Configuration = config;
        }

        #endregion

        #region Utils
        /// <summary>
        /// Keys for the settings ParseProgramArguments recognises; CenterScreenPositionX and
        /// CenterScreenPositionY come from arguments starting with CSP_X and CSP_Y.
        /// </summary>
        private enum ProgramArgument
        {
            PortName,
            Baudrate,
            InstructionsFile,
            CenterScreenPositionX,
            CenterScreenPositionY
        }

        /// <summary>
        /// Starts at 0 and becomes 1 only in Main's catch block; Main returns whatever value it
        /// holds when the form has closed.
        /// </summary>
        public static int ExitCode { get; set; } = 0;

        /// <summary>
        /// Returns the text after the first '=', so "Baudrate=9600" gives "9600"; with no '=',
        /// IndexOf returns -1 and the whole argument is returned.
        /// </summary>
        private static string GetValueFromProgramArgument(string argument)
        {
            return argument.Substring(argument.IndexOf("=") + 1);
        }

        /// <summary>
        /// Matches each argument by prefix, and the first matching prefix wins; unrecognised
        /// arguments are ignored. A setting given twice makes Dictionary.Add throw, which Main
        /// catches and reports with exit code 1.
        /// </summary>
        private static Dictionary<ProgramArgument, string> ParseProgramArguments(string[] args)
        {
            var dict = new Dictionary<ProgramArgument, string>();

            foreach (var arg in args)
            {
                if (arg.StartsWith("PortName="))
                {
                    dict.Add(ProgramArgument.PortName, GetValueFromProgramArgument(arg));
                    continue;
                }
                if (arg.StartsWith("Baudrate"))
                {
                    dict.Add(ProgramArgument.Baudrate, GetValueFromProgramArgument(arg));
                    continue;
                }
                if (arg.StartsWith("InstructionsFile"))
                {
                    dict.Add(ProgramArgument.InstructionsFile, GetValueFromProgramArgument(arg));
                    continue;
                }

                if (arg.StartsWith("CSP_X"))
                {
                    dict.Add(ProgramArgument.CenterScreenPositionX, GetValueFromProgramArgument(arg));
                    continue;
                }

                if (arg.StartsWith("CSP_Y"))
                {
                    dict.Add(ProgramArgument.CenterScreenPositionY, GetValueFromProgramArgument(arg));
                }
            }

            return dict;
        }

        #endregion

        [STAThread]
        private static int Main(string[] args)
        {
            InitLogger();

            string portName = null;
            // 115200 is used when no Baudrate argument is given or its value is not an integer.
            int? baudrate = 115200;
            var instructionsFile = "";
            int? cspX = null;
            int? cspY = null;

            try
            {
                var programArgs = ParseProgramArguments(args);

                if (programArgs.ContainsKey(ProgramArgument.PortName))
                {
                    portName = programArgs[ProgramArgument.PortName];
                }

                if (programArgs.ContainsKey(ProgramArgument.Baudrate))
                {
                    var bdString = programArgs[ProgramArgument.Baudrate];
                    // A value that fails to parse leaves the 115200 default in place without any
                    // error.
                    if (int.TryParse(bdString, out var baudrateValue))
                    {
                        baudrate = baudrateValue;
                    }
                }

                if (programArgs.ContainsKey(ProgramArgument.InstructionsFile))
                {
                    instructionsFile = programArgs[ProgramArgument.InstructionsFile];
                }

                if (programArgs.ContainsKey(ProgramArgument.CenterScreenPositionX))
                {
                    var cspString = programArgs[ProgramArgument.CenterScreenPositionX];
                    // An unparseable value leaves cspX null, which is logged as "default" and
                    // passed to MainForm as null.
                    if (int.TryParse(cspString, out var cspPoint))
                    {
                        cspX = cspPoint;
                    }
                }

                if (programArgs.ContainsKey(ProgramArgument.CenterScreenPositionY))
                {
                    var cspString = programArgs[ProgramArgument.CenterScreenPositionY];
                    if (int.TryParse(cspString, out var cspPoint))
                    {
                        cspY = cspPoint;
                    }
                }

                logger.Info("PortName = " + portName);
                logger.Info("Baudrate = " + baudrate);
                logger.Info("Instructions file = " + instructionsFile);
                logger.Info("Current directory = " + Directory.GetCurrentDirectory());
                logger.Info("Central screen position X = " + (cspX.HasValue ? cspX.Value.ToString() : "default"));
                logger.Info("Central screen position Y = " + (cspY.HasValue ? cspY.Value.ToString() : "default"));

                // These calls must come before the first form is created, so they stay ahead of
                // Application.Run.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the form closes, so the exit code is logged and returned only after
                // the user's session ends.
                Application.Run(new MainForm(portName, baudrate, instructionsFile, cspX, cspY));
            }
            catch (Exception ex)
            {
                // Any exception from parsing or from the form's message loop is logged and sets
                // exit code 1.
                logger.Info("ERROR: " + ex.Message);
                ExitCode = 1;
            }

            // The trailing newline leaves a blank line between the log entries of separate runs in
            // log.txt.
            logger.Info("Exit code = " + ExitCode + Environment.NewLine);
            return ExitCode;
        }
    }
}
