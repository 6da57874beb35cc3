/*
 * Holds an enum key, its string value and the receiver it belongs to as one mutable object.
 */
using System;
namespace Draleria.TVSPro.Main
{
    public class KeyValueReceiverTriplet
    {
        public KeyValueReceiverTriplet(Enum key, string value, DTO.Receivers currentReceiver)
        {
            Key = key;
            Value = value;
            Receiver = currentReceiver;
        }

        public System.Enum Key { get; set; }
        public string Value { get; set; }
        public DTO.Receivers Receiver { get; set; }
    }
}
