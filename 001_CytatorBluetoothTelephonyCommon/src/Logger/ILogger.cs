/*
 * Declares a disposable logging contract with info, debug and error writes, each tagged by a
 * source, plus three severity levels.
 */
using System;

namespace Cytator.BluetoothTelephony.Common.Logger
{
    public interface ILogger:IDisposable
    {
        void WriteInfo(string source, string message);
        void WriteDebug(string source, string message);

        void WriteError(string source, string message, string stackTrace = "");

    }

    public enum LogLevel
    {
        Error,
        Info,
        Debug
    }

   
}
