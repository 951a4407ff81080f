// Stand-in for the BraleTo SPLM2010 licensing library (BraleTo.SPLM2010.LicenseExtensions).
// The real library cannot be had; this stand-in never verifies a licence.

namespace BraleTo.SPLM2010.LicenseExtensions
{
    /// <summary>
    /// The licence status of a product.
    /// </summary>
    public enum ProductStatus
    {
        /// <summary>
        /// The licence could not be verified. The only status this stand-in answers.
        /// </summary>
        NotVerified = 0,

        /// <summary>
        /// A valid licence.
        /// </summary>
        Valid = 1,

        /// <summary>
        /// A trial licence.
        /// </summary>
        Trial = 2,

        /// <summary>
        /// The free edition.
        /// </summary>
        FreeEdition = 3,

        /// <summary>
        /// A purchased licence.
        /// </summary>
        Licensed = 4
    }
}
