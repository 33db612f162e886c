/*
 * Holds a command name, an optional byte payload and a device address, and converts them to and
 * from JSON with Newtonsoft.Json. Writing goes through CommandBaseDto, so the payload is sent as a
 * Base64 string, or as null when there is no payload.
 */
using System;
using Newtonsoft.Json;

namespace Cytator.BluetoothTelephony.Common
{
    public  class CommandBase
    {
        public string command { get; set; }
        public byte[] data { get; set; }
        public string deviceAddress { get; set; } = "";

        public CommandBase(string command = "",byte[] data = null,string deviceAddress="")
        {
            this.command = command;
            this.data = data;
            this.deviceAddress = deviceAddress;

        }

       /// <summary>
       /// Json.NET reads a Base64 string straight into a byte array, so JSON made by GetJson reads
       /// back into data.
       /// </summary>
       public static CommandBase ReadFromJsonString(string json)
        {
            return JsonConvert.DeserializeObject<CommandBase>(json);
        }
        
        public  string GetJson()
        {
            return JsonConvert.SerializeObject(new CommandBaseDto()
            {
                command = this.command,
                deviceAddress = this.deviceAddress,
                data = this.data != null? Convert.ToBase64String(this.data) : null
            });
        }
        
    }
    class CommandBaseDto
    {

        public String command { get; set; }
        public String deviceAddress { get; set; }
        public String data { get; set; }
    }
}
