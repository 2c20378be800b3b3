/*
 * Checks AutoOrderService against a ShopServer that xUnit starts for each test on a loopback port,
 * with key ck_test and secret cs_test, and closes in Dispose. One test covers logging in, the
 * other product search.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AutoOrder.Services;
using WooStore;
using Xunit;

namespace AutoOrder.Tests
{
    // Το κατάστημα είναι ο αντικαταστάτης stubs/WooStore, σε ελεύθερη θύρα του loopback
    public class AutoOrderServiceTests : IDisposable
    {
        private readonly string _domain;
        private readonly ShopServer _shop;

        public AutoOrderServiceTests()
        {
            _domain = $"http://127.0.0.1:{FreePort()}";
            _shop = new ShopServer(_domain, "ck_test", "cs_test");
        }

        public void Dispose() => _shop.Dispose();

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read back and then released.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task LoginSucceedsOnlyWithTheRightKeyAndSecret()
        {
            Assert.True(await new AutoOrderService(_domain, "ck_test", "cs_test").TestConnectionAsync());
            Assert.False(await new AutoOrderService(_domain, "ck_test", "wrong").TestConnectionAsync());
            // A new free port has no listener, so the refused connection must give false rather
            // than throw.
            Assert.False(await new AutoOrderService($"http://127.0.0.1:{FreePort()}", "ck_test", "cs_test").TestConnectionAsync());
        }

        [Fact]
        public async Task SearchReturnsTheMatchingPublishedProducts()
        {
            // Passes a trailing slash on the domain and an upper-case query that the stored names
            // don't share.
            var products = await new AutoOrderService(_domain + "/", "ck_test", "cs_test").SearchProductsAsync("ESPRESSO");

            Assert.Equal(new[] { 101, 105 }, products.Select(p => p.Id));
            var classic = products[0];
            Assert.Equal("Καφετιέρα Espresso Classic", classic.Name);
            Assert.Equal("149.90", classic.Price);
            Assert.Equal("<p>Espresso 15 bar &amp; ακροφύσιο ατμού</p>", classic.ShortDescription);

            Assert.Empty(await new AutoOrderService(_domain, "ck_test", "cs_test").SearchProductsAsync("τίποτα-τέτοιο"));
            // The stub answers 401 to a wrong secret, and the service must then give an empty list
            // rather than throw.
            Assert.Empty(await new AutoOrderService(_domain, "ck_test", "wrong").SearchProductsAsync("espresso"));
        }
    }
}
