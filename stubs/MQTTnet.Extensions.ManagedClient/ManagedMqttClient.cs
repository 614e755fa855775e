// Stand-in for MQTTnet 4's managed client (MQTTnet.Extensions.ManagedClient), which no registry
// serves for MQTTnet 5. Only the members that MqttRepresentive (Types) and MciMqtt call. It hands
// on to MQTTnet 5's IMqttClient: StartAsync returns at once and connects in the background, a failed
// attempt raises ConnectingFailedAsync and is tried again after the reconnect delay, every subscribed
// topic is subscribed on each connect, and enqueued messages are published in order once connected.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Extensions.ManagedClient
{
    public class ConnectingFailedEventArgs : EventArgs
    {
        public ConnectingFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class ManagedMqttClientOptions
    {
        public MqttClientOptions ClientOptions { get; set; }

        public TimeSpan AutoReconnectDelay { get; set; } = TimeSpan.FromSeconds(5);
    }

    public class ManagedMqttClientOptionsBuilder
    {
        private readonly ManagedMqttClientOptions options = new ManagedMqttClientOptions();

        public ManagedMqttClientOptionsBuilder WithAutoReconnectDelay(TimeSpan delay)
        {
            options.AutoReconnectDelay = delay;
            return this;
        }

        public ManagedMqttClientOptionsBuilder WithClientOptions(MqttClientOptions clientOptions)
        {
            options.ClientOptions = clientOptions;
            return this;
        }

        public ManagedMqttClientOptions Build()
        {
            return options;
        }
    }

    public interface IManagedMqttClient
    {
        event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        event Func<ConnectingFailedEventArgs, Task> ConnectingFailedAsync;
        event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        Task SubscribeAsync(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel);
        Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters);
        Task StartAsync(ManagedMqttClientOptions options);
        Task StopAsync(bool cleanDisconnect = true);
        Task EnqueueAsync(MqttApplicationMessage applicationMessage);
        Task EnqueueAsync(string topic, string payload, MqttQualityOfServiceLevel qualityOfServiceLevel);
    }

    public class MqttFactory
    {
        public IManagedMqttClient CreateManagedMqttClient()
        {
            return new ManagedMqttClient(new MqttClientFactory().CreateMqttClient());
        }
    }

    public class ManagedMqttClient : IManagedMqttClient
    {
        private readonly IMqttClient client;
        private readonly List<MqttTopicFilter> subscriptions = new List<MqttTopicFilter>();
        private readonly ConcurrentQueue<MqttApplicationMessage> pending = new ConcurrentQueue<MqttApplicationMessage>();
        private readonly SemaphoreSlim messageSignal = new SemaphoreSlim(0);
        private ManagedMqttClientOptions options;
        private CancellationTokenSource stopSource;
        private Task maintainTask;

        public ManagedMqttClient(IMqttClient mqttClient)
        {
            client = mqttClient;
            client.ConnectedAsync += e => ConnectedAsync?.Invoke(e) ?? Task.CompletedTask;
            client.DisconnectedAsync += e => DisconnectedAsync?.Invoke(e) ?? Task.CompletedTask;
            client.ApplicationMessageReceivedAsync += e => ApplicationMessageReceivedAsync?.Invoke(e) ?? Task.CompletedTask;
        }

        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        public event Func<ConnectingFailedEventArgs, Task> ConnectingFailedAsync;
        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        public Task SubscribeAsync(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            return SubscribeAsync(new[] { new MqttTopicFilterBuilder().WithTopic(topic).WithQualityOfServiceLevel(qualityOfServiceLevel).Build() });
        }

        public async Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters)
        {
            List<MqttTopicFilter> added = new List<MqttTopicFilter>(topicFilters);
            lock (subscriptions)
            {
                // Filters are appended as given, so subscribing to the same topic twice keeps
                // both, and both are sent to the broker on every connect. MQTTnet's managed client
                // keeps one filter per topic, the later replacing the earlier.
                subscriptions.AddRange(added);
            }
            if (client.IsConnected)
            {
                await SubscribeToBrokerAsync(added, CancellationToken.None);
            }
        }

        public Task StartAsync(ManagedMqttClientOptions managedOptions)
        {
            // A second StartAsync here starts another connection loop over the same client, and
            // null options fail only later inside that loop. MQTTnet's managed client throws at
            // once for null options or when it is already started.
            options = managedOptions;
            stopSource = new CancellationTokenSource();
            maintainTask = Task.Run(() => MaintainConnectionAsync(stopSource.Token));
            return Task.CompletedTask;
        }

        public async Task StopAsync(bool cleanDisconnect = true)
        {
            if (stopSource == null)
            {
                return;
            }
            stopSource.Cancel();
            await maintainTask;
            if (cleanDisconnect && client.IsConnected)
            {
                await client.DisconnectAsync(new MqttClientDisconnectOptionsBuilder().Build());
            }
            // The wrapped client is disposed here, so this stub cannot be started again after
            // StopAsync, unlike MQTTnet's managed client.
            client.Dispose();
        }

        public Task EnqueueAsync(MqttApplicationMessage applicationMessage)
        {
            // A null message is queued here, whereas MQTTnet's managed client throws
            // ArgumentNullException.
            pending.Enqueue(applicationMessage);
            messageSignal.Release();
            return Task.CompletedTask;
        }

        public Task EnqueueAsync(string topic, string payload, MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            return EnqueueAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).WithQualityOfServiceLevel(qualityOfServiceLevel).Build());
        }

        private async Task SubscribeToBrokerAsync(List<MqttTopicFilter> topicFilters, CancellationToken token)
        {
            foreach (MqttTopicFilter filter in topicFilters)
            {
                await client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter(filter).Build(), token);
            }
        }

        private async Task MaintainConnectionAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (!client.IsConnected)
                {
                    try
                    {
                        await client.ConnectAsync(options.ClientOptions, token);
                        List<MqttTopicFilter> all;
                        lock (subscriptions)
                        {
                            all = new List<MqttTopicFilter>(subscriptions);
                        }
                        await SubscribeToBrokerAsync(all, token);
                    }
                    catch (Exception exception) when (!token.IsCancellationRequested)
                    {
                        if (ConnectingFailedAsync != null)
                        {
                            await ConnectingFailedAsync(new ConnectingFailedEventArgs(exception));
                        }
                        await WaitAsync(options.AutoReconnectDelay, token);
                        continue;
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }

                if (pending.TryPeek(out MqttApplicationMessage message))
                {
                    try
                    {
                        await client.PublishAsync(message, token);
                        pending.TryDequeue(out _);
                    }
                    catch (Exception) when (!token.IsCancellationRequested)
                    {
                        // Kept for the next connection unless the client is still connected, which
                        // means the message itself was refused.
                        if (client.IsConnected)
                        {
                            pending.TryDequeue(out _);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    continue;
                }
                try
                {
                    await messageSignal.WaitAsync(TimeSpan.FromMilliseconds(200), token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        private static async Task WaitAsync(TimeSpan delay, CancellationToken token)
        {
            try
            {
                await Task.Delay(delay, token);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
