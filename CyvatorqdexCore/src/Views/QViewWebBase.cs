/*
 * Shows a web model's URL in a native web control supplied by subclasses. A URL change only sets
 * NeedsUpdate. UpdateNativeView then passes the URL to SetUrl and reapplies background and border
 * styling when StyleNeedsUpdate is set, all under the model's read lock. Subclasses can detect
 * embed-style YouTube URLs and wrap them in a generated HTML page that hosts the video in an
 * iframe.
 */
using System;
using System.Net;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewWebBase : QView, IQViewWeb
	{
		protected const string entityName = "Web";
		private IQWeb webModel;

		protected abstract void SetUrl(string url);
		protected abstract void ApplyBackgroundColor(QColor color);
		protected abstract void ApplyBorder(QColor color, float thickness);
		//-----------------------------------------------------------------------
		protected QViewWebBase(Cyvator.qdex.Core.Bindings.IQWeb model)
			:base(model)
		{
			webModel = model;
			OnUrlChanged = null;
		}
		
		
		
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<string> OnUrlChanged;
		//-----------------------------------------------------------------------
		public void UrlChanged(string url)
		{
			NeedsUpdate = true;
		}
		
		//-----------------------------------------------------------------------
		public string Url
		{
			get => throw new NotSupportedException("The Url property of the Web view is not supported.");
		}
		
		//-----------------------------------------------------------------------
		public override void UpdateNativeView()
		{
			webModel.AcquireReadLock();
			try 
			{
				// SetUrl runs on every update, while styling is applied only when the style has
				// changed.
				SetUrl(webModel.Url);
				if (StyleNeedsUpdate)
					ApplyStyle();
			}
			finally
			{
				webModel.ReleaseReadLock();
			}
		}
		
		//-----------------------------------------------------------------------
		public override void ApplyStyle()
		{
			// Defaults used when the style has no entry: a white background, and a light gray
			// border with thickness 0.
			ApplyBackgroundColor(Style.GetStyle<QColor>(QStyleKey.BackgroundColor, QColor.White));
			ApplyBorder(Style.GetStyle<QColor>(QStyleKey.BorderColor, QColor.LightGray), 
			            Style.GetStyle<float>(QStyleKey.BorderThickness, 0));
		}
		
		protected string CreateYouTubeHtmlPage(string url)
		{
			// The url must be non-null. Playback starts on load only when the url contains
			// autoplay=1, and that query text also stays in the iframe src.
			bool autoPlay = url.Contains("autoplay=1");
			
			// The url is HTML-encoded before it goes into the src attribute. The iframe API script
			// turns the iframe into a YT.Player, and when autoplay was requested, initialize
			// starts the video once the player is ready.
			return @"
				<!DOCTYPE html>
				<html lang=""en"">
					<head>
						<meta name=""viewport"" content=""initial-scale=1.0;""/>
						<script src=""https://www.youtube.com/iframe_api""></script>
						<script type=""text/javascript"">
							var player;

							function onYouTubeIframeAPIReady() {
							    player = new YT.Player('video-placeholder', {
							        videoId: '',
							        playerVars: {
							        },
							        events: {
							            onReady: initialize
							        }
							    });
							}			

							function initialize(event){ 
								" + (autoPlay? "event.target.playVideo();" : string.Empty) + @"
							}
						</script>
						<style type=""text/css"">
							body {
								background-color: black;
								color: white;
								border: 0;
								margin: 0;
							}
							.yt-video {
								height: 0;
								padding-top: 0;	
								padding-bottom: 56.26%; /* value is: videoHeight/videoWidth */
								margin-top: 9.5%; /* force bars along the top to help vertically center the content */
								margin-bottom: 10.5%; /* force bars along the bottom to help vertically center the content */
								position: relative;
								overflow: hidden;
							}
							.yt-video embed, .yt-video iframe, .yt-video object, .yt-video video 
							{
								/* -0.5% and 101% values prevent the thin black borders from appearing */
								top: -0.5%;
								left: -0.5%;
								width: 101%;
								height: 101%;
								position: absolute;
							}
						</style>
					</head>
				<body>
					<div class=""yt-video"">
						<iframe id=""video-placeholder"" width=""640"" height=""480"" 
							src=""" + WebUtility.HtmlEncode(url) + @""" 
							frameborder=""0""></iframe>
					</div>
				</body>
				</html>			
			";
		}
		
		//-----------------------------------------------------------------------
		protected bool IsEmbeddedYouTubeUrl(string url)
		{
			// A null url is never treated as an embed URL; otherwise any url containing
			// youtube.com/embed anywhere counts, with or without a scheme in front.
			return url != null && url.Contains("youtube.com/embed");
		}
	}
}
