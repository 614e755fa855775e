/*
 * Runs an in-process MQTTnet broker on the loopback address for tests, together with a watcher
 * client that subscribes to every topic and queues the topic and UTF-8 payload of each message it
 * receives. The constructor picks a port, builds a plain or TLS endpoint, starts the server, and
 * only then connects and subscribes the watcher. Once construction returns, Publish, WaitFor and
 * Received can be used straight away. The assembly attribute turns off parallel test runs for the
 * whole test assembly. Dispose closes the watcher before it stops and disposes the server.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MCI.Tests
{
    /// <summary>
    /// In-process MQTTnet broker on 127.0.0.1 with a free port, plain or over TLS with a
    /// self-signed certificate, and a client that records every message published on it.
    /// </summary>
    public sealed class Broker : IDisposable
    {
        public int Port { get; }
        public MqttServer Server { get; }
        public X509Certificate2 Certificate { get; }
        public ConcurrentQueue<(string Topic, string Payload)> Received = new ConcurrentQueue<(string, string)>();
        private readonly IMqttClient watcher;

        public Broker(bool tls = false)
        {
            // Binding to port 0 lets the operating system choose a free port. The listener is
            // stopped at once so that the broker can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            MqttServerOptionsBuilder options = new MqttServerOptionsBuilder();
            MqttClientOptionsBuilder watcherOptions = new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", Port);
            if (tls)
            {
                using (RSA key = RSA.Create(2048))
                {
                    // The self-signed certificate is valid from one day before now to one day
                    // after. Certificate keeps this instance so that tests can export its public
                    // part.
                    X509Certificate2 certificate = Certificate = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                    // The broker's only endpoint is the encrypted one, on loopback and the chosen
                    // port. It uses a copy of the certificate reloaded from a PFX export, so the
                    // copy carries its private key with it.
                    options.WithoutDefaultEndpoint().WithEncryptedEndpoint().WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback).WithEncryptedEndpointPort(Port)
                        .WithEncryptionCertificate(X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null));
                }
                // The watcher accepts any server certificate, because the self-signed one has no
                // trusted chain.
                watcherOptions.WithTlsOptions(o => o.UseTls().WithCertificateValidationHandler(_ => true));
            }
            else
            {
                options.WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(Port);
            }
            Server = new MqttServerFactory().CreateMqttServer(options.Build());
            Server.StartAsync().Wait();
            watcher = new MqttClientFactory().CreateMqttClient();
            watcher.ApplicationMessageReceivedAsync += e =>
            {
                Received.Enqueue((e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload)));
                return Task.CompletedTask;
            };
            watcher.ConnectAsync(watcherOptions.Build()).Wait();
            // The "#" wildcard matches every topic, so Received also gets the messages the watcher
            // sends through Publish.
            watcher.SubscribeAsync("#").Wait();
        }

        public void Publish(string topic, string payload)
        {
            watcher.PublishStringAsync(topic, payload).Wait();
        }

        /// <summary>
        /// The payloads seen on the topic once at least count of them arrived, or after five seconds.
        /// </summary>
        public string[] WaitFor(string topic, int count = 1)
        {
            // WaitFor returns every payload seen on the topic, which may be more than count. On
            // timeout it may return fewer. With count 0 it returns at once, with whatever has
            // arrived so far.
            SpinWait.SpinUntil(() => Received.Count(m => m.Topic == topic) >= count, 5000);
            return Received.Where(m => m.Topic == topic).Select(m => m.Payload).ToArray();
        }

        public static bool Until(Func<bool> condition)
        {
            // Until returns false if the condition is still false after five seconds.
            return SpinWait.SpinUntil(condition, 5000);
        }

        public void Dispose()
        {
            watcher.Dispose();
            Server.StopAsync().Wait();
            Server.Dispose();
        }
    }
}
