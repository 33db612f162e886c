/*
 * Appends a timestamped line, holding the message and the error's stack trace if given, to a log
 * file opened relative to the current directory; any failure is ignored.
 */
using System;
using System.IO;

namespace Cytator.BluetoothTelephony
{
    public class Tools
    {
        public static void WriteToLog(string message, Exception error)
        {
            try
            {
                StreamWriter sw = new StreamWriter("otmechalka.pc.bluetooth.log.txt", true);

                sw.WriteLine(DateTime.Now.ToString() + " :: " + message + (error != null ? error.StackTrace : ""));
                sw.Close();
            }
            catch (Exception) { }
        }
    }
}
