/*
 * Lists the serial ports and checks whether one can be opened.
 */
using System.Collections.Generic;

namespace Plugin.App.Interfaces
{
    public interface IDeviceService
    {
        IReadOnlyList<string> GetAccessComPorts();

        bool IsPortAvailable(string portName, int baudRate);
    }
}
