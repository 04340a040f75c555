using System;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public partial class SxWeb
    {
        /// <summary>
        /// Determines whether the specified web is the same web as the current one (same URL, case-insensitive).
        /// </summary>
        /// <param name="other">The web to compare with.</param>
        /// <returns><c>true</c> if both describe the same web; otherwise, <c>false</c>.</returns>
        public bool Equals(SxWeb other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.GetUrl(), other.GetUrl(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a hash code built from the URL of the web.
        /// </summary>
        public override int GetHashCode()
        {
            string url = this.GetUrl();
            return url == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(url);
        }

        private string GetUrl()
        {
            return this.Info != null ? this.Info.Url : null;
        }
    }
}
