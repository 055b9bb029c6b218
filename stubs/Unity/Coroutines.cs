// Stands in for Unity's coroutines (Coroutine, WaitForSeconds, ...) and WWW, run by the frames of Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waiting;
        private int frame;
        private double until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop() => done = true;

        internal void Resume()
        {
            if (done) return;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            if (Time.frameCount <= frame) return;
            switch (waiting)
            {
                // Time here is the simulated Time.now that each Host.Frame advances by a fixed
                // step, not the wall clock. The 1e-6 slack absorbs rounding from adding those
                // steps.
                case WaitForSeconds _: if (Time.now + 1e-6 < until) return; break;
                case Coroutine other: if (!other.done) return; break;
                // Blocks the frame until the request finishes, so the coroutine resumes on its
                // next frame. Unity instead keeps running frames while a WWW download is pending.
                case WWW www: www.Wait(); break;
            }
            Step();
        }

        internal void Step()
        {
            while (!done)
            {
                bool more;
                try { more = stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                waiting = stack.Peek().Current;
                if (waiting is IEnumerator nested) { stack.Push(nested); continue; }
                if (waiting is WaitForSeconds wait) until = Time.now + wait.seconds;
                frame = Time.frameCount;
                return;
            }
        }
    }

    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task<(string text, string error)> request;

        public WWW(string url)
        {
            request = Get(url);
        }

        private static async Task<(string, string)> Get(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return response.IsSuccessStatusCode ? (body, null) : (body, (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e) { return ("", e.GetBaseException().Message); }
        }

        internal void Wait() => request.Wait();
        public void Dispose() { } // the response is released when the request ends; nothing else is held
        private bool isDone => request.IsCompleted;
        public string error => isDone ? request.Result.error : null;
        public string text => isDone ? request.Result.text : "";
    }
}
