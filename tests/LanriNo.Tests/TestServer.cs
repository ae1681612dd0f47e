using System;
using System.IO;
using GalaSoft.MvvmLight.Ioc;
using LanriNo.Server;
using Microsoft.Extensions.Hosting;
using SafetyApp.Core.Services;

namespace LanriNo.Tests
{
    /// <summary>
    /// The stand-in server on a free port, and the app's embedded settings pointed at it the way
    /// the host's --port does, so test runs never share a server.
    /// </summary>
    public static class TestServer
    {
        public static IHost StartForApp()
        {
            string port = LoopbackApi.FreePort().ToString();
            SimpleIoc.Default.Register<IAppSettingsFactory>(() => new EmbeddedAppSettingsFactory(new PortReader(port)));
            return LanriNoServer.Start(int.Parse(port), Path.Combine(AppContext.BaseDirectory, ServerData.FileName));
        }

        private sealed class PortReader : IEmbeddedResourceTextReader
        {
            private readonly string _port;

            public PortReader(string port)
            {
                _port = port;
            }

            public string ReadText(string fileName) => new EmbeddedResourceTextReader().ReadText(fileName).Replace("127.0.0.1:5080", "127.0.0.1:" + _port);
        }
    }
}
