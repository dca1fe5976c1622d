// Stand-in for the Jaeger and OpenTracing clients, which are not served on NuGet.
// Each finished span (name, tags, logs, times) is sent as JSON by UDP to JAEGER_AGENT_HOST:JAEGER_AGENT_PORT.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace OpenTracing
{
    public interface ITracer
    {
        ISpanBuilder BuildSpan(string operationName);
    }

    public interface ISpanBuilder
    {
        IScope StartActive(bool finishSpanOnDispose);
    }

    public interface IScope : IDisposable
    {
        ISpan Span { get; }
    }

    public interface ISpan
    {
        ISpan SetTag(string key, bool value);
        ISpan SetTag(string key, string value);
        ISpan Log(IEnumerable<KeyValuePair<string, object>> fields);
        void Finish();
    }
}

namespace Jaeger
{
    using OpenTracing;

    public class Configuration
    {
        private readonly string _serviceName;
        private readonly string _agentHost;
        private readonly int _agentPort;

        private Configuration(string serviceName, string agentHost, int agentPort)
        {
            _serviceName = serviceName;
            _agentHost = agentHost;
            _agentPort = agentPort;
        }

        public static Configuration FromEnv(ILoggerFactory loggerFactory)
        {
            var serviceName = Environment.GetEnvironmentVariable("JAEGER_SERVICE_NAME");
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("JAEGER_SERVICE_NAME is not set");
            var port = Environment.GetEnvironmentVariable("JAEGER_AGENT_PORT");
            return new Configuration(
                serviceName,
                Environment.GetEnvironmentVariable("JAEGER_AGENT_HOST") ?? "localhost",
                string.IsNullOrEmpty(port) ? 6831 : int.Parse(port));
        }

        public ITracer GetTracer() => new Tracer(_serviceName, _agentHost, _agentPort);
    }

    public class Tracer : ITracer
    {
        private readonly AsyncLocal<Span> _active = new AsyncLocal<Span>();
        private readonly string _agentHost;
        private readonly int _agentPort;

        internal Tracer(string serviceName, string agentHost, int agentPort)
        {
            ServiceName = serviceName;
            _agentHost = agentHost;
            _agentPort = agentPort;
        }

        public string ServiceName { get; }

        public ISpanBuilder BuildSpan(string operationName) => new SpanBuilder(this, operationName);

        internal IScope Activate(Span span, bool finishOnDispose)
        {
            var parent = _active.Value;
            _active.Value = span;
            return new Scope(span, () =>
            {
                if (finishOnDispose) span.Finish();
                _active.Value = parent;
            });
        }

        internal Span Active => _active.Value;

        internal void Report(Span span)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                service = ServiceName,
                traceId = span.TraceId,
                spanId = span.SpanId,
                parentId = span.ParentId,
                operationName = span.OperationName,
                start = span.StartTime,
                finish = span.FinishTime,
                tags = span.Tags,
                logs = span.Logs
            }, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            try
            {
                using (var udp = new UdpClient())
                    udp.Send(bytes, bytes.Length, _agentHost, _agentPort);
            }
            catch (SocketException)
            {
                // The agent is unreachable: tracing never stops the traced work.
            }
        }
    }

    internal class SpanBuilder : ISpanBuilder
    {
        private readonly Tracer _tracer;
        private readonly string _operationName;

        public SpanBuilder(Tracer tracer, string operationName)
        {
            _tracer = tracer;
            _operationName = operationName;
        }

        public IScope StartActive(bool finishSpanOnDispose)
            => _tracer.Activate(new Span(_tracer, _operationName, _tracer.Active), finishSpanOnDispose);
    }

    internal class Scope : IScope
    {
        private readonly Action _onDispose;

        public Scope(ISpan span, Action onDispose)
        {
            Span = span;
            _onDispose = onDispose;
        }

        public ISpan Span { get; }

        public void Dispose() => _onDispose();
    }

    public class Span : ISpan
    {
        private readonly Tracer _tracer;
        private bool _finished;

        internal Span(Tracer tracer, string operationName, Span parent)
        {
            _tracer = tracer;
            OperationName = operationName;
            TraceId = parent?.TraceId ?? Guid.NewGuid().ToString("N");
            SpanId = Guid.NewGuid().ToString("N").Substring(0, 16);
            ParentId = parent?.SpanId;
            StartTime = DateTimeOffset.UtcNow;
        }

        public string OperationName { get; }
        public string TraceId { get; }
        public string SpanId { get; }
        public string ParentId { get; }
        public DateTimeOffset StartTime { get; }
        public DateTimeOffset? FinishTime { get; private set; }
        public Dictionary<string, object> Tags { get; } = new Dictionary<string, object>();
        public List<Dictionary<string, object>> Logs { get; } = new List<Dictionary<string, object>>();

        public ISpan SetTag(string key, bool value)
        {
            Tags[key] = value;
            return this;
        }

        public ISpan SetTag(string key, string value)
        {
            Tags[key] = value;
            return this;
        }

        public ISpan Log(IEnumerable<KeyValuePair<string, object>> fields)
        {
            var entry = new Dictionary<string, object> { ["timestamp"] = DateTimeOffset.UtcNow };
            foreach (var field in fields)
                entry[field.Key] = field.Value is Exception ex ? ex.ToString() : field.Value;
            Logs.Add(entry);
            return this;
        }

        public void Finish()
        {
            if (_finished) return;
            _finished = true;
            FinishTime = DateTimeOffset.UtcNow;
            _tracer.Report(this);
        }
    }
}
