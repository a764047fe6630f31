// Stand-in for the Bridge relay: the server that joins an app to a controller by the
// controller's device id when the app cannot reach the controller directly.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DraviNor.Device
{
    /// <summary>
    /// The relay on 127.0.0.1. The app's first frame is BridgeHello with the device id and its
    /// licence; the Bridge answers a 16-bit result (0, -201 device not connected, -203 no paid
    /// licence: only types 1 and 2, bought or the demo's, and 8 and 9, imported, pass) and then
    /// passes bytes both ways between the app and that controller.
    /// </summary>
    public class Bridge
    {
        private TcpListener listener;

        public int Port { get; private set; }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient app;
                try
                {
                    app = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Relay(app)) { IsBackground = true }.Start();
            }
        }

        private static void Relay(TcpClient app)
        {
            TcpClient device = null;
            try
            {
                var stream = app.GetStream();
                var header = Controller.ReadExactly(stream, 4);
                if (header[0] != Controller.Magic || header[1] != (byte)Frame.BridgeHello)
                {
                    return;
                }
                var hello = JObject.Parse(Encoding.UTF8.GetString(Controller.ReadExactly(stream, header[2] | header[3] << 8)));
                short result = 0;
                if (!Controller.Registry.TryGetValue((string)hello["deviceId"] ?? "", out var controller))
                {
                    result = -201;
                }
                else if ((int?)hello["licenseType"] is not (1 or 2 or 8 or 9))
                {
                    result = -203;
                }
                else
                {
                    device = new TcpClient();
                    device.Connect(IPAddress.Loopback, controller.Port);
                    controller.ConnectedByBridge(device);
                }
                stream.Write(new byte[] { Controller.Magic, (byte)Frame.BridgeHello | 0x80, 2, 0, (byte)result, (byte)(result >> 8) }, 0, 6);
                if (device == null)
                {
                    return;
                }
                var deviceStream = device.GetStream();
                var back = new Thread(() => { try { deviceStream.CopyTo(stream); } catch (Exception) { } app.Dispose(); }) { IsBackground = true };
                back.Start();
                stream.CopyTo(deviceStream);
            }
            catch (Exception)
            {
                // Either side went away; both are closed below.
            }
            finally
            {
                device?.Dispose();
                app.Dispose();
            }
        }
    }
}
