// Stand-in for the handhelds a device can reach: one paired over Bluetooth and one on USB.
using TechnologySolutions.Rfid.AsciiProtocol.Connections;

namespace QuabeVik.Stubs.Reader
{
    public static class StandInReaders
    {
        public static StandInReader Bluetooth { get; } = new StandInReader("CYNENIA-1128-000421", "Bluetooth 00:1A:7D:DA:71:13", "1128-000421");

        public static StandInReader Usb { get; } = new StandInReader("CYNENIA-2128-000733", "USB /dev/ttyACM0", "2128-000733", true, 10, 30);

        /// <summary>
        /// Puts the readers in the transport registry (the USB one only when it is plugged in)
        /// </summary>
        public static void Register(bool usbPresent)
        {
            TransportRegistry.Register(Bluetooth);
            if (usbPresent)
            {
                TransportRegistry.Register(Usb);
            }
        }
    }
}
