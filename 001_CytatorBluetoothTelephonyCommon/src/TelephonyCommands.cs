/*
 * String constants that fill the command field of CommandBase and its subclasses to mark each
 * message's kind.
 */
namespace Cytator.BluetoothTelephony.Common
{
    public  class TelephonyCommands
    {
        public const string INCOMMING_CALL = "incomming_call";

        public const string PING = "ping";

        public const string PONG = "pong";

        public const string FILE_SEND = "file_send";

        public const string MAKE_PHONE_CALL = "make_phone_call";
    }
}
