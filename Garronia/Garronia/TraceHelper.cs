using System;
using System.Collections.Generic;
using Jaeger;
using Newtonsoft.Json;
using OpenTracing;
using Microsoft.Extensions.Logging;

namespace Garronia
{
    public static class TraceHelper
    {
        private const string JaegerServiceName = "garronia-add-in";
        private const string JaegerAgentHost = "203.0.113.10";
        private const string JaegerAgentPort = "6831";
        private const string JaegerSamplerType = "const";

        public static IOperationResult<ITracer> CreateTracer()
        {
            return OperationResult.Try(() =>
            {
                Environment.SetEnvironmentVariable("JAEGER_SERVICE_NAME", JaegerServiceName);
                Environment.SetEnvironmentVariable("JAEGER_AGENT_HOST", Environment.GetEnvironmentVariable("JAEGER_AGENT_HOST") ?? JaegerAgentHost);
                Environment.SetEnvironmentVariable("JAEGER_AGENT_PORT", JaegerAgentPort);
                Environment.SetEnvironmentVariable("JAEGER_SAMPLER_TYPE", JaegerSamplerType);
                return Jaeger.Configuration.FromEnv(new LoggerFactory()).GetTracer();
            });
        }

        private static IOperationResult<T> WithErrorTracing<T>(this IOperationResult<T> source, ISpan span)
        {
            return source.UseError((error) => {
                span.SetTag("error", true);
                if (error.StartsWith("{")) {
                    try
                    {
                        var exception = JsonConvert.DeserializeObject<Exception>(error);
                        span.SetTag("critical", true);
                        span.SetTag("error_type", exception.GetType().Name);
                        span.SetTag("error_text", exception.Message);
                        span.Log(new Dictionary<string, object>
                        {
                            ["exception"] = exception
                        });
                    }
                    catch
                    {
                        span.SetTag("error_text", error);
                        span.Log(new Dictionary<string, object>
                        {
                            ["error"] = error
                        });
                    }
                    
                }
                else
                {
                    span.SetTag("error_text", error);
                    span.Log(new Dictionary<string, object>
                    {
                        ["error"] = error
                    });
                }
            }, (ex) =>
            {
                return JsonConvert.SerializeObject(ex);
            });
        }

        public static IOperationResult<T> Trace<T>(this ITracer tracer, string operationName, Func<IOperationResult<T>> operation)
        {
            if (tracer == null) return operation();
            using (var scope = tracer.BuildSpan(operationName).StartActive(true))
            {
                var span = scope.Span;
                var result = operation();
                return result.WithErrorTracing(span);
            }
        }
        
        public static async System.Threading.Tasks.Task<IOperationResult<T>> TraceAsync<T>(this ITracer tracer, string operationName, Func<System.Threading.Tasks.Task<IOperationResult<T>>> operation)
        {
            if (tracer == null) return await operation();
            var spanBuilder = tracer.BuildSpan(operationName);
            using (var scope = spanBuilder.StartActive(true))
            {
                var span = scope.Span;
                var result = await operation();
                return result.WithErrorTracing(span);
            }
        }
        
        public static void Trace(this ITracer tracer, string operationName, KeyValuePair<string, object>[] operationData, Action operation)
        {
            if (tracer == null)
            {
                operation();
                return;
            }
            using (var scope = tracer.BuildSpan(operationName).StartActive(true))
            {
                operation();
                var span = scope.Span;
                span.Log(operationData);
            }
        }
    }
}
