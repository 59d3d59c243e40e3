/*
 * Shows a web page inside a modal fragment, with JavaScript and zoom enabled. Requests carry app
 * headers from a shared static dictionary; Authorization is added when the account is logged in
 * and is stripped on links that leave the first page's scheme, host and port. Link clicks are
 * loaded by the view client itself so that headers are attached. After each page on that origin
 * finishes loading, a logged-in session writes its token into the page's sessionStorage. Otherwise
 * the page's stored token is read back, saved and the activity closed. OnKeyDown must be called by
 * the host for back navigation to step through web history.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Runtime;
using Java.Lang;
using Android.Graphics;
using Android.App;
using Android.Support.V4.App;
using Java.Interop;
using Android.Support.V7.App;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Communications;

namespace Cyvator.qdex.Play.Droid.Views
{
	public class QWebModalFragment : QModalFragment
	{
		private static readonly string ARG_KEY_STRING_URL = "arg_key_string_url";

		/// <summary>
		/// Static and shared by all instances, and rewritten on every InitializeWebView, so the
		/// most recently initialised fragment decides the Authorization header for all of them.
		/// </summary>
		private static Dictionary<string, string> headers = new Dictionary<string, string>();

		WebView webView;

		QWebChromeClient webChromeClient;
		QWebViewClient webViewClient;

		#region Interface

		public static QWebModalFragment Instance(string Url)
		{
			QWebModalFragment newInstance = new QWebModalFragment();

			Bundle argsBundle = new Bundle();
			argsBundle.PutString(ARG_KEY_STRING_URL, Url);
			newInstance.Arguments = argsBundle;

			return newInstance;
		}

		public QWebModalFragment()
		{
		}

		/// <summary>
		/// Runs once, before the type's first use; the version comes from the executing assembly.
		/// </summary>
		static QWebModalFragment()
		{
			headers["X-Cyvator-Application"] = "qdex Play";
			headers["X-Cyvator-Version"] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		#endregion

		/// <summary>
		/// The WebView is built only once per fragment instance, so a recreated view returns the
		/// same WebView with its page already loaded.
		/// </summary>
		public override View OnCreateView(LayoutInflater Inflater, ViewGroup Container, Bundle SavedInstanceState)
		{
			if (webView == null)
			{
				InitializeWebView(Container);
			}

			webView.Settings.DisplayZoomControls = false;

			return webView;
		}

		/// <summary>
		/// Both clients are created together with the WebView, so a non-null webView means they
		/// exist too.
		/// </summary>
		public override void OnDestroy()
		{
			if (webView != null)
			{
				webChromeClient.Dispose();
				webChromeClient = null;

				webViewClient.Dispose();
				webViewClient = null;

				webView.Dispose();
				webView = null;
			}

			base.OnDestroy();
		}
		
		/// <summary>
		/// Not an override; the host has to forward key presses. It returns true when Back was used
		/// to go back in web history, and false to let the host handle the key.
		/// </summary>
		public bool OnKeyDown(Keycode KeyCode)
		{
			if (KeyCode == Keycode.Back && webView != null)
			{
				if (webView.CanGoBack())
				{
					webView.GoBack();
					return true;
				}
			}

			return false;
		}

		private void InitializeWebView(ViewGroup Container)
		{
			webView = new WebView(Container.Context);

			webView.Settings.JavaScriptEnabled = true;
			webView.Settings.SetPluginState(WebSettings.PluginState.On);

			if ((int)Android.OS.Build.VERSION.SdkInt >= 3)
			{
				webView.Settings.BuiltInZoomControls = true;
			}

			webView.Settings.LoadWithOverviewMode = true;
			webView.Settings.UseWideViewPort = true;

			webChromeClient = new QWebChromeClient(this.Activity);
			webViewClient = new QWebViewClient(this.Activity);
			// The first URL defines the origin that IsOrigin compares later pages against.
			webViewClient.OriginUrl = this.GetUrl();

			webView.SetWebChromeClient(webChromeClient);
			webView.SetWebViewClient(webViewClient);

			// The header is decided from the login status at load time.
			if (QContext.AccountManager.LoginStatus == QAccountLoginStatus.LoggedIn)
			{
				QWebModalFragment.headers["Authorization"] = QHttpEnvironment.HttpHeaderAuthorizationValue;
			}
			else
			{
				QWebModalFragment.headers.Remove("Authorization");
			}

			webView.LoadUrl(this.GetUrl(), QWebModalFragment.headers);
		}

		private string GetUrl()
		{
			return this.Arguments.GetString(QWebModalFragment.ARG_KEY_STRING_URL);
		}

		/// <summary>
		/// Web chrome client.
		/// </summary>
		class QWebChromeClient : WebChromeClient
		{
			private FragmentActivity containingActivity;

			/// <summary>
			/// Used by the Xamarin runtime when it has to wrap an existing Java peer.
			/// </summary>
			public QWebChromeClient(IntPtr handle, JniHandleOwnership transfer)
				: base(handle, transfer)
			{

			}

			public QWebChromeClient(FragmentActivity Activity)
			{
				this.containingActivity = Activity;
			}

			/// <summary>
			/// AppCompat activities show the title through the support action bar, and other
			/// activities through Activity.Title.
			/// </summary>
			public override void OnReceivedTitle(WebView View, string Title)
			{
				if (this.containingActivity != null)
				{
					AppCompatActivity appActivity = this.containingActivity as AppCompatActivity;

					if (appActivity == null)
					{
						this.containingActivity.Title = Title;
					}
					else
					{
						appActivity.SupportActionBar.Title = Title;
					}
				}
			}

			/// <summary>
			/// Drops the activity reference before the base dispose, so the client no longer holds
			/// on to the activity.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				this.containingActivity = null;

				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Web view client.
		/// </summary>
		class QWebViewClient : WebViewClient, IValueCallback
		{
			private Activity containingActivity;

			public QWebViewClient(IntPtr handle, JniHandleOwnership transfer)
				: base(handle, transfer)
			{

			}

			public QWebViewClient(Activity Activity)
			{
				this.containingActivity = Activity;
			}

			public string OriginUrl { get; set; }

			/// <summary>
			/// Compares only scheme and host (ignoring case) and port; path and query do not
			/// matter. A URL that is not absolute, or a null OriginUrl, counts as foreign. Uri.Port
			/// fills in the scheme's default, so an explicit default port matches an implied one.
			/// </summary>
			private bool IsOrigin(string Url)
			{
				System.Uri origin;
				System.Uri target;

				return System.Uri.TryCreate(this.OriginUrl, System.UriKind.Absolute, out origin)
					&& System.Uri.TryCreate(Url, System.UriKind.Absolute, out target)
					&& string.Equals(origin.Scheme, target.Scheme, System.StringComparison.OrdinalIgnoreCase)
					&& string.Equals(origin.Host, target.Host, System.StringComparison.OrdinalIgnoreCase)
					&& origin.Port == target.Port;
			}

			public override void OnReceivedError(WebView View, [GeneratedEnum] ClientError ErrorCode, string Description, string FailingUrl)
			{
				QLog.Write(this, "Failed to load the url: '" + FailingUrl + "' due to the following reason: " + Description + " (Error Code: " + ErrorCode.ToString() + ").", QLogLevel.Error);

				base.OnReceivedError(View, ErrorCode, Description, FailingUrl);
			}

			/// <summary>
			/// The window title is updated for every page, but the token exchange runs only for
			/// pages on the origin.
			/// </summary>
			public override void OnPageFinished(WebView View, string Url)
			{
				if (this.containingActivity != null)
				{
					this.containingActivity.Window.SetTitle(View.Title);
				}

				base.OnPageFinished(View, Url);

				if (!this.IsOrigin(Url))
				{
					return;
				}

				// The old entry is removed before the serialized token response is written under
				// the same key.
				if (QContext.AccountManager.LoginStatus == QAccountLoginStatus.LoggedIn)
				{
					string json = Newtonsoft.Json.JsonConvert.SerializeObject(QContext.AccountManager.TokenEndpointResponse);
					View.EvaluateJavascript(string.Format("sessionStorage.removeItem('qdexTokenKey'); sessionStorage.setItem('qdexTokenKey', JSON.stringify({0}));", json), null);
				}
				else
				{
					// This object is passed as the callback, so the result of the script's last
					// expression arrives in OnReceiveValue.
					View.EvaluateJavascript("var data = sessionStorage.getItem('qdexTokenKey');" +
						"JSON.parse(data);", this);
				}
			}

			/// <summary>
			/// Receives the script result as JSON text. An empty storage entry parses to null,
			/// which deserializes to no object, so nothing is stored. Parse failures are swallowed
			/// and leave the page open.
			/// </summary>
			public void OnReceiveValue(Java.Lang.Object result)
			{
				string jsonValue = result?.ToString();

				if (!string.IsNullOrEmpty(jsonValue))
				{
					try
					{
						QAccessTokenResponseModel tokenResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<QAccessTokenResponseModel>(jsonValue);

						if (tokenResponse != null)
						{
							// Save the token and return to the application.
							QContext.AccountManager.StoreToken(tokenResponse);
							this.containingActivity.Finish();
						}
					}
					catch (System.Exception)
					{
						// Could not parse json object.
					}
				}
			}

			/// <summary>
			/// Returning true stops the WebView from loading the URL on its own; it is loaded here
			/// instead so that headers can be attached.
			/// </summary>
			public override bool ShouldOverrideUrlLoading(WebView View, string Url)
			{
				if (this.IsOrigin(Url))
				{
					View.LoadUrl(Url, QWebModalFragment.headers);
				}
				else
				{
					// A copy is used so that removing Authorization does not take it out of the
					// shared dictionary for later loads on the origin.
					Dictionary<string, string> otherHeaders = new Dictionary<string, string>(QWebModalFragment.headers);
					otherHeaders.Remove("Authorization");
					View.LoadUrl(Url, otherHeaders);
				}
				return true;
			}

			/// <summary>
			/// Drops the activity reference before the base dispose, as the chrome client does.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				this.containingActivity = null;

				base.Dispose(disposing);
			}
		}
	}
}
