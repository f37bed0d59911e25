/*
 * Sends requests to one API address with HTTP Basic credentials made from login and apiKey, and
 * reports connection checks through a static log event. Both calls build their message through
 * Request at call time, so apiAddress, login and apiKey must be set first, and a later change
 * affects every following request. CheckConnectionAsync turns any exception into false plus a log
 * line. SendAsync lets exceptions reach its caller, and FileListener catches them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FileListenerLib.Objects;

namespace FileListenerLib
{
    /// <summary>
    /// Calls the API at apiAddress, with login and apiKey as HTTP Basic credentials.
    /// </summary>
    public class APICaller
    {
        public static string apiAddress;
        public static string login;
        public static string apiKey;

        /// <summary>
        /// Static, so it is raised with a null sender.
        /// </summary>
        public static event EventHandler<FileListener.LoggerEventArgs> LoggerEvent;

        /// <summary>
        /// One client serves every call, so the credentials go on each message and not on the
        /// client's defaults.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Answers whether the API accepts the credentials, and logs the outcome.
        /// </summary>
        public static async Task<bool> CheckConnectionAsync()
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(Request(HttpMethod.Get)))
                {
                    LoggerEvent?.Invoke(null, new FileListener.LoggerEventArgs { Log = "Connection to " + apiAddress + " : " + response.StatusCode });
                    // Any status outside 2xx gives false; a 401 for wrong credentials, for
                    // instance, is logged with its status and returns false.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                LoggerEvent?.Invoke(null, new FileListener.LoggerEventArgs { Log = "Connection to " + apiAddress + " failed : " + e.Message });
                return false;
            }
        }

        internal static async Task<bool> SendAsync(PostData data)
        {
            HttpRequestMessage request = Request(HttpMethod.Post);
            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "ImportId", data.ImportId },
                { "FileContent", data.FileContent },
                { "Lot", data.Lot },
                { "Machine", data.Machine }
            });
            // Network failures are not caught here and surface as exceptions to the caller.
            using (HttpResponseMessage response = await client.SendAsync(request))
            {
                return response.IsSuccessStatusCode;
            }
        }

        private static HttpRequestMessage Request(HttpMethod method)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, apiAddress);
            // The value is Base64 of the UTF-8 text "login:apiKey"; login "a" with key "b" gives
            // "YTpi". A null field concatenates as empty text.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + apiKey)));
            return request;
        }
    }
}
