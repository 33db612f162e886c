/*
 * Dispatches parsed commands between the two ends of the bridge. Incoming call notices are
 * serialized and sent to the websocket client, call requests go to the phone through the Bluetooth
 * client, and a pong is reported to that client as a successful ping. GetCommandFromJson parses a
 * message as the base command to learn its name, then parses it again as MakeCallCommand for call
 * requests. One shared instance is created lazily by GetInstance.
 */
using Newtonsoft.Json;
using Cytator.BluetoothTelephony.Common;
using Cytator.BluetoothTelephony.Common.Logger;
using Cytator.BluetoothTelephony.Net;
using System;

namespace Cytator.BluetoothTelephony.BL
{
    class CommandProcessor
    {
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        private static CommandProcessor commandProcessor;

        private CommandProcessor()
        {
        }

        public static CommandProcessor GetInstance()
        {
            if (commandProcessor == null)
            {
                commandProcessor = new CommandProcessor();
            }

            return commandProcessor;
        }

        public void ProcessCommand(CommandBase command)
        {
            Logger.WriteInfo("CommandProcessor", "New command: " + command.command);
            
            switch(command.command)
            {
                case TelephonyCommands.INCOMMING_CALL:
                    // Copies the generic fields onto a typed instance, and that instance is what
                    // gets serialized for the websocket client.
                    var incomming_call_command = new IncommingCallCommand("") {
                        command = command.command,
                        deviceAddress = command.deviceAddress,
                        data = command.data
                    };

                    Logger.WriteInfo("CommandProcessor", "Incomming call from '" + incomming_call_command.phoneNumber + "'");
                    this.SendIncommingCallInfoToWebsocket(incomming_call_command);
                    break;
                case TelephonyCommands.FILE_SEND:
                    // A file transfer is recognised but throws, as an unknown name does, so
                    // callers get an exception in both cases.
                    throw new Exception("The command \"" + command.command + "\" not implemented yet.");
                case TelephonyCommands.PONG:
                    Logger.WriteInfo("CommandProcessor", "Ping OK.");
                    BthClient.GetInstance().NotifyPingOk();
                    break;
                case TelephonyCommands.MAKE_PHONE_CALL:
                    // Rebuilt from the generic fields so the Bluetooth client receives the typed
                    // command.
                    var make_phone_call_command = new MakeCallCommand("") {
                        command = command.command,
                        deviceAddress = command.deviceAddress,
                        data = command.data
                    };
                    this.MakeCall(make_phone_call_command);
                    break;
                default:
                    throw new Exception("Unknown command \"" + command.command + "\"");
            }
        }

        private void SendIncommingCallInfoToWebsocket(IncommingCallCommand command)
        {
            // The whole command object is serialized, so the client receives each public member it
            // carries.
            var jsonMessage = JsonConvert.SerializeObject(command);
            WebsocketServer.GetInstance().SendMessageToClient(jsonMessage);
        }

        private void MakeCall(MakeCallCommand command)
        {
            Logger.WriteInfo("CommandProcessor", "Sending MAKE_PHONE_CALL command to phone");
            BthClient.GetInstance().SendCommandToPhone(command);
        }

        public static CommandBase GetCommandFromJson(string message)
        {
            var basicCommand = CommandBase.ReadFromJsonString(message);

            // Only call requests get a second, typed parse; every other name is returned as the
            // base type, and ProcessCommand builds typed objects itself where it needs them.
            if (basicCommand.command == TelephonyCommands.MAKE_PHONE_CALL)
            {
                basicCommand = MakeCallCommand.ReadFromJsonString(message);
            }

            return basicCommand;
        }
    }
}
