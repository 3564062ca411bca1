using System;
using System.Net;
using System.Net.Sockets;
using KNmAdaneBD;
using Xunit;

namespace KNmAdaneBD.Tests
{
    public class ConexionTests
    {
        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroConElError()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            String puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();

            KNmAdane adane = new KNmAdane();
            adane.Set_Appserver("localhost", puerto);
            Object salida;
            String error;
            Assert.Equal(0, adane.ProgramLogin(new Object[] { "ana", "clave" }, out salida, out error));
            Assert.Contains("localhost:" + puerto, error);
        }
    }
}
