/*
 * A command tagged MAKE_PHONE_CALL whose payload is the phone number as UTF-8 bytes, with a cached
 * string copy and its own JSON reader.
 */
using Newtonsoft.Json;
using System.Text;

namespace Cytator.BluetoothTelephony.Common
{
    public class MakeCallCommand : CommandBase
    {
        private string _phoneNumber = "";

        public MakeCallCommand(string phoneNumber = "") :base(TelephonyCommands.MAKE_PHONE_CALL)
        {
            this.phoneNumber = phoneNumber;
        }

        public string phoneNumber
        {
            get
            {
                // With no cached number, the getter decodes it from data; null data makes
                // GetString throw.
                if (this._phoneNumber == "")
                {
                    this._phoneNumber = Encoding.UTF8.GetString(this.data, 0, this.data.Length);
                }
                return this._phoneNumber;
            }
            set
            {
                this._phoneNumber = value;
                this.data = Encoding.UTF8.GetBytes(value);
            }
        }

        /// <summary>
        /// Because it is declared with new, this reader is picked only when called through
        /// MakeCallCommand, and it builds a MakeCallCommand rather than a CommandBase.
        /// </summary>
        public new static MakeCallCommand ReadFromJsonString(string json)
        {
            return JsonConvert.DeserializeObject<MakeCallCommand>(json);
        }
    }
}
