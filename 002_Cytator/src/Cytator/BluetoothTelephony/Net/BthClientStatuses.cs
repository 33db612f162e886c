/*
 * States a Bluetooth client connection can be in: connected, disconnected, connecting.
 */
namespace Cytator.BluetoothTelephony.Net
{
    public enum BthClientStatuses
    {
        Connected,
        Disconnected,
        Connecting
    }
}
