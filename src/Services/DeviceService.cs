using System;
using System.Collections.Generic;
using System.IO.Ports;
using Plugin.App.Interfaces;

namespace Plugin.App.Services
{
    public class DeviceService : IDeviceService
    {
        public IReadOnlyList<string> GetAccessComPorts() => SerialPort.GetPortNames();

        /// <summary>
        /// Opens the port and closes it again; any failure, an empty or null name included, is false.
        /// </summary>
        public bool IsPortAvailable(string portName, int baudRate)
        {
            try
            {
                using var port = new SerialPort(portName, baudRate);
                port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
