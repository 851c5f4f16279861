using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web;

namespace Game.Tests
{
	// A game or platform server on this machine for one test: it records each request (path below the server's root,
	// query and form fields together, headers, the body as sent) and answers with the test's function: a status and a
	// JSON body. Its host is the root, or a path below it (prefix "platform/").
	public sealed class LocalServer : IDisposable
	{
		public sealed class Request
		{
			public string method;
			public string path;
			public NameValueCollection args;
			public NameValueCollection headers;
			public string body;
		}

		readonly HttpListener m_Listener = new HttpListener();
		readonly Func<Request, Tuple<int, string>> m_Answer;
		readonly List<Request> m_Received = new List<Request>();
		public readonly string host;

		public LocalServer(Func<Request, Tuple<int, string>> answer, string prefix = "")
		{
			m_Answer = answer;
			// A listener on port 0 gets a free port from the system; it is stopped again so the
			// HttpListener can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var root = "http://127.0.0.1:" + port + "/";
			host = root + prefix;
			// The listener takes the whole root, so requests under the prefix arrive too and keep
			// the prefix in their recorded path.
			m_Listener.Prefixes.Add(root);
			m_Listener.Start();
			m_Listener.BeginGetContext(OnContext, null);
		}

		public static Tuple<int, string> Answer(int status, string body)
		{
			return Tuple.Create(status, body);
		}

		// The requests received so far, in order (of that path, when one is named).
		public List<Request> Received(string path = null)
		{
			var result = new List<Request>();
			lock (m_Received)
			{
				foreach (var request in m_Received)
				{
					if (path == null || request.path == path)
					{
						result.Add(request);
					}
				}
			}
			return result;
		}

		void OnContext(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = m_Listener.EndGetContext(result);
				// The next accept is started before this request is handled, so requests keep
				// arriving; once Dispose closes the listener, EndGetContext throws and returning
				// ends the loop.
				m_Listener.BeginGetContext(OnContext, null);
			}
			catch (Exception)
			{
				return;
			}
			// The leading slash is dropped, so "/platform/x" is recorded as "platform/x".
			var request = new Request
			{
				method = context.Request.HttpMethod,
				path = context.Request.Url.AbsolutePath.Substring(1),
				args = HttpUtility.ParseQueryString(context.Request.Url.Query),
				headers = context.Request.Headers,
				body = new StreamReader(context.Request.InputStream).ReadToEnd()
			};
			// Form fields from the body join the query's fields; a name in both keeps both values.
			request.args.Add(HttpUtility.ParseQueryString(request.body));
			Tuple<int, string> answer;
			// The answer is made under the same lock, so the test's function runs one request at a
			// time and already finds this request in Received.
			lock (m_Received)
			{
				m_Received.Add(request);
				answer = m_Answer(request);
			}
			context.Response.StatusCode = answer.Item1;
			var bytes = System.Text.Encoding.UTF8.GetBytes(answer.Item2);
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		public void Dispose()
		{
			m_Listener.Close();
		}
	}
}
