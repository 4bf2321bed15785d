/*
 * Adds Client extension methods that run an operation request as a background process on the
 * server. The two start methods wrap the request in an AsynchronousOperationRequest, create it in
 * a repository and return the new process Id. GetAsynchronousOperationResponse fetches that
 * process by Id, reads its State flags, and either reports whether it has finished or throws.
 * Callers start first, then poll with the returned Guid until Completed is true.
 */
using System;
using System.Linq.Expressions;
using BRIRIBEX.Model.Enum;
using LantaRo.Utilities;
using WSGSharp;

namespace LantaRo
{
    internal static class AsynchronousClientExtensions
    {
        /// <summary>
        /// Returns Id.Value, so if Create gives back no Id, the Nullable throws
        /// InvalidOperationException. inExpression picks which parts of input are sent along with
        /// the wrapper.
        /// </summary>
        public static Guid StartOperationAsynchronously<T, TIn>(this WSGSharp.Client client, T input, Expression<Func<T, TIn>> inExpression, string repositoryId, string authenticationToken)
            where T : IOperationRequest
        {
            var request = new AsynchronousOperationRequest<T> { OperationRequest = input };
            var builder = client.CreateExpressionBuilder<AsynchronousOperationRequest<T>>();
            builder.Add(request, input, x => x.OperationRequest, inExpression);

            return client.Create(builder, x => x.Id, repositoryId, authenticationToken, true).Id.Value;
        }

        /// <summary>
        /// Works like the expression overload, but the fields of input to send come from a
        /// ready-made builder.
        /// </summary>
        public static Guid StartOperationAsynchronously<T>(this WSGSharp.Client client, T input, WSGSharp.IExpressionBuilder<T> inExpressionBuilder, string repositoryId, string authenticationToken)
            where T : IOperationRequest
        {
            var request = new AsynchronousOperationRequest<T> { OperationRequest = input };
            var builder = client.CreateExpressionBuilder<AsynchronousOperationRequest<T>>();
            builder.Add(request, x => x.OperationRequest, inExpressionBuilder);

            return client.Create(builder, x => x.Id, repositoryId, authenticationToken, true).Id.Value;
        }

        public static AsynchronousOperationResponse<T> GetAsynchronousOperationResponse<T, TOut>(this WSGSharp.Client client, Guid processId, Expression<Func<T, TOut>> outExpression, string authenticationToken)
            where T : IOperationRequest
        {
            // Gives the path from the wrapper to its nested request. Combining it with
            // outExpression below lets the caller name fields on T while the query runs against
            // the wrapper.
            var inExpression = (Expression<Func<AsynchronousOperationRequest<T>, T>>)(a => a.OperationRequest);
            var builder = client.CreateExpressionBuilder<AsynchronousOperationRequest<T>>();
            var request = new AsynchronousOperationRequest<T>();
            builder.Add(request, x => x.State);
            builder.Add(request, ExpressionUtils.Combine(inExpression, outExpression));

            var result = client.Get(processId.ToString(), builder, null, authenticationToken);
            var response = new AsynchronousOperationResponse<T> { OperationRequest = result.OperationRequest };

            // The checks run in this order, so a state that carries InProgress together with Done
            // is still reported as not completed. OperationRequest is filled in whether or not the
            // process has finished.
            if (result.State.HasFlag(BackgroundProcessState.Initial) || result.State.HasFlag(BackgroundProcessState.InProgress))
            {
                response.Completed = false;
                return response;
            }

            if (result.State.HasFlag(BackgroundProcessState.Done))
            {
                if (result.State.HasFlag(BackgroundProcessState.Success))
                {
                    response.Completed = true;
                    return response;
                }

                // Done without the Success flag counts as failure.
                throw new Exception("Process has failed. ");
            }

            // Reached only when Done is not set. A state that is neither running, done nor
            // canceled falls through to NotSupportedException.
            if (result.State.HasFlag(BackgroundProcessState.Canceled))
            {
                throw new Exception("Process was canceled. ");
            }

            throw new NotSupportedException("Process state is not supported. ");
        }

        internal class AsynchronousOperationRequest<T>
        {
            /// <summary>
            /// The start methods read this back after Create and return it as the process Id.
            /// </summary>
            public Guid? Id { get; set; }

            public BackgroundProcessState State { get; set; }

            [RelatedClass("AsyncOp_OpReq", null, Direction.Forward, true)]
            public T OperationRequest { get; set; }
        }

        public struct AsynchronousOperationResponse<T>
        {
            public bool Completed { get; set; }

            public T OperationRequest { get; set; }
        }
    }
}
