using System;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Oblaria;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Starts the back end with ./start, as a user does, and ends its whole process group.
    /// </summary>
    public class BackendFixture : IDisposable
    {
        readonly Process start = Process.Start(new ProcessStartInfo("setsid", "../../start") { UseShellExecute = false });

        public BackendFixture()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    new WebClient().DownloadString("http://127.0.0.1:8080/ServicioCuentas.svc");
                    return;
                }
                catch (WebException) when (i < 60)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            Process.Start("kill", "-- -" + start.Id).WaitForExit();
        }
    }

    public class BackendTests : IClassFixture<BackendFixture>
    {
        readonly ICuentas cuentas = new ChannelFactory<ICuentas>(new BasicHttpBinding(), "http://127.0.0.1:8080/ServicioCuentas.svc").CreateChannel();

        [Fact]
        public void Transferencia_MueveElMontoEntreLasCuentas()
        {
            cuentas.Transferencia("10", "20", 250.5m);

            Assert.Equal(749.5m, cuentas.Saldo("10"));
            Assert.Equal(1250.5m, cuentas.Saldo("20"));
        }

        [Fact]
        public void Saldo_DeUnaCuentaQueNoExiste_EsUnFault()
        {
            Assert.ThrowsAny<FaultException>(() => cuentas.Saldo("99"));
        }
    }
}
