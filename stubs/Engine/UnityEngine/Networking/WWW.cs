// Stand-in for the Unity engine: UnityEngine.WWW and WWWForm over real HTTP. The request runs in the background;
// its result is taken in at the start of a frame, so the frame loop never blocks and runs repeat in order. Requests to
// one host go out one after another, in the order the game makes them, as over one connection: two saves sent in the
// same frame reach the server in that order.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable, EngineLoop.IPending
	{
		static readonly HttpClient sClient = new HttpClient();
		static readonly Dictionary<string, Task> sLastToHost = new Dictionary<string, Task>();

		readonly string m_Url;
		readonly Task<HttpResponseMessage> m_Task;
		bool m_IsDone;
		string m_Error;
		byte[] m_Bytes = new byte[0];
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			var message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				message.Content = new ByteArrayContent(postData);
				message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (var header in headers)
				{
					if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && message.Content != null)
					{
						message.Content.Headers.Remove(header.Key);
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
					else
					{
						message.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			try
			{
				string host = message.RequestUri.Authority;
				lock (sLastToHost)
				{
					Task last;
					m_Task = sLastToHost.TryGetValue(host, out last)
						? last.ContinueWith(_ => sClient.SendAsync(message)).Unwrap()
						: sClient.SendAsync(message);
					sLastToHost[host] = m_Task;
				}
			}
			catch (Exception e)
			{
				m_Task = Task.FromException<HttpResponseMessage>(e);
			}
			EngineLoop.AddPending(this);
		}

		bool EngineLoop.IPending.Poll()
		{
			if (!m_Task.IsCompleted)
			{
				return false;
			}
			if (m_Task.IsFaulted || m_Task.IsCanceled)
			{
				var e = m_Task.Exception == null ? null : m_Task.Exception.GetBaseException();
				m_Error = e == null ? "Request cancelled" : "Cannot connect to destination host: " + e.Message;
			}
			else
			{
				var response = m_Task.Result;
				m_Bytes = response.Content.ReadAsByteArrayAsync().Result;
				m_ResponseHeaders["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
				foreach (var header in response.Headers)
				{
					m_ResponseHeaders[header.Key] = string.Join(", ", header.Value);
				}
				foreach (var header in response.Content.Headers)
				{
					m_ResponseHeaders[header.Key] = string.Join(", ", header.Value);
				}
				if ((int)response.StatusCode >= 400)
				{
					m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			m_IsDone = true;
			return true;
		}

		public override bool keepWaiting
		{
			get { return !m_IsDone; }
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public string url
		{
			get { return m_Url; }
		}

		public string error
		{
			get { return m_Error; }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(m_Bytes); }
		}

		public int bytesDownloaded
		{
			get { return m_Bytes.Length; }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_ResponseHeaders; }
		}

		/// <summary>
		/// Does nothing in this stub, so the request still runs to the end and reaches the server;
		/// Unity aborts an unfinished download on Dispose.
		/// </summary>
		public void Dispose()
		{
		}

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		public static string UnEscapeURL(string s)
		{
			return Uri.UnescapeDataString(s.Replace("+", " "));
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();
		readonly List<string> m_FileNames = new List<string>();
		readonly List<string> m_Types = new List<string>();
		readonly string m_Boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N");
		bool m_Multipart;

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? "")));
			m_FileNames.Add(null);
			m_Types.Add(null);
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents));
			m_FileNames.Add(fileName ?? fieldName + ".dat");
			m_Types.Add(mimeType ?? "application/octet-stream");
			m_Multipart = true;
		}

		public Dictionary<string, string> headers
		{
			get
			{
				var result = new Dictionary<string, string>();
				result["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
				return result;
			}
		}

		public byte[] data
		{
			get
			{
				var sb = new List<byte>();
				if (!m_Multipart)
				{
					for (int i = 0; i < m_Fields.Count; i++)
					{
						var part = (i > 0 ? "&" : "") + WWW.EscapeURL(m_Fields[i].Key) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_Fields[i].Value));
						sb.AddRange(Encoding.UTF8.GetBytes(part));
					}
					return sb.ToArray();
				}
				for (int i = 0; i < m_Fields.Count; i++)
				{
					var head = "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + m_Fields[i].Key + "\"";
					if (m_FileNames[i] != null)
					{
						head += "; filename=\"" + m_FileNames[i] + "\"\r\nContent-Type: " + m_Types[i];
					}
					else
					{
						head += "\r\nContent-Type: text/plain; charset=\"utf-8\"";
					}
					sb.AddRange(Encoding.UTF8.GetBytes(head + "\r\n\r\n"));
					sb.AddRange(m_Fields[i].Value);
					sb.AddRange(Encoding.UTF8.GetBytes("\r\n"));
				}
				sb.AddRange(Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n"));
				return sb.ToArray();
			}
		}
	}
}
