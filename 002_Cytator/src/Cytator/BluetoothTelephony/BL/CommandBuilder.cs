/*
 * Turns a command name and optional raw bytes into a command object and returns its JSON, for the
 * two outgoing commands it knows.
 */
using Cytator.BluetoothTelephony.Common;
using System;
using System.Text;

namespace Cytator.BluetoothTelephony.BL
{
    class CommandBuilder
    {
        public static string BuildCommandAndGetJson(string command, byte[] data = null)
        {
            return CommandBuilder.BuildCommand(command, data).GetJson();
        }

        private static CommandBase BuildCommand(string command, byte[] data = null)
        {
            switch (command)
            {
                case TelephonyCommands.PING: return new PingCommand();
                // The data bytes are decoded as UTF-8 text; a call command therefore needs
                // non-null data.
                case TelephonyCommands.MAKE_PHONE_CALL: return new MakeCallCommand(Encoding.UTF8.GetString(data));
                default:
                    // Any other command name throws instead of producing JSON.
                    throw new NotImplementedException("CommandBuilder can not build a command for command name '" + command + "'.");
            }
        }
    }
}
