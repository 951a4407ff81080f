/*
 * Holds a product status record (an error flag, a verified time, a license verified time and a
 * message), turns it into one dollar-delimited string and back, and keeps that string in the
 * current web's property bag. StoreProductStatus serializes with ToString, passes the text through
 * Cryptography.Encrypt and writes it under Constants.PropertyBagLicenseInfoKey through a site
 * opened with a system token. ReadProductStatus reads the same key, runs Cryptography.Decrypt and
 * hands the text to the parsing constructor. A round trip works only while ToString and that
 * constructor agree on field order and delimiter.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using System.Globalization;
using BraleTo.SharePoint.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;

namespace BraleTo.SharePoint.PeopleDirectory.Common {
    [Serializable]
    public class ProductStatusInformation {
        /// <summary>
        /// Separates the fields in ToString and in the parsing constructor; Split treats each
        /// character of this string as a separator, here just '$'.
        /// </summary>
        private const string DELIMITER = "$";

        /// <summary>
        /// The parsing constructor reads a string only when splitting it yields exactly this many
        /// parts.
        /// </summary>
        private const int FIELDCOUNT = 4;

        private string _strErrorMessage;

        private bool _boolError;

        private DateTime _dateTime;

        private DateTime _licenseLastVerifiedTime;

        public ProductStatusInformation() {
        }


        public ProductStatusInformation(string FieldValues) {

            // A null or empty string, or one that does not split into exactly FIELDCOUNT parts,
            // leaves every field at its default: false, DateTime.MinValue and a null message. For
            // example, a message containing '$' splits into five parts and nothing is read.
            if (!string.IsNullOrEmpty(FieldValues)) {

                string[] arrFields = FieldValues.Split(DELIMITER.ToCharArray());

                if (arrFields.Length == FIELDCOUNT) {
                    // Parts are read in the order ToString writes them: flag, verified time,
                    // license verified time, message. A part that fails to parse is traced and
                    // raises ArgumentException, which reaches callers such as ReadProductStatus.
                    if (!Boolean.TryParse(arrFields[0], out _boolError)) {
                        TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.High, "Could not convert isError.", GetType());
                        throw new ArgumentException();
                    }

                    if (!DateTime.TryParse(arrFields[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out _dateTime)) {
                        TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.High, "Could not convert verified time.", GetType());
                        throw new ArgumentException();
                    }

                    if (!DateTime.TryParse(arrFields[2], CultureInfo.InvariantCulture, DateTimeStyles.None, out _licenseLastVerifiedTime)) {
                        TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.High, "Could not convert last license verified time.", GetType());
                        throw new ArgumentException();
                    }

                    // With the length fixed at FIELDCOUNT this appends only the fourth part;
                    // appending an empty part to the null field gives "", so "False$a$b$" reads
                    // back with ErrorMessage equal to "".
                    for (int i = 3; i < arrFields.Length; i++) {
                        _strErrorMessage += arrFields[i];
                    }
                }
            }
        }

        public string ErrorMessage {
            get { return _strErrorMessage; }
            set { _strErrorMessage = value; }
        }

        public DateTime VerifiedTime {
            get { return _dateTime; }
            set { _dateTime = value; }
        }

        public bool Error {
            get { return _boolError; }
            set { _boolError = value; }
        }

        public DateTime LicenseLastVerifiedTime {
            get { return _licenseLastVerifiedTime; }
            set { _licenseLastVerifiedTime = value; }
        }

        public override string ToString() {
            StringBuilder strData = new StringBuilder();
            // Flag and dates use the invariant culture so the invariant-culture TryParse calls in
            // the constructor can read them back; a null message adds nothing and leaves a
            // trailing '$'.
            strData.Append(_boolError.ToString(CultureInfo.InvariantCulture))
                   .Append(DELIMITER).Append(_dateTime.ToString(CultureInfo.InvariantCulture))
                   .Append(DELIMITER).Append(_licenseLastVerifiedTime.ToString(CultureInfo.InvariantCulture))
                   .Append(DELIMITER).Append(_strErrorMessage);
            return strData.ToString();
        }


        #region Store and Retrieve license information

        /// <summary>
        /// Stores the product status in the site properties.
        /// </summary>
        /// <param name="value">ProductStatus information to be stored into the sites properties.</param>
        [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.Demand, Impersonate = true)]
        internal static void StoreProductStatus(ProductStatusInformation value) {
            // The elevated site is disposed by this using block; the web is reopened from it by
            // the current web's ID so the write goes through the system token.
            using (SPSite site = GetElevatedSite(SPContext.Current.Web.Url)) {
                Guid guid = SPContext.Current.Web.ID;
                using (SPWeb web = site.OpenWeb(guid)) {
                    string fieldValues = Cryptography.Encrypt(value.ToString());

                    // Unsafe updates are switched on only around the property-bag write and the
                    // Update calls, then switched off again.
                    web.AllowUnsafeUpdates = true;
                    // Overwrites an existing value, or adds the key on the first store.
                    if (web.Properties.ContainsKey(Constants.PropertyBagLicenseInfoKey)) {
                        web.Properties[Constants.PropertyBagLicenseInfoKey] = fieldValues;
                    }
                    else {
                        web.Properties.Add(Constants.PropertyBagLicenseInfoKey, fieldValues);
                    }
                    web.Properties.Update();
                    web.Update();
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Reads the product status from the site properties.
        /// </summary>
        /// <returns>sets the various attributes of product information</returns>
        [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.Demand, Impersonate = true)]
        internal static ProductStatusInformation ReadProductStatus() {
            ProductStatusInformation licenseInfo = null;
            string url = SPContext.Current.Site.Url;
            Guid guid = SPContext.Current.Web.ID;
            // Unlike StoreProductStatus, this opens the site under the caller's own context rather
            // than a system token.
            using (SPSite site = new SPSite(url)) {
                using (SPWeb web = site.OpenWeb(guid)) {
                    licenseInfo = new ProductStatusInformation();
                    string key = Constants.PropertyBagLicenseInfoKey;
                    string strfields = string.Empty;
                    if (web.Properties.ContainsKey(key)) {
                        strfields = web.Properties[key];
                    }

                    // A missing or empty property gives a default instance (Error false, both
                    // times DateTime.MinValue); a stored value is decrypted and parsed, and a
                    // parse failure propagates as ArgumentException.
                    if (!string.IsNullOrEmpty(strfields)) {
                        string decryptedValue = Cryptography.Decrypt(strfields);
                        licenseInfo = new ProductStatusInformation(decryptedValue);
                    }
                    else {
                        licenseInfo = new ProductStatusInformation();
                    }
                }
            }

            return licenseInfo;
        }

        /// <summary>
        /// Gets an elevated site object for the caller with limited access. Can be used to modify list items or storing license information in hidden properties bag.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>Sets an Elevated SharePoint Site object</returns>
        private static SPSite GetElevatedSite(string url) {
            // The temporary site only supplies the site ID and the system token and is disposed on
            // return; the caller owns the new SPSite and must dispose it.
            using (SPSite openSite = new SPSite(url)) {
                SPUserToken sysToken = Utilities.GetSystemToken(openSite);
                return new SPSite(openSite.ID, sysToken);
            }
        }

        #endregion

    }
}
