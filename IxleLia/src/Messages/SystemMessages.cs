/*
 * Changes to the devices attached to the computer.
 */
namespace IxleLia.Messages
{
    public class UsbDriveChangedMessage
    {
        /// <summary>
        /// True when a drive was plugged in, false when one was removed.
        /// </summary>
        public bool Plugged { get; set; }
    }

    public class UsbDevicesChangedMessage
    {
    }

    public class MidiDevicesChangedMessage
    {
        public int BeforeCount { get; set; }
        public int AfterCount { get; set; }
    }
}
