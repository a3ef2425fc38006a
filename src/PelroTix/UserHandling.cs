using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using static LorbeRen.Unity.Tracer;

namespace PelroTix
{
    /// <summary>
    /// Talks to the account and processing server's endpoints with HTTP form posts.
    /// </summary>
    public static class UserHandling
    {
        /// <summary>
        /// Number of seconds a request is allowed to run for at max.
        /// </summary>
        public static int Timeout { get; set; } = 20;

        /// <summary>
        /// Root address of the endpoints, with or without a trailing slash.
        /// </summary>
        public static string UserHandlingPath { get; set; }

        /// <summary>
        /// One client for every request. Its own timeout is off, as it can't be changed after the first request;
        /// each request is cancelled after <see cref="Timeout"/> instead.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Checks the login credentials: <see cref="UserHandlingResult.OK"/> or
        /// <see cref="UserHandlingResult.OKProFeatures"/> when they are right.
        /// </summary>
        public static UserHandlingResult CheckCredentials(string email, string password)
        {
            using Function f = new Function();
            return Request("login.php", new Dictionary<string, string> { ["email"] = email, ["password"] = password }, out _);
        }

        /// <summary>
        /// Asks the server to send a password reset mail: <see cref="UserHandlingResult.OK"/> when it was sent.
        /// </summary>
        public static UserHandlingResult ForgotPassword(string email)
        {
            using Function f = new Function();
            return Request("forgot.php", new Dictionary<string, string> { ["email"] = email }, out _);
        }

        /// <summary>
        /// Changes the account's password: <see cref="UserHandlingResult.Success"/> when it was changed.
        /// </summary>
        public static UserHandlingResult ChangePassword(string email, string oldPassword, string newPassword)
        {
            using Function f = new Function();
            return Request("change.php", new Dictionary<string, string>
            {
                ["email"] = email,
                ["password"] = oldPassword,
                ["newPassword"] = newPassword
            }, out _);
        }

        /// <summary>
        /// Posts a form to an endpoint. Returns the result named by the answer's first line, and the rest of the answer
        /// in <paramref name="answer"/>. No answer in <see cref="Timeout"/> seconds gives
        /// <see cref="UserHandlingResult.ConnectionError"/>, an answer not starting with a result's name gives
        /// <see cref="UserHandlingResult.ResultCorruption"/>.
        /// </summary>
        internal static UserHandlingResult Request(string endpoint, Dictionary<string, string> form, out string answer)
        {
            using Function f = new Function(endpoint);
            answer = null;
            string text;
            try
            {
                text = Send(HttpMethod.Post, endpoint, new FormUrlEncodedContent(form), false);
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException ||
                e is InvalidOperationException || e is UriFormatException || e is ArgumentException)
            {
                LogException("The server did not answer.", e);
                return UserHandlingResult.ConnectionError;
            }

            int lineEnd = text.IndexOf('\n');
            string first = (lineEnd < 0 ? text : text[..lineEnd]).Trim();
            if (!Array.Exists(Enum.GetNames(typeof(UserHandlingResult)), name => name == first))
                return UserHandlingResult.ResultCorruption;
            answer = lineEnd < 0 ? string.Empty : text[(lineEnd + 1)..];
            return (UserHandlingResult)Enum.Parse(typeof(UserHandlingResult), first);
        }

        /// <summary>
        /// Downloads an endpoint's answer with a GET. Throws when there is no answer in <see cref="Timeout"/> seconds or
        /// the server answers with an error status.
        /// </summary>
        internal static string Get(string endpoint)
        {
            using Function f = new Function(endpoint);
            return Send(HttpMethod.Get, endpoint, null, true);
        }

        /// <summary>
        /// Sends a request to an endpoint under <see cref="UserHandlingPath"/> and reads the whole answer.
        /// </summary>
        static string Send(HttpMethod method, string endpoint, HttpContent content, bool needSuccess)
        {
            string root = UserHandlingPath ?? string.Empty;
            using HttpRequestMessage request = new HttpRequestMessage(method, root.EndsWith('/') ? root + endpoint : root + '/' + endpoint)
            {
                Content = content
            };
            using CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(Timeout));
            // The answer is read in full before SendAsync completes, so the timeout covers it too.
            using HttpResponseMessage response = client.SendAsync(request, timeout.Token).GetAwaiter().GetResult();
            if (needSuccess)
                response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
    }
}
