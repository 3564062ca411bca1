using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmAdaneBD.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/KNmAdaneServer) with mono on a free port of this machine,
    /// and stops it when the tests are done.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly String Puerto = PuertoLibre();
        Process proceso;

        public ServidorFixture()
        {
            Iniciar();
        }

        public static String PuertoLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            String puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            return puerto;
        }

        void Iniciar()
        {
            String raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "KNmAdaneBD.slnx")))
            {
                raiz = Path.GetDirectoryName(raiz.TrimEnd(Path.DirectorySeparatorChar));
            }
            ProcessStartInfo inicio = new ProcessStartInfo("mono", Path.Combine(raiz, "stubs", "KNmAdaneServer", "bin", "KNmAdaneServer.exe") + " " + Puerto);
            inicio.RedirectStandardOutput = true;
            proceso = Process.Start(inicio);
            // Its first line says that it listens; the rest is read away so that it never blocks.
            if (proceso.StandardOutput.ReadLine() == null)
            {
                throw new InvalidOperationException("KNmAdaneServer no inicio en el puerto " + Puerto);
            }
            proceso.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
