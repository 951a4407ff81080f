// Stand-in for the BraleTo SPLM2010 licensing library (BraleTo.SPLM2010.LicenseExtensions).
// The real library cannot be had; this stand-in never verifies a licence.

namespace BraleTo.SPLM2010.LicenseExtensions
{
    /// <summary>
    /// Marks a component (a web part) whose use is subject to a product licence.
    /// </summary>
    public interface ILicensable
    {
    }
}
