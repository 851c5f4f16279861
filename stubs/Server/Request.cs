// Stand-in for the game server: a request as the handlers read it (query and form parameters, x[] lists, x[k] maps,
// multipart files, the bearer token or access_token, and who signed in with it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;

namespace Stubs.Server
{
	public sealed class UploadedFile
	{
		public string name;
		public string fileName;
		public string contentType;
		public byte[] data;

		public string Text
		{
			get { return Encoding.UTF8.GetString(data); }
		}
	}

	public sealed class Request
	{
		readonly Dictionary<string, List<string>> _params = new Dictionary<string, List<string>>();
		readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string Method { get; internal set; }
		public string Path { get; internal set; }
		public ServerHost Host { get; internal set; }
		public byte[] Body { get; internal set; }
		public string Token { get; internal set; }
		public Identity Identity { get; internal set; }
		public PlayerState Player { get; internal set; }
		public GameServer Server { get; internal set; }
		public readonly Dictionary<string, string> PathParams = new Dictionary<string, string>();
		public readonly Dictionary<string, UploadedFile> Files = new Dictionary<string, UploadedFile>();

		public ServerClock Clock
		{
			get { return Server.Clock; }
		}

		public Request(string method, string path, ServerHost host)
		{
			Method = method;
			Path = path;
			Host = host;
			Body = new byte[0];
		}

		public bool Has(string name)
		{
			return _params.ContainsKey(name) || PathParams.ContainsKey(name);
		}

		public string Get(string name, string fallback = null)
		{
			string value;
			if (PathParams.TryGetValue(name, out value))
			{
				return value;
			}
			List<string> values;
			return _params.TryGetValue(name, out values) && values.Count > 0 ? values[values.Count - 1] : fallback;
		}

		public int Int(string name, int fallback = 0)
		{
			return (int)Long(name, fallback);
		}

		public long Long(string name, long fallback = 0)
		{
			double value;
			return double.TryParse(Get(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (long)value : fallback;
		}

		public double Double(string name, double fallback = 0)
		{
			double value;
			return double.TryParse(Get(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		public bool Bool(string name, bool fallback = false)
		{
			var value = Get(name);
			if (value == null)
			{
				return fallback;
			}
			value = value.ToLowerInvariant();
			return value == "true" || value == "1" || value == "yes";
		}

		// x[]=a&x[]=b (or x=a&x=b, or one x=a,b) as a list.
		public List<string> List(string name)
		{
			var result = new List<string>();
			List<string> values;
			if (_params.TryGetValue(name + "[]", out values))
			{
				result.AddRange(values);
			}
			else if (_params.TryGetValue(name, out values))
			{
				foreach (var value in values)
				{
					result.AddRange(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
				}
			}
			return result;
		}

		public List<long> Longs(string name)
		{
			var result = new List<long>();
			foreach (var value in List(name))
			{
				long id;
				if (long.TryParse(value.Trim(), out id))
				{
					result.Add(id);
				}
			}
			return result;
		}

		// x[k]=v as a map k -> v.
		public Dictionary<string, string> Map(string name)
		{
			var result = new Dictionary<string, string>();
			var prefix = name + "[";
			foreach (var pair in _params)
			{
				if (pair.Key.StartsWith(prefix, StringComparison.Ordinal) && pair.Key.EndsWith("]", StringComparison.Ordinal) && pair.Key.Length > prefix.Length + 1)
				{
					result[pair.Key.Substring(prefix.Length, pair.Key.Length - prefix.Length - 1)] = pair.Value[pair.Value.Count - 1];
				}
			}
			return result;
		}

		public IEnumerable<string> Names
		{
			get { return _params.Keys; }
		}

		public string Header(string name)
		{
			string value;
			return _headers.TryGetValue(name, out value) ? value : null;
		}

		public string Text
		{
			get { return Encoding.UTF8.GetString(Body); }
		}

		public UploadedFile File(string name)
		{
			UploadedFile file;
			return Files.TryGetValue(name, out file) ? file : null;
		}

		public void Add(string name, string value)
		{
			List<string> values;
			if (!_params.TryGetValue(name, out values))
			{
				values = new List<string>();
				_params[name] = values;
			}
			values.Add(value);
		}

		internal void SetHeader(string name, string value)
		{
			_headers[name] = value;
		}

		public void AddQuery(string query)
		{
			if (string.IsNullOrEmpty(query))
			{
				return;
			}
			foreach (var part in query.TrimStart('?').Split('&'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				int eq = part.IndexOf('=');
				var key = eq < 0 ? part : part.Substring(0, eq);
				var value = eq < 0 ? "" : part.Substring(eq + 1);
				Add(WebUtility.UrlDecode(key), WebUtility.UrlDecode(value));
			}
		}

		// Reads a POST body: a urlencoded form, a multipart form (fields and files), or JSON kept as the body.
		internal void ReadBody(string contentType)
		{
			if (Body.Length == 0 || contentType == null)
			{
				return;
			}
			if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
			{
				ReadMultipart(contentType);
			}
			else if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
			{
				AddQuery(Encoding.UTF8.GetString(Body).Trim());
			}
		}

		void ReadMultipart(string contentType)
		{
			int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (at < 0)
			{
				return;
			}
			var boundary = contentType.Substring(at + 9).Trim().Trim('"');
			int semi = boundary.IndexOf(';');
			if (semi >= 0)
			{
				boundary = boundary.Substring(0, semi).Trim('"');
			}
			var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			int pos = IndexOf(Body, delimiter, 0);
			while (pos >= 0)
			{
				int start = pos + delimiter.Length;
				if (start + 2 <= Body.Length && Body[start] == '-' && Body[start + 1] == '-')
				{
					break;
				}
				start += 2;
				int next = IndexOf(Body, delimiter, start);
				if (next < 0)
				{
					break;
				}
				int headEnd = IndexOf(Body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				if (headEnd < 0 || headEnd > next)
				{
					break;
				}
				var head = Encoding.UTF8.GetString(Body, start, headEnd - start);
				int dataStart = headEnd + 4;
				int dataEnd = next - 2;
				var data = new byte[Math.Max(0, dataEnd - dataStart)];
				System.Array.Copy(Body, dataStart, data, 0, data.Length);
				ReadPart(head, data);
				pos = next;
			}
		}

		void ReadPart(string head, byte[] data)
		{
			string name = null;
			string fileName = null;
			string type = null;
			foreach (var line in head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
				{
					name = Attribute(line, "name");
					fileName = Attribute(line, "filename");
				}
				else if (line.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase))
				{
					type = line.Substring(line.IndexOf(':') + 1).Trim();
				}
			}
			if (name == null)
			{
				return;
			}
			if (fileName != null)
			{
				Files[name] = new UploadedFile { name = name, fileName = fileName, contentType = type, data = data };
			}
			else
			{
				Add(name, Encoding.UTF8.GetString(data));
			}
		}

		static string Attribute(string line, string attribute)
		{
			var key = " " + attribute + "=\"";
			int at = line.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			if (at < 0)
			{
				key = ";" + attribute + "=\"";
				at = line.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			}
			if (at < 0)
			{
				return null;
			}
			int start = at + key.Length;
			int end = line.IndexOf('"', start);
			return end < 0 ? null : line.Substring(start, end - start);
		}

		static int IndexOf(byte[] haystack, byte[] needle, int from)
		{
			for (int i = from; i <= haystack.Length - needle.Length; i++)
			{
				int j = 0;
				while (j < needle.Length && haystack[i + j] == needle[j])
				{
					j++;
				}
				if (j == needle.Length)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
