using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;


namespace KNmAgterBD.Tests
{
    /// <summary>
    /// Arranca el servidor de aplicaciones stand-in (stubs/KNmAgterWCF) en un puerto libre de loopback y lo detiene.
    /// </summary>
    public class Servidor : IDisposable
    {
        public string Puerto;
        Process proceso;

        public Servidor() : this("600")
        {
        }

        internal Servidor(string inactividad)
        {
            // Port 0 lets the system choose a free port, released again so the child can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            this.Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            // The stub's build output must mirror the test's, with tests/KNmAgterBD.Tests swapped
            // for stubs/KNmAgterWCF.
            string dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "KNmAgterBD.Tests"), Path.Combine("stubs", "KNmAgterWCF")), "KNmAgterWCF.dll");
            ProcessStartInfo inicio = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            inicio.ArgumentList.Add(dll);
            inicio.ArgumentList.Add(this.Puerto);
            inicio.ArgumentList.Add(inactividad);
            this.proceso = Process.Start(inicio);
            // Waits for the server's listening line, printed after Start.
            this.proceso.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            this.proceso.Kill(true);
            this.proceso.WaitForExit();
        }
    }
}
