/*
 * A command tagged INCOMMING_CALL whose payload is the phone number as UTF-8 bytes, kept in step
 * with a cached string.
 */
using Newtonsoft.Json;
using System.Text;

namespace Cytator.BluetoothTelephony.Common
{
    public class IncommingCallCommand : CommandBase
    {
        private string _phoneNumber = "";

        public IncommingCallCommand(string phoneNumber = "") : base(TelephonyCommands.INCOMMING_CALL)
        {
            this.phoneNumber = phoneNumber;
        }

        public string phoneNumber
        {
            get
            {
                // With no cached number, the getter decodes it from data, so a payload set on its
                // own still reads as a number; null data makes GetString throw.
                if (this._phoneNumber == "")
                {
                    this._phoneNumber = Encoding.UTF8.GetString(this.data, 0, this.data.Length);
                }
                return this._phoneNumber;
            }
            set
            {
                this._phoneNumber = value;
                // Rewriting data here puts the number into the payload that GetJson encodes.
                this.data = Encoding.UTF8.GetBytes(value);
            }
        }
    }
}
