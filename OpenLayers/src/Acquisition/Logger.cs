using System;
using System.Diagnostics;

namespace Acquisition {
    /// <summary>
    /// Summary description for Logger.
    /// </summary>
    internal class Logger {
        LoggerSwitch loggerSwitch;

        public Logger(string name) {
            // The switch setting is read from the application's diagnostics configuration under
            // this name.
            loggerSwitch = new LoggerSwitch(name, "");
        }

        /// <summary>
        /// Increase the level of indentation by one if traceX is enabled
        /// </summary>
        public void BeginScope(string scope) {
            // BeginScope and EndScope must be called in pairs. Both check the same condition, so
            // indentation stays balanced unless the setting changes in between.
            if(loggerSwitch.IsTraceEnabled) {
                Trace.WriteLine(StringTable.ReadString(6481) + scope);
                Trace.Indent();
            } /* end if traceflag */
        }

        /// <summary>
        /// Decrease the level of indentation by one if traceX is enabled
        /// </summary>
        public void EndScope(string scope) {
            if(loggerSwitch.IsTraceEnabled) {
                // Unindents first so the closing line lines up with the opening one.
                Trace.Unindent();
                Trace.WriteLine(StringTable.ReadString(6504) + scope);
            } /* end if traceflag */
        }

        /// <summary>
        /// Writes a category name and message without a line terminator only if the trace level
        /// is appropriate
        /// </summary>
        public void WriteIfEnabled(OpenLayers.ZenreLia.LoggerLevel level, string message) {
            Trace.WriteIf(loggerSwitch.IsEnabled(level), message);
        }

        /// <summary>
        /// Writes a category name and message followed by a line terminator only if the trace level
        /// is appropriate
        /// </summary>
        public void WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel level, string message) {
            Trace.WriteLineIf(loggerSwitch.IsEnabled(level), message);
        }

        /// <summary>
        /// Checks for a condition and displays a message and stack trace if the condition is false
        /// only if the trace level is appriate
        /// </summary>
        public void AssertIf(bool condition) {
            // The condition is still evaluated by the caller. Only the assertion check is skipped.
            if(loggerSwitch.IsEnabled(OpenLayers.ZenreLia.LoggerLevel.Assert))
                Trace.Assert(condition);
        }

        /// <summary>
        /// Flushes the output buffer, and causes buffered data to write to the log.
        /// </summary>
        public void Flush() {
            Trace.Flush();
        }

        /// <summary>
        /// Increase the level of indentation by one if the trace level
        /// is appropriate
        /// </summary>
        public void IndentIf(OpenLayers.ZenreLia.LoggerLevel level) {
            if(loggerSwitch.IsEnabled(level))
                Trace.Indent();
        }

        /// <summary>
        /// Decrease the level of indentation by one if the trace level
        /// is appropriate
        /// </summary>
        public void UnindentIf(OpenLayers.ZenreLia.LoggerLevel level) {
            if(loggerSwitch.IsEnabled(level))
                Trace.Unindent();
        }
    }

    /// <summary>
    /// Summary description for LoggerSwitch.
    /// </summary>
    internal class LoggerSwitch : System.Diagnostics.Switch {
        public LoggerSwitch(string displayName, string description)
            : base(displayName, description) {
        }

        internal OpenLayers.ZenreLia.LoggerLevel Level {
            get {
                // Enum.Parse accepts the numeric text, so a combined flag setting parses even with
                // no named member.
                return (OpenLayers.ZenreLia.LoggerLevel)Enum.Parse(typeof(OpenLayers.ZenreLia.LoggerLevel), SwitchSetting.ToString());
            }
            set {
                this.SwitchSetting = (int)value;
            }
        }

        public bool IsEnabled(OpenLayers.ZenreLia.LoggerLevel level) {
            // Levels are bit flags, and any shared bit enables output. Example: a setting of 0b101
            // enables a level of 0b100 but not one of 0b010.
            if((SwitchSetting & (int)level)>0)
                return !IsOff;
            else
                return false;
        }

        public bool IsTraceEnabled {
            get {
                // Scope tracing needs the EnterExit bit.
                if((SwitchSetting & (int)OpenLayers.ZenreLia.LoggerLevel.EnterExit)>0)
                    return !IsOff;
                else
                    return false;
            }
        }

        public bool IsOff {
            get {
                return SwitchSetting==0;
            }
        }
    }
}
