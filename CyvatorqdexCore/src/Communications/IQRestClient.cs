/*
 * Declares a synchronous REST client in which each call takes a request URI and returns a string.
 * The calls are Head, Get, Download, and the Post and Put families that carry content, objects,
 * bytes, strings or form data. Callbacks that receive a QRestResponse are registered separately
 * for each verb. Each registration returns a long handle, which must be kept to remove that
 * callback later. ClearAllCallbacks drops every registration at once. The timeout, the
 * authentication string and the credentials are settable properties shared by all requests.
 */
using Cyvator.qdex.Core.Extensions;
using Cyvator.qdex.Core.Numerics;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cyvator.qdex.Core.Communications
{
    public interface IQRestClient : IDisposable
    {
        int Timeout { get; set; }
        string Authentication { get; set; }

        HttpRequestHeaders DefaultRequestHeaders { get; }

        string User { get; set; }
        string Password { get; set; }
        string Token { get; set; }

        #region Callback Handling
        /// <summary>
        /// Handles belong to one verb, so a handle from AddGetCallback is passed to
        /// RemoveGetCallback, and the same holds for the other verbs.
        /// </summary>
        long AddHeadCallback(Action<QRestResponse> action);
        long AddGetCallback(Action<QRestResponse> action);
        long AddDownloadCallback(Action<QRestResponse> action);
        long AddPostCallback(Action<QRestResponse> action);
        long AddPutCallback(Action<QRestResponse> action);
        void RemoveHeadCallback(long handle);
        void RemoveGetCallback(long handle);
        void RemoveDownloadCallback(long handle);
        void RemovePostCallback(long handle);
        void RemovePutCallback(long handle);
        void ClearAllCallbacks();
        #endregion

        #region APIs
        string Head(string requestUri);
        string Get(string requestUri);
        /// <summary>
        /// By default relativeDownloadPath is empty and overwrite is false.
        /// </summary>
        string Download(string requestUri, string relativeDownloadPath = "", bool overwrite = false);
        string PostContent(string requestUri, QHttpContent content);
        string PostObject(string requestUri, IQTabularData obj);
        string PostBytes(string requestUri, byte[] bytes);
        string PostString(string requestUri, string str);
        string Post(string requestUri);
        /// <summary>
        /// Form data is supplied as IQTabularData, and isMultipart defaults to false here and in
        /// PutFormData.
        /// </summary>
        string PostFormData(string requestUri, IQTabularData formData, bool isMultipart = false);
        string PutContent(string requestUri, QHttpContent content);
        string PutObject(string requestUri, IQTabularData obj);
        string PutBytes(string requestUri, byte[] bytes);
        string PutString(string requestUri, string str);
        string Put(string requestUri);
        string PutFormData(string requestUri, IQTabularData formData, bool isMultipart = false);
        /// <summary>
        /// CancelRequest takes a request id string and reports the outcome as a bool.
        /// </summary>
        bool CancelRequest(string requestId);
        #endregion
    }
}
