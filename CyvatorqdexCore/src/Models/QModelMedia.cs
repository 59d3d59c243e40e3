/*
 * Base class for media models that keeps a base URI and resolves other addresses against it.
 */
namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines non-plain-text multi-format media (e.g. images, sound, video)
    /// </summary>
    /// <seealso cref="IQModel"/>
    public class QModelMedia : QModel
    {
        private string uri;

        public QModelMedia(IQModel parent, string uri)
            : base(parent)
        {
            this.uri = uri;
        }

        public QModelMedia()
        {
        }

        protected string GetAbsoluteUri(string url)
        {
            string absoluteUri = url;
            // The url comes back unchanged when there is no base or the url is blank. Otherwise
            // "img/a.png" against a base ending in "/docs/p" gives "/docs/img/a.png", and an
            // absolute url replaces the base entirely.
            if (uri != null && !string.IsNullOrWhiteSpace(url))
            {
                var relative = new System.Uri(new System.Uri(this.uri), url);
                absoluteUri = relative.AbsoluteUri;
            }
            return absoluteUri;
        }
    }
}
