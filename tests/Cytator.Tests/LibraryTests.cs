/*
 * Checks library code without a window or process: the static Logger's level filter and the JSON
 * round trip of commands through CommandProcessor, CommandBase and CommandBuilder.
 */
using Cytator.BluetoothTelephony.BL;
using Cytator.BluetoothTelephony.Common;
using Cytator.BluetoothTelephony.Common.Logger;
using System.Collections.Generic;
using Xunit;

namespace Cytator.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Stores each call as its level and message, ignoring source, so one list comparison
        /// checks both what passed and in what order.
        /// </summary>
        private class RecordingLogger : ILogger
        {
            public readonly List<string> Lines = new List<string>();

            public void WriteInfo(string source, string message) { Lines.Add("info " + message); }
            public void WriteDebug(string source, string message) { Lines.Add("debug " + message); }
            public void WriteError(string source, string message, string stackTrace = "") { Lines.Add("error " + message); }
            public void Dispose() { }
        }

        [Fact]
        public void LoggerPassesOnlyLevelsWithinTheOneSet()
        {
            var logger = new RecordingLogger();
            // At Info, debug a is dropped and info b kept; after switching to Error, info c is
            // dropped and error d kept.
            Logger.SetLogger(logger, LogLevel.Info);
            Logger.WriteDebug("Test", "a");
            Logger.WriteInfo("Test", "b");
            Logger.SetLogger(logger, LogLevel.Error);
            Logger.WriteInfo("Test", "c");
            Logger.WriteError("Test", "d");
            // Once the logger is set to null, the recording logger no longer receives calls, so e
            // is not added and the list ends with two lines.
            Logger.SetLogger(null, LogLevel.Debug);
            Logger.WriteError("Test", "e");

            Assert.Equal(new[] { "info b", "error d" }, logger.Lines);
        }

        [Fact]
        public void CommandsKeepTheirNumberAcrossTheWire()
        {
            // The phone's incoming call, as the program reads it.
            var incomming = CommandProcessor.GetCommandFromJson(new IncommingCallCommand("+7 900 123").GetJson());
            // The parsed data is handed to a fresh IncommingCallCommand, whose phoneNumber must
            // read back the original number.
            Assert.Equal("+7 900 123", new IncommingCallCommand() { data = incomming.data }.phoneNumber);

            // The page's call, then as the program sends it to the phone.
            var call = CommandProcessor.GetCommandFromJson("{\"command\":\"make_phone_call\",\"phoneNumber\":\"+7 900 456\"}");
            // Rebuilds JSON from the parsed command name and data, then parses that again to check
            // that the number survives both steps.
            var sent = CommandBase.ReadFromJsonString(CommandBuilder.BuildCommandAndGetJson(call.command, call.data));
            Assert.Equal("+7 900 456", new MakeCallCommand() { data = sent.data }.phoneNumber);
        }
    }
}
