/*
 * A command with no payload that carries only the PONG name.
 */
namespace Cytator.BluetoothTelephony.Common
{
    public class PongCommand : CommandBase
    {

        public PongCommand() : base(TelephonyCommands.PONG)
        {
        }
    }
}
