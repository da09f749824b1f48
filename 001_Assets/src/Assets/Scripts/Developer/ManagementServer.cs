/*
 * Runs an HTTP control endpoint on the loopback interface, at the game port plus gamePortDelta.
 * Start collects the child RequestProcessors by Key and retries Listen every timeBetweenAttempts
 * seconds until it binds. Receive runs on listener threads and only queues contexts under a lock.
 * Update drains the queue on the main thread, so Answer and the processors can use Unity objects.
 * A request is answered 200 with the processor's text, 404 when the path has no processor or the
 * processor returns null, and 500 with the exception message when processing throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Assets.Scripts.Developer.RequestProcessors;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Developer
{
    public class ManagementServer : MonoBehaviour
    {
        [SerializeField] private int gamePortDelta;
        [SerializeField] private string username;
        [SerializeField] private float timeBetweenAttempts;

        private HttpListener listener;
        private Dictionary<string, RequestProcessor> processors;
        private readonly Queue<HttpListenerContext> requests = new Queue<HttpListenerContext>();

        private IEnumerator Start()
        {
            // ToDictionary throws on a repeated Key, so each child processor needs its own key.
            processors = GetComponentsInChildren<RequestProcessor>().ToDictionary(p => p.Key);
            while (!Listen())
                yield return new WaitForSeconds(timeBetweenAttempts);
        }

        private bool Listen()
        {
            // For example, a networkPort of 7777 and a delta of 1 give port 7778.
            var port = NetworkManager.singleton.networkPort + gamePortDelta;
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // This starts the accept loop; each Receive arms the next accept, so one accept is
                // pending at a time.
                listener.BeginGetContext(Receive, listener);
                Debug.Log("Management server listening on port " + port);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Management server could not start on port " + port + ": " + ex.Message);
                // The failed listener is closed and cleared so the next attempt starts from a new
                // one.
                listener.Close();
                listener = null;
                return false;
            }
        }

        // On a thread of the listener: the request is answered on the main thread, in Update.
        private void Receive(IAsyncResult result)
        {
            var httpListener = (HttpListener)result.AsyncState;
            try
            {
                var context = httpListener.EndGetContext(result);
                lock (requests)
                    requests.Enqueue(context);
                // The next accept is armed after the context is queued, so the listener keeps
                // accepting while Update answers.
                httpListener.BeginGetContext(Receive, httpListener);
            }
            catch (Exception)
            {
                // closed, or the client aborted: keep accepting while listening
                if (httpListener.IsListening)
                    httpListener.BeginGetContext(Receive, httpListener);
            }
        }

        private void Update()
        {
            while (true)
            {
                HttpListenerContext context;
                lock (requests)
                {
                    // Every queued request is answered in the same frame, and the loop exits once
                    // the queue is empty.
                    if (requests.Count == 0)
                        return;
                    context = requests.Dequeue();
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string answer;
            RequestProcessor processor;
            try
            {
                // The key is the URL path without slashes: "/shutdown/" gives "shutdown", and the
                // query string stays for the processor.
                answer = processors.TryGetValue(context.Request.Url.AbsolutePath.Trim('/'), out processor) ? processor.Process(context.Request) : null;
                context.Response.StatusCode = answer == null ? 404 : 200;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                answer = ex.Message;
                context.Response.StatusCode = 500;
            }
            // A null answer, which means a 404, is sent as the body "Unknown request".
            var bytes = Encoding.UTF8.GetBytes(answer ?? "Unknown request");
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private void OnDestroy()
        {
            // Closing the listener ends the accept loop: the pending accept fails in Receive, and
            // IsListening is then false.
            if (listener != null)
                listener.Close();
        }
    }
}
