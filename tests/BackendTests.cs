/*
 * Tests the back end end to end. An xUnit class fixture runs the start script once, waits until
 * the accounts service answers over HTTP, and kills the script's process group after the
 * BackendTests tests finish. The account tests call ServicioCuentas through a SOAP channel, except
 * the concurrency test, which uses an in-process instance. The feed tests read JSON over HTTP, and
 * the JSONP test runs FeedService inside an ASP.NET application domain. Each account test uses its
 * own account numbers, so its expected balances assume those accounts start at 1000.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Oblaria;
using Server;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Starts the back end with ./start, as a user does, and ends its whole process group.
    /// </summary>
    public class BackendFixture : IDisposable
    {
        /// <summary>
        /// setsid runs the script in a new session so Dispose can signal it and its children as one
        /// process group.
        /// </summary>
        readonly Process start = Process.Start(new ProcessStartInfo("setsid", "../../start") { UseShellExecute = false });

        public BackendFixture()
        {
            // Polls once a second. Attempts 0 to 59 swallow the WebException, but at attempt 60
            // the filter is false and the exception escapes, failing the fixture.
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
            // A negative id after "--" makes kill signal the whole process group rather than one
            // process.
            Process.Start("kill", "-- -" + start.Id).WaitForExit();
        }
    }

    /// <summary>
    /// Does IIS's part for jsonpFeed: runs GetJsonpFeeds inside an ASP.NET request, as in compatibility mode.
    /// </summary>
    public class AspNetRequest : MarshalByRefObject
    {
        public string[] GetJsonpFeeds()
        {
            StringWriter writer = new StringWriter();
            // SimpleWorkerRequest writes the response body into writer, so the method can return
            // it.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("FeedService.svc/jsonpFeed", "", writer));
            // Sets the default proxy for outgoing WebRequests made in this application domain.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8090");
            new FeedService().GetJsonpFeeds();
            // Flush moves buffered output into writer before it is read.
            HttpContext.Current.Response.Flush();
            return new[] { HttpContext.Current.Response.ContentType, writer.ToString() };
        }
    }

    public class BackendTests : IClassFixture<BackendFixture>
    {
        readonly ICuentas cuentas = new ChannelFactory<ICuentas>(new BasicHttpBinding(), "http://127.0.0.1:8080/ServicioCuentas.svc").CreateChannel();

        [Fact]
        public void Transferencia_MueveElMontoEntreLasCuentas()
        {
            // Moving 250.5 from 10 to 20 gives 1000 − 250.5 = 749.5 and 1000 + 250.5 = 1250.5.
            cuentas.Transferencia("10", "20", 250.5m);

            Assert.Equal(749.5m, cuentas.Saldo("10"));
            Assert.Equal(1250.5m, cuentas.Saldo("20"));
        }

        [Fact]
        public void Transferencia_AUnaCuentaQueNoExiste_NoDebitaElOrigen()
        {
            Assert.ThrowsAny<FaultException>(() => cuentas.Transferencia("30", "99", 100));

            Assert.Equal(1000m, cuentas.Saldo("30"));
        }

        [Fact]
        public void Transferencias_AlMismoTiempo_NoPierdenMontos()
        {
            var servicio = new ServicioCuentas();
            // With no lost updates, 40 ends at 1000 − 100000 = −99000 and 50 at 1000 + 100000 =
            // 101000, so overdrafts must be allowed.
            Parallel.For(0, 100000, i => servicio.Transferencia("40", "50", 1));

            Assert.Equal(-99000m, servicio.Saldo("40"));
            Assert.Equal(101000m, servicio.Saldo("50"));
        }

        [Fact]
        public void Saldo_DeUnaCuentaQueNoExiste_EsUnFault()
        {
            Assert.ThrowsAny<FaultException>(() => cuentas.Saldo("99"));
        }

        [Fact]
        public void Feed_ReturnsTheBlogPostsInDocumentOrder()
        {
            Stream json = new WebClient().OpenRead("http://127.0.0.1:8080/FeedService.svc/feed");
            var feed = (List<FeedItem>)new DataContractJsonSerializer(typeof(List<FeedItem>)).ReadObject(json);

            Assert.Equal(new[] { "Second post", "First post" }, feed.ConvertAll(item => item.Title));
            // Converting to UTC makes the check independent of the machine's time zone.
            Assert.Equal(new DateTime(2026, 12, 8, 10, 0, 0, DateTimeKind.Utc), feed[0].Published.ToUniversalTime());
            Assert.Equal("http://blog.example/second-post/", feed[0].Url);
            Assert.Equal(3, feed[0].NumComments);
        }

        [Fact]
        public void JsonpFeed_WritesTheFeedAsACallToJsonpcallback()
        {
            // Because AspNetRequest derives from MarshalByRefObject, host is a proxy, and the call
            // below runs in the new ASP.NET domain rooted at the parent directory.
            var host = (AspNetRequest)ApplicationHost.CreateApplicationHost(typeof(AspNetRequest), "/", Path.GetFullPath(".."));
            string[] response = host.GetJsonpFeeds();

            Assert.Equal("application/json", response[0]);
            Assert.StartsWith("jsonpcallback([{\"Title\":\"Second post\"", response[1]);
        }
    }
}
