/*
 * Tests the string and Uri overloads of GetImageFromNet against a local HttpListener that serves
 * one fixed body. Each test starts a Server with either a PNG or plain text, calls the extension
 * against its URL and checks the result. The server also records the X-Test header of the request
 * it handled, which the request-action test reads back.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace 商品查询.Tests
{
    public class ImageExtensionsTests
    {
        /// <summary>
        /// 在127.0.0.1上对每个请求返回同一内容的HttpListener
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            /// <summary>
            /// Volatile because the background loop writes it and the test thread reads it.
            /// </summary>
            public volatile string SeenHeader;

            public Server(byte[] body)
            {
                // Binding to port 0 lets the OS choose a free port, and stopping the probe
                // releases it for the HttpListener prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                // HttpListener prefixes must end with a slash.
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener, which ends this loop
                        // and its task.
                        try { context = listener.GetContext(); } catch { return; }
                        SeenHeader = context.Request.Headers["X-Test"];
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        // Closing the response completes it, so the client's read of the body can
                        // finish.
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        /// <summary>
        /// Encodes a blank bitmap as PNG so a test can check that the decoded size matches, for
        /// example 3 by 2.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void BothOverloadsReturnTheServedImage()
        {
            using (var server = new Server(Png(3, 2)))
            {
                var fromString = server.Url.GetImageFromNet();
                var fromUri = new Uri(server.Url).GetImageFromNet();
                Assert.Equal(new Size(3, 2), fromString.Size);
                Assert.Equal(new Size(3, 2), fromUri.Size);
            }
        }

        [Fact]
        public void RequestActionRunsBeforeTheRequestIsSent()
        {
            using (var server = new Server(Png(1, 1)))
            {
                server.Url.GetImageFromNet(req => req.Headers["X-Test"] = "seen");
                Assert.Equal("seen", server.SeenHeader);
            }
        }

        [Fact]
        public void ResponseFuncResultIsReturned()
        {
            using (var server = new Server(Png(1, 1)))
            using (var own = new Bitmap(5, 4))
            {
                // Assert.Same checks that the caller's own bitmap comes back, not a decoded copy.
                Assert.Same(own, server.Url.GetImageFromNet(responseFunc: res => own));
            }
        }

        [Fact]
        public void BodyThatIsNoImageGivesNull()
        {
            // These ASCII bytes are not a valid image, so decoding them must fail.
            using (var server = new Server(Encoding.ASCII.GetBytes("no image")))
            {
                Assert.Null(server.Url.GetImageFromNet());
            }
        }
    }
}
