// Stands in for Xamarin.Auth (plain, not the OAuth flow): Account; OAuth2Authenticator, whose UI, once shown (StartActivity of
// GetUI's intent), signs in the host user (RALREREL_AUTH_USER, else "host-user"; HostUser = null signs in nobody) on the main loop;
// OAuth2Request records and prints what is sent and answers 200 OK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Stubs.Host;

namespace Xamarin.Auth
{
	public class Account
	{
		public Account() { }

		public Account(string username, IDictionary<string, string> properties)
		{
			Username = username;
			foreach (var kv in properties) Properties[kv.Key] = kv.Value;
		}

		public string Username { get; set; }
		public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
	}

	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
		public Account Account { get; }
		public bool IsAuthenticated => Account != null;
	}

	public class AuthenticatorErrorEventArgs : EventArgs
	{
		public AuthenticatorErrorEventArgs(string message) { Message = message; }
		public string Message { get; }
	}

	public class OAuth2Authenticator
	{
		const string StateKey = "StateKey";
		static readonly Dictionary<string, OAuth2Authenticator> Pending = new Dictionary<string, OAuth2Authenticator>();

		public static string HostUser { get; set; } = Environment.GetEnvironmentVariable("RALREREL_AUTH_USER") ?? "host-user";
		// The authenticator whose UI was shown last, for a host that answers it itself.
		public static OAuth2Authenticator Shown { get; private set; }

		readonly Uri _authorizeUrl;

		/// <summary>
		/// clientId, scope and redirectUrl are dropped here, unlike Xamarin.Auth, which uses them
		/// to build the authorize request and to catch the redirect.
		/// </summary>
		public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl) { _authorizeUrl = authorizeUrl; }

		public bool AllowCancel { get; set; }
		public string Title { get; set; }

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
		public event EventHandler<AuthenticatorErrorEventArgs> Error;

		public Intent GetUI(Context context)
		{
			var key = Guid.NewGuid().ToString("N");
			Pending[key] = this;
			return new Intent("xamarin.auth.action.AUTHENTICATE", Android.Net.Uri.Parse(_authorizeUrl.ToString())).PutExtra(StateKey, key);
		}

		internal static void Show(Intent intent)
		{
			var key = intent.GetStringExtra(StateKey);
			if (key == null || !Pending.Remove(key, out var authenticator)) return;
			Shown = authenticator;
			var user = HostUser;
			if (user != null)
				MainLoop.Current.Post(() => authenticator.OnSucceeded(new Account(user, new Dictionary<string, string> { ["access_token"] = "host-token-" + key })));
		}

		public void OnSucceeded(Account account)
		{
			Recorder.Print("signed in as " + account.Username);
			Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
		}

		public void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));

		public void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
	}

	public class Response
	{
		public Response(HttpStatusCode statusCode) { StatusCode = statusCode; }
		public HttpStatusCode StatusCode { get; }
	}

	public class OAuth2Request
	{
		public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
		{
			Method = method;
			Url = url;
			Parameters = parameters;
			Account = account;
		}

		public string Method { get; }
		public Uri Url { get; }
		public IDictionary<string, string> Parameters { get; }
		public Account Account { get; }

		/// <summary>
		/// Nothing is sent here, unlike Xamarin.Auth, which makes the HTTP request; the reply is a
		/// bare 200 OK with no body to read.
		/// </summary>
		public Task<Response> GetResponseAsync()
		{
			Recorder.OAuthRequests.Add(this);
			Recorder.Print($"{Method} {Url} as {Account?.Username}: {string.Join("&", Parameters.Select(p => p.Key + "=" + p.Value))}");
			return Task.FromResult(new Response(HttpStatusCode.OK));
		}
	}
}
