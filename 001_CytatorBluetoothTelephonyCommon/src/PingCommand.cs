/*
 * A command with no payload that carries only the PING name.
 */
namespace Cytator.BluetoothTelephony.Common
{
    public class PingCommand : CommandBase
    {

        public PingCommand():base(TelephonyCommands.PING)
        {
      
        }
    }
}
