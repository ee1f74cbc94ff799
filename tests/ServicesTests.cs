/*
 * Exercises the services against the in-memory host, a temporary file, the machine's serial ports
 * and a loopback HTTP listener. The print test redirects Console.Out, because the in-memory host
 * prints by writing there, and restores it in a finally block. The push test plays the Pushwoosh
 * server itself, answering one request at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;
using Xunit;

namespace Plugin.App.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void ProductGroupServiceBuildsTheTreeFromTheHostsFlatList()
        {
            var drinks = new ProductGroup { Name = "Напитки" };
            var tea = new ProductGroup { Name = "Чай", Parent = drinks };
            // The orphan's parent is missing from the host's list, so the orphan has to come out
            // as a root.
            var orphan = new ProductGroup { Name = "Сироты", Parent = new ProductGroup { Name = "Не в списке" } };
            var host = new InMemoryHost();
            host.ProductGroups.AddRange(new[] { tea, orphan, drinks });

            var roots = new ProductGroupService(host).GetProductGroups();

            // Roots keep the list's order: tea is linked under drinks, and orphan and drinks stay
            // roots in the order they were listed.
            Assert.Equal(new[] { "Сироты", "Напитки" }, roots.Select(x => x.Name));
            var child = Assert.Single(roots[1].Children);
            Assert.Equal((tea.Id, drinks.Id, false), (child.Id, child.ParentId.Value, child.Selected));
            Assert.Empty(child.Children);
        }

        [Fact]
        public void ConfigurationServiceSavesAndLoadsThroughTheFile()
        {
            var path = Path.GetTempFileName();
            // GetTempFileName creates the file, so deleting it leaves a path with no file, for
            // which Load returns a new configuration whose list is empty.
            File.Delete(path);
            Assert.Empty(new ConfigurationService<PluginConfiguration>(path).Load().ProductGroups);

            var saved = new PluginConfiguration { SerialPortName = "COM3", ProductGroups = { Guid.NewGuid(), Guid.NewGuid() } };
            new ConfigurationService<PluginConfiguration>(path).Save(saved);
            // A fresh service holds nothing in memory, so Get reads the file and shows that Save
            // wrote it.
            var loaded = new ConfigurationService<PluginConfiguration>(path).Get();
            File.Delete(path);

            Assert.Equal("COM3", loaded.SerialPortName);
            Assert.Equal(saved.ProductGroups, loaded.ProductGroups);
        }

        [Fact]
        public void IsPortAvailableIsFalseForAMissingPortAndAnEmptyName()
        {
            var devices = new DeviceService();

            // Opening a port that doesn't exist throws, and IsPortAvailable turns that into false.
            Assert.False(devices.IsPortAvailable("/dev/ttyNoSuchPort", 115200));
            Assert.False(devices.IsPortAvailable("", 115200));
        }

        [Fact]
        public void PrintGoesToTheHostsStickerPrinterAndThrowsWithoutOne()
        {
            var host = new InMemoryHost { StickerPrinter = new Printer { Name = "Этикетки" } };
            var document = new Document { Markup = new XElement("doc", new XElement("split", "Тест")) };
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // With a null printer the service falls back to the host's sticker printer, whose
                // Print writes "[name] text" to the redirected console.
                new StickPrinterService(host).Print(null, document);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal("[Этикетки] Тест", output.ToString().Trim());
            // A host with no sticker printer returns null from GetStickerPrinter, so Print throws.
            Assert.Throws<InvalidOperationException>(() => new StickPrinterService(new InMemoryHost()).Print(null, document));
        }

        [Fact]
        public async Task SendPushPostsCreateMessageAndThrowsOnAnErrorAnswer()
        {
            // Binding to port 0 makes the system pick a free port, and stopping the probe frees
            // that port for the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/json/";
            probe.Stop();
            using var listener = new HttpListener { Prefixes = { url } };
            listener.Start();
            var service = new PushWooshService(new PluginConfiguration
            {
                PushWooshApiUrl = url, PushWooshApplicationCode = "APP-CODE", PushWooshAccessToken = "TOKEN"
            });

            // Serves one request with the given answer and returns the request's path and body, so
            // the test can check what SendPush sent.
            async Task<string> Answer(string answer)
            {
                var context = await listener.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return context.Request.Url.AbsolutePath + " " + body;
            }

            // Answer starts waiting before SendPush runs, so the listener is ready for the request
            // that SendPush makes.
            var request = Answer("{\"status_code\":200,\"response\":{\"Messages\":[\"M1\"]}}");
            await service.SendPush("+79990001122", "Plugin servesticker", "It is testing message");
            // The path shows the URL's trailing slash keeping /json/ with createMessage appended,
            // and the body shows the anonymous types' property order kept by JavaScriptSerializer.
            Assert.Equal("/json/createMessage {\"request\":{\"application\":\"APP-CODE\",\"auth\":\"TOKEN\",\"notifications\":[{\"send_date\":\"now\"," +
                         "\"content\":\"It is testing message\",\"ios_title\":\"Plugin servesticker\",\"android_header\":\"Plugin servesticker\"," +
                         "\"users\":[\"+79990001122\"]}]}}", await request);

            // HTTP 200 with status_code 210 must still throw, from the status_code check rather
            // than EnsureSuccessStatusCode.
            _ = Answer("{\"status_code\":210,\"status_message\":\"Access denied\"}");
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SendPush("+79990001122", "t", "m"));
        }
    }
}
