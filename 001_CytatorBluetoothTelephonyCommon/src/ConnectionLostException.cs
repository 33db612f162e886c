/*
 * An exception type that carries no message, inner exception or extra state.
 */
using System;

namespace Cytator.BluetoothTelephony.Common
{
    public class ConnectionLostException : Exception
    {
        public ConnectionLostException()
        {

        }
    }
}
