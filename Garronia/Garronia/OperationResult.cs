using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garronia
{
    /// <summary>
    /// The outcome of an operation: a value, an error message, or a caught exception.
    /// </summary>
    public interface IOperationResult<out T>
    {
        TResult Match<TResult>(Func<T, TResult> success, Func<string, TResult> error, Func<Exception, TResult> failure);
    }

    public static class OperationResult
    {
        private sealed class SuccessResult<T> : IOperationResult<T>
        {
            private readonly T _value;
            public SuccessResult(T value) => _value = value;
            public TResult Match<TResult>(Func<T, TResult> success, Func<string, TResult> error, Func<Exception, TResult> failure) => success(_value);
        }

        private sealed class ErrorResult<T> : IOperationResult<T>
        {
            private readonly string _error;
            public ErrorResult(string error) => _error = error;
            public TResult Match<TResult>(Func<T, TResult> success, Func<string, TResult> error, Func<Exception, TResult> failure) => error(_error);
        }

        private sealed class FailureResult<T> : IOperationResult<T>
        {
            private readonly Exception _exception;
            public FailureResult(Exception exception) => _exception = exception;
            public TResult Match<TResult>(Func<T, TResult> success, Func<string, TResult> error, Func<Exception, TResult> failure) => failure(_exception);
        }

        public static IOperationResult<T> Success<T>(T value) => new SuccessResult<T>(value);

        public static IOperationResult<T> ToResult<T>(T value) => new SuccessResult<T>(value);

        public static IOperationResult<T> Error<T>(string errorMessage) => new ErrorResult<T>(errorMessage);

        public static IOperationResult<T> Failure<T>(Exception exception) => new FailureResult<T>(exception);

        public static IOperationResult<T> Try<T>(Func<T> operation)
        {
            try
            {
                return Success(operation());
            }
            catch (Exception ex)
            {
                return Failure<T>(ex);
            }
        }

        public static async Task<IOperationResult<T>> TryAsync<T>(Func<Task<T>> operation)
        {
            try
            {
                return Success(await operation());
            }
            catch (Exception ex)
            {
                return Failure<T>(ex);
            }
        }

        /// <summary>Runs the operations in turn; the first that does not succeed ends the run with its result.</summary>
        public static IOperationResult<IEnumerable<T>> All<T>(IEnumerable<Func<IOperationResult<T>>> operations)
        {
            var values = new List<T>();
            foreach (var operation in operations)
            {
                var result = operation();
                var failed = result.Match(value => { values.Add(value); return null; }, Error<IEnumerable<T>>, Failure<IEnumerable<T>>);
                if (failed != null) return failed;
            }
            return Success<IEnumerable<T>>(values);
        }

        public static IOperationResult<TOut> Bind<T, TOut>(this IOperationResult<T> source, Func<T, IOperationResult<TOut>> next)
            => source.Match(value => Try(() => next(value)).Match(result => result, Error<TOut>, Failure<TOut>), Error<TOut>, Failure<TOut>);

        public static async Task<IOperationResult<TOut>> Bind<T, TOut>(this Task<IOperationResult<T>> source, Func<T, IOperationResult<TOut>> next)
            => (await source).Bind(next);

        public static Task<IOperationResult<TOut>> BindAsync<T, TOut>(this IOperationResult<T> source, Func<T, IOperationResult<TOut>> next)
            => Task.FromResult(source.Bind(next));

        public static async Task<IOperationResult<TOut>> BindAsync<T, TOut>(this Task<IOperationResult<T>> source, Func<T, IOperationResult<TOut>> next)
            => (await source).Bind(next);

        public static Task<IOperationResult<TOut>> BindAsync<T, TOut>(this IOperationResult<T> source, Func<T, Task<IOperationResult<TOut>>> next)
            => source.Match(
                value => TryAsync(() => next(value)).Bind(result => result),
                error => Task.FromResult(Error<TOut>(error)),
                exception => Task.FromResult(Failure<TOut>(exception)));

        public static async Task<IOperationResult<TOut>> BindAsync<T, TOut>(this Task<IOperationResult<T>> source, Func<T, Task<IOperationResult<TOut>>> next)
            => await (await source).BindAsync(next);

        /// <summary>Replaces an error, or an exception turned into an error message, by what <paramref name="onError"/> gives.</summary>
        public static Task<IOperationResult<T>> BindErrorAsync<T>(this IOperationResult<T> source, Func<string, IOperationResult<T>> onError, Func<Exception, string> exceptionToError)
            => Task.FromResult(source.Match(_ => source, onError, exception => onError(exceptionToError(exception))));

        public static async Task<IOperationResult<T>> BindErrorAsync<T>(this Task<IOperationResult<T>> source, Func<string, IOperationResult<T>> onError, Func<Exception, string> exceptionToError)
            => await (await source).BindErrorAsync(onError, exceptionToError);

        public static async Task<IOperationResult<T>> IfErrorAsync<T>(this Task<IOperationResult<T>> source, Func<IOperationResult<T>> fallback)
        {
            var result = await source;
            return result.Match(_ => result, _ => fallback(), _ => fallback());
        }

        public static IOperationResult<T> Use<T>(this IOperationResult<T> source, Action<T> action)
        {
            source.Match<object>(value => { action(value); return null; }, _ => null, _ => null);
            return source;
        }

        /// <summary>Hands an error, or an exception turned into an error message, to <paramref name="onError"/> and keeps the result.</summary>
        public static IOperationResult<T> UseError<T>(this IOperationResult<T> source, Action<string> onError, Func<Exception, string> exceptionToError)
        {
            source.Match<object>(_ => null, error => { onError(error); return null; }, exception => { onError(exceptionToError(exception)); return null; });
            return source;
        }

        public static async Task<IOperationResult<T>> UseErrorAsync<T>(this IOperationResult<T> source, Func<string, Task> onError, Func<Exception, string> exceptionToError)
        {
            await source.Match(_ => Task.CompletedTask, onError, exception => onError(exceptionToError(exception)));
            return source;
        }

        public static async Task<IOperationResult<T>> UseErrorAsync<T>(this Task<IOperationResult<T>> source, Func<string, Task> onError, Func<Exception, string> exceptionToError)
            => await (await source).UseErrorAsync(onError, exceptionToError);
    }
}
