// Stands in for the Facebook SDK for Unity: the results of its calls (IResult, ILoginResult, IGraphResult) and the user's AccessToken. With no Facebook sign-in on this machine a login result is cancelled and carries no token.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	class LoginResult : ILoginResult
	{
		public string Error
		{
			get { return null; }
		}

		public IDictionary<string, object> ResultDictionary
		{
			get { return new Dictionary<string, object> { { "cancelled", true } }; }
		}

		public string RawResult
		{
			get { return "{\"cancelled\":true}"; }
		}

		public bool Cancelled
		{
			get { return true; }
		}

		public AccessToken AccessToken
		{
			get { return null; }
		}
	}

	class GraphResult : IGraphResult
	{
		readonly string m_Error;

		public GraphResult(string error)
		{
			m_Error = error;
		}

		public string Error
		{
			get { return m_Error; }
		}

		public IDictionary<string, object> ResultDictionary
		{
			get { return new Dictionary<string, object>(); }
		}

		public string RawResult
		{
			get { return "{}"; }
		}

		public bool Cancelled
		{
			get { return false; }
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
	}
}
