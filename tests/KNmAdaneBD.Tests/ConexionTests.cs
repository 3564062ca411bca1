/*
 * Expects ProgramLogin against a port where nothing listens to return 0, not the rejection code 1,
 * and to name localhost and the port in the error text.
 */
using System;
using KNmAdaneBD;
using Xunit;

namespace KNmAdaneBD.Tests
{
    public class ConexionTests
    {
        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroConElError()
        {
            String puerto = ServidorFixture.PuertoLibre();
            KNmAdane adane = new KNmAdane();
            adane.Set_Appserver("localhost", puerto);
            Object salida;
            String error;
            Assert.Equal(0, adane.ProgramLogin(new Object[] { "ana", "clave" }, out salida, out error));
            Assert.Contains("localhost:" + puerto, error);
        }
    }
}
