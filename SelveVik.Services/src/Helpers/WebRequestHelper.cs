using SelveVik.Services.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelveVik.Services.Helpers
{
    /// <summary>
    /// The transport of every service: Code 1 with the response body in Message, or Code -1 with
    /// the error text when the server can't be reached, times out or answers an error status.
    /// </summary>
    public static class WebRequestHelper
    {
        /// <summary>
        /// In milliseconds, and used only by HttpPost. HttpGet takes its timeout from the caller.
        /// </summary>
        private const int DefaultTimeout = 30000;
        /// <summary>
        /// The client timeout is infinite, so each request's CancellationTokenSource is the only
        /// time limit and a timeout lands in the filtered catch below.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public static Task<BaseResultModel> HttpPost(string url, object request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            return Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content }, DefaultTimeout);
        }

        public static Task<BaseResultModel> HttpGet(string url, int timeout)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), timeout);
        }

        private static async Task<BaseResultModel> Send(HttpRequestMessage request, int timeout)
        {
            using (var cancel = new CancellationTokenSource(timeout))
            {
                try
                {
                    using (var response = await client.SendAsync(request, cancel.Token))
                    {
                        // The body is read before the status check, so an error result still
                        // carries the server's text.
                        var body = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            // Trim drops the trailing space when the body is empty, e.g. "404 Not
                            // Found".
                            return new BaseResultModel { Code = -1, Message = $"{(int)response.StatusCode} {response.ReasonPhrase} {body}".Trim() };
                        }
                        return new BaseResultModel { Code = 1, Message = body };
                    }
                }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                {
                    return new BaseResultModel { Code = -1, Message = $"The request to {request.RequestUri} timed out after {timeout} ms." };
                }
                catch (Exception exp)
                {
                    var message = exp.Message;
                    // The inner exception is appended because it often holds the actual network
                    // cause.
                    if (exp.InnerException != null)
                    {
                        message += " " + exp.InnerException.Message;
                    }
                    return new BaseResultModel { Code = -1, Message = message };
                }
            }
        }
    }
}
