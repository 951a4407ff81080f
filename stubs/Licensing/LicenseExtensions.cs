// Stand-in for the BraleTo SPLM2010 licensing library (BraleTo.SPLM2010.LicenseExtensions).
// The real library cannot be had; this stand-in never verifies a licence: no key, setting,
// date or class makes it answer anything but ProductStatus.NotVerified.

namespace BraleTo.SPLM2010.LicenseExtensions
{
    /// <summary>
    /// Licence checks for <see cref="ILicensable"/> components.
    /// </summary>
    public static class LicenseExtensions
    {
        /// <summary>
        /// Gets the licence status of the component. Always <see cref="ProductStatus.NotVerified"/>.
        /// </summary>
        /// <param name="licensable">The licensed component.</param>
        /// <returns><see cref="ProductStatus.NotVerified"/>.</returns>
        public static ProductStatus GetProductStatus(this ILicensable licensable)
        {
            return ProductStatus.NotVerified;
        }

        /// <summary>
        /// Gets the HTML that tells the user the licence status of the component.
        /// </summary>
        /// <param name="licensable">The licensed component.</param>
        /// <returns>HTML saying that the licence could not be verified.</returns>
        public static string GenerateStatusHtml(this ILicensable licensable)
        {
            return "<div class=\"ms-error\">The product licence could not be verified.</div>";
        }
    }
}
