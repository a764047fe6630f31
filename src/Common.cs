/*
 * Static helpers for the Android app. They cover device and network facts, typed access to stored
 * parameters and log entries, licence resolution for a site connection, and the layout of a site's
 * menu pages and items. Almost every method reads or writes through the Database.Instance
 * singleton, so callers share whatever state it holds. Menu items sit on numbered pages and may
 * point by id to stored sets; macro items (type 98) own action items kept under place 2, whose
 * PageNo holds the macro's id. Export runs GetSettingsFromDatabase then SaveSettingsToStream;
 * import runs GetSettingsFromStream then SaveSettingsToDatabase with the same password, because
 * names and site fields are VMPC-encoded with it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using BCrypt.Net;
using DraviNor.Droid;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace DraviNor
{
    /// <summary>
    /// Every member is static; apart from the two VMPC fields, all lasting state lives in
    /// Database.Instance, the Android context or the network stack, so these helpers can be called
    /// from anywhere without an instance.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Key used for VMPC encoding whenever the caller passes a null password. Export and import
        /// fall back to it in the same way, so an export made without a password can only be
        /// decoded by an import that also passes none.
        /// </summary>
        static string vmpcKey = "VMPC_KEY_PLACEHOLDER";
        /// <summary>
        /// Vector passed to every VMPC encode and decode call in this class, whatever the key.
        /// Export and import must use the same vector for names and site fields to decode back to
        /// their text.
        /// </summary>
        static string vmpcVector = "VMPC_VECTOR_PLACEHOLDER";

        /// <summary>
        /// No explicit values are given, so iOS is 0, Android 1 and Uwp 2 in declaration order; the
        /// int base type keeps these as plain integers when cast.
        /// </summary>
        public enum TargetPlatform : int
        {
            iOS,
            Android,
            Uwp
        };

        /// <summary>
        /// Fixed at Android here; the getter never varies at run time.
        /// </summary>
        public static TargetPlatform Platform { get { return TargetPlatform.Android; } }

        public static string DeviceId
        {
            get
            {
                // The id from Droid.Util is left-padded with '0' to 20 characters, so "abc123"
                // becomes fourteen zeros followed by "abc123". An id of 20 or more characters
                // comes back unchanged; PadLeft never truncates.
                return Droid.Util.GetDeviceId().PadLeft(20, '0');
            }
        }

        public static string Version
        {
            get
            {
                Context context = Android.App.Application.Context;
                // Reads the VersionName of this app's own package; flag 0 requests no extra
                // package details. The package manager is queried on every access, with no
                // caching.
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public static string PlatformAndVersion
        {
            get
            {
                Context context = Android.App.Application.Context;
                string version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                // Adds the prefix "a" to the version name, so VersionName "1.0" yields "a1.0". The
                // result carries no separator between prefix and version.
                string ver = "a" + version;
                return ver;
            }
        }

        public static string GetBackupDirectory()
        {
            // Resolved through System.Environment rather than the Android storage APIs that
            // GetDownloadsDirectory uses, so the two directories come from different sources.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        }

        public static string GetDownloadsDirectory()
        {
            // Joins the external storage root with the platform's standard Downloads folder name.
            // The result is an absolute path built on each call.
            return Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
        }

        public static string PhoneNumber
        {
            get
            {
                // Takes its context from MainActivity.Instance, so the activity must exist before
                // this property is read; the telephony service is then fetched from that
                // activity's application context.
                Context context = MainActivity.Instance;
                Android.Telephony.TelephonyManager tMgr = context.ApplicationContext.GetSystemService(Context.TelephonyService) as Android.Telephony.TelephonyManager;
                string number = tMgr.Line1Number;
                return number;
            }
        }

        public static bool IsLocalAddressEnabled(string localAddress)
        {
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = nic.GetIPProperties();

                // Unknown is accepted here alongside Wi-Fi and Ethernet, unlike in
                // IsLocalNetworkEnabled, so interfaces reported with type Unknown are still
                // examined.
                if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Unknown
                    ||
                    nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211
                    ||
                    nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet
                    )
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses are compared; IPv6 entries on the same interface are
                        // passed over.
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            IPAddress adapterAddress = ip.Address;
                            // Writes each IPv4 address examined to the console before the
                            // private-range test, whether or not it later matches.
                            System.Console.WriteLine("---adapter: " + adapterAddress.ToString());
                            // Private ranges are matched by text prefix: "10.", each of "172.16."
                            // to "172.31.", and "192.168.". The trailing dot matters: "10."
                            // doesn't accept 100.x addresses, and "172.16." doesn't accept
                            // 172.160.x.
                            if (adapterAddress.ToString().StartsWith("10.") ||
                                adapterAddress.ToString().StartsWith("172.16.") ||
                                adapterAddress.ToString().StartsWith("172.17.") ||
                                adapterAddress.ToString().StartsWith("172.18.") ||
                                adapterAddress.ToString().StartsWith("172.19.") ||
                                adapterAddress.ToString().StartsWith("172.20.") ||
                                adapterAddress.ToString().StartsWith("172.21.") ||
                                adapterAddress.ToString().StartsWith("172.22.") ||
                                adapterAddress.ToString().StartsWith("172.23.") ||
                                adapterAddress.ToString().StartsWith("172.24.") ||
                                adapterAddress.ToString().StartsWith("172.25.") ||
                                adapterAddress.ToString().StartsWith("172.26.") ||
                                adapterAddress.ToString().StartsWith("172.27.") ||
                                adapterAddress.ToString().StartsWith("172.28.") ||
                                adapterAddress.ToString().StartsWith("172.29.") ||
                                adapterAddress.ToString().StartsWith("172.30.") ||
                                adapterAddress.ToString().StartsWith("172.31.") ||
                                adapterAddress.ToString().StartsWith("192.168."))
                            {
                                var adapIp = adapterAddress.ToString();
                                var lBytePos = adapIp.LastIndexOf('.');
                                var prefixIp = adapIp.Substring(0, lBytePos + 1);
                                if (localAddress.StartsWith(prefixIp))
                                {
                                    // Returns on the first matching adapter prefix; later
                                    // addresses and interfaces are not examined.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no interface qualifies, no address falls in a private range, or no
            // prefix matches localAddress.
            return false;
        }

        /// <summary>
        /// True as soon as any Ethernet or Wi-Fi interface holds an IPv4 address in a private
        /// range. It inspects only address configuration and compares with no target address.
        /// Interfaces of type Unknown do not count here, unlike in IsLocalAddressEnabled.
        /// </summary>
        public static bool IsLocalNetworkEnabled()
        {
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (
                    nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet
                    ||
                    nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211
                    )
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            IPAddress adapterAddress = ip.Address;
                            // Same textual private-range test as IsLocalAddressEnabled, but any
                            // single match is enough to return true.
                            if (adapterAddress.ToString().StartsWith("10.") ||
                                adapterAddress.ToString().StartsWith("172.16.") ||
                                adapterAddress.ToString().StartsWith("172.17.") ||
                                adapterAddress.ToString().StartsWith("172.18.") ||
                                adapterAddress.ToString().StartsWith("172.19.") ||
                                adapterAddress.ToString().StartsWith("172.20.") ||
                                adapterAddress.ToString().StartsWith("172.21.") ||
                                adapterAddress.ToString().StartsWith("172.22.") ||
                                adapterAddress.ToString().StartsWith("172.23.") ||
                                adapterAddress.ToString().StartsWith("172.24.") ||
                                adapterAddress.ToString().StartsWith("172.25.") ||
                                adapterAddress.ToString().StartsWith("172.26.") ||
                                adapterAddress.ToString().StartsWith("172.27.") ||
                                adapterAddress.ToString().StartsWith("172.28.") ||
                                adapterAddress.ToString().StartsWith("172.29.") ||
                                adapterAddress.ToString().StartsWith("172.30.") ||
                                adapterAddress.ToString().StartsWith("172.31.") ||
                                adapterAddress.ToString().StartsWith("192.168."))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each Log method writes one LogItem stamped with local DateTime.Now and saves it at once,
        /// one database write per call. The methods differ only in the Type code: errors use
        /// LogItem.TYPE_ERROR, and the others use the literal codes 0, 1, 2, 4 and 5. Code that
        /// filters the log by type must use the same numbers.
        /// </summary>
        public static void LogError(string place, string message)
        {
            Database.Instance.SaveLogItem(new LogItem()
            {
                Time = DateTime.Now,
                Type = LogItem.TYPE_ERROR,
                Place = place,
                Message = message
            });
        }
        /// <summary>
        /// Debug entries are stored with Type 0.
        /// </summary>
        public static void LogDebug(string place, string message)
        {
            Database.Instance.SaveLogItem(new LogItem()
            {
                Time = DateTime.Now,
                Type = 0,
                Place = place,
                Message = message
            });
        }

        /// <summary>
        /// Info entries are stored with Type 1.
        /// </summary>
        public static void LogInfo(string place, string message)
        {
            Database.Instance.SaveLogItem(new LogItem()
            {
                Time = DateTime.Now,
                Type = 1,
                Place = place,
                Message = message
            });
        }

        /// <summary>
        /// Stored with Type 2; otherwise identical to the other Log methods.
        /// </summary>
        public static void LogWaring(string place, string message)
        {
            Database.Instance.SaveLogItem(new LogItem()
            {
                Time = DateTime.Now,
                Type = 2,
                Place = place,
                Message = message
            });
        }

        /// <summary>
        /// Transaction entries are stored with Type 4.
        /// </summary>
        public static void LogTransaction(string place, string message)
        {
            Database.Instance.SaveLogItem(new LogItem()
            {
                Time = DateTime.Now,
                Type = 4,
                Place = place,
                Message = message
            });
        }

        /// <summary>
        /// Trace entries are stored with Type 5, the highest literal code used by these helpers.
        /// </summary>
        public static void LogTrace(string place, string message)
        {
            Database.Instance.SaveLogItem(new LogItem()
            {
                Time = DateTime.Now,
                Type = 5,
                Place = place,
                Message = message
            });
        }

        /// <summary>
        /// A parameter row holds separate string, int and date fields (Vals, Vali, Vald), and each
        /// getter reads only its own field. An absent key returns def. An existing key returns its
        /// field even when only another field was ever set, so GetParamVali on a key written only
        /// by SetParamVals returns whatever Vali holds in that row.
        /// </summary>
        public static string GetParamVals(string key, string def)
        {
            Parameter param = Database.Instance.GetParameter(key);
            if (param != null)
            {
                return param.Vals;
            }
            return def;
        }

        /// <summary>
        /// Read-modify-write: an existing row keeps its other fields and gets only Vals replaced,
        /// while a new row starts with just Key and Vals. SaveParameter then stores whichever
        /// object results.
        /// </summary>
        public static void SetParamVals(string key, string value)
        {
            Parameter param = Database.Instance.GetParameter(key);
            if (param != null)
            {
                param.Vals = value;
            }
            else
            {
                // Only Key and Vals are initialised; Vali and Vald keep their defaults until
                // another setter writes them.
                param = new Parameter()
                {
                    Key = key,
                    Vals = value
                };
            }
            Database.Instance.SaveParameter(param);
        }

        /// <summary>
        /// Int counterpart of GetParamVals: returns Vali for an existing key and def when no row
        /// exists.
        /// </summary>
        public static int GetParamVali(string key, int def)
        {
            Parameter param = Database.Instance.GetParameter(key);
            if (param != null)
            {
                return param.Vali;
            }
            return def;
        }

        /// <summary>
        /// Same read-modify-write as SetParamVals, but only Vali is replaced, so the row's string
        /// and date values survive.
        /// </summary>
        public static void SetParamVali(string key, int value)
        {
            Parameter param = Database.Instance.GetParameter(key);
            if (param != null)
            {
                param.Vali = value;
            }
            else
            {
                param = new Parameter()
                {
                    Key = key,
                    Vali = value
                };
            }
            Database.Instance.SaveParameter(param);
        }

        /// <summary>
        /// Date counterpart of GetParamVals: returns Vald for an existing key and def otherwise.
        /// </summary>
        public static DateTime GetParamVald(string key, DateTime def)
        {
            Parameter param = Database.Instance.GetParameter(key);
            if (param != null)
            {
                return param.Vald;
            }
            return def;
        }

        /// <summary>
        /// Same read-modify-write as SetParamVals, touching only Vald.
        /// </summary>
        public static void SetParamVald(string key, DateTime value)
        {
            Parameter param = Database.Instance.GetParameter(key);
            if (param != null)
            {
                param.Vald = value;
            }
            else
            {
                param = new Parameter()
                {
                    Key = key,
                    Vald = value
                };
            }
            Database.Instance.SaveParameter(param);
        }

        /// <summary>
        /// Resolves the licence for a connection and writes it into con's four licence fields, in
        /// priority order: demo device, then a one-time purchase (type 2), then a one-year
        /// subscription (type 1), then freeware (type 20). The freeware fallback is withheld when
        /// the site's device id equals SiteConnection.AppleDeviceId. con.Site must not be null,
        /// because its DeviceId is read before any branch.
        /// </summary>
        public static void CheckLicense(SiteConnection con)
        {
            // Starts from no licence (type 0, MinValue time, null id, flag false), so no result
            // from an earlier call survives. The final freeware step decides by reading
            // IsNeoLicence.
            con.LicenseType = 0;
            con.LicenseTime = DateTime.MinValue;
            con.LicenseId = null;
            con.IsNeoLicence = false;

            // A demo device gets a type 2 licence stamped now with a fixed 16-digit id, and the
            // product lookups are skipped entirely.
            if (con.Site.DeviceId != null && con.Site.DeviceId == SiteConnection.DemoDeviceId)
            {
                con.IsNeoLicence = true;
                con.LicenseType = 2;
                con.LicenseTime = DateTime.Now;
                con.LicenseId = "9999999999999999";
            }
            else
            {
                // Products are looked up by store id. A purchased one-time product grants type 2
                // with that purchase's transaction date and id as the licence time and id.
                Product product = Database.Instance.GetProduct("pl.com.ellelio.dravinor.bridge.product.nonconsumable");
                if (product != null && product.Purchased)
                {
                    con.LicenseType = 2;
                    con.LicenseTime = product.TransactionDate;
                    con.LicenseId = product.TransactionId;
                    con.IsNeoLicence = true;
                }
                // The subscription is consulted only when the one-time product did not already
                // grant a licence.
                if (!con.IsNeoLicence)
                {
                    product = Database.Instance.GetProduct("pl.com.ellelio.dravinor.bridge.subscription.duration1year");
                    // The stored flag licence.check.expiration defaults to true when absent. When
                    // it is false, an expired subscription still counts, provided its check time
                    // is recent enough.
                    bool checkExpiration = Database.Instance.GetBoolParameter("licence.check.expiration", true);
                    if (product != null && product.Purchased)
                    {
                        if (!product.SubscriptionExpired || !checkExpiration)
                        {
                            // checkTime must be later than now minus one year and then one more
                            // month, that is, within the last 13 months. A check made 12 months
                            // ago passes; one made 14 months ago fails and leaves the licence at
                            // type 0.
                            var checkTime = product.CheckTime;
                            var MinDateTime = DateTime.Now;
                            MinDateTime = MinDateTime.AddYears(-1);
                            if (checkTime > MinDateTime.AddMonths(-1))
                            {
                                // A valid subscription is type 1; it takes the same transaction
                                // date and id fields as the one-time purchase.
                                con.LicenseType = 1;
                                con.LicenseTime = product.TransactionDate;
                                con.LicenseId = product.TransactionId;
                                con.IsNeoLicence = true;
                            }
                        }
                    }
                }
            }

            // Read with ?. here, although con.Site was already dereferenced above; the value is
            // compared with AppleDeviceId below.
            string deviceId = con.Site?.DeviceId;
            // Freeware (type 20, id "freeware", time now) covers every connection still without a
            // licence. The one exception is a device id equal to AppleDeviceId, which stays at
            // type 0 with IsNeoLicence false.
            if (!con.IsNeoLicence && deviceId != SiteConnection.AppleDeviceId)
            {
                // enable freeware license
                con.LicenseType = 20;
                con.LicenseTime = DateTime.Now;
                con.LicenseId = "freeware";
                con.IsNeoLicence = true;
            }
        }

        public static string CreateMd5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Hashes the UTF-8 bytes of text. BitConverter renders them as "AB-CD-…", and
                // removing the dashes leaves 32 uppercase hex digits.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Reverses by UTF-16 code unit, so "abc" becomes "cba"; a null input returns null.
        /// </summary>
        public static string Reverse(string text)
        {
            if (text == null)
            {
                return null;
            }

            char[] charArray = text.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Keeps the characters at odd indices 1, 3, 5 and so on. "abcdef" gives "bdf", a
        /// one-character string gives "", and null gives null.
        /// </summary>
        public static string RemoveEven(string text)
        {
            if (text == null)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder();
            // Starting at 1 and stepping by 2 drops index 0 and every other even index.
            for (int odd = 1; odd < text.Length; odd += 2)
            {
                builder.Append(text[odd]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns (rows, columns) for a grid size code. With the stored flag
        /// orientation.horizontally set (default false), code 0 gives 4×3, 1 gives 6×4 and 2 gives
        /// 3×2. Otherwise each pair is swapped: 3×4, 4×6 and 2×3. Any other code falls back to the
        /// code-0 grid of the chosen orientation.
        /// </summary>
        public static (byte, byte) GetGridDimensions(int gridSize, bool isTablet)
        {
            // The orientation is read from the database on each call, so changing the stored flag
            // changes the dimensions every later caller sees.
            bool isHorizontal = Database.Instance.GetBoolParameter("orientation.horizontally", false);
            byte rowCount = 4;
            byte columnCount = 3;
            if (isHorizontal)
            {
                switch (gridSize)
                {
                    case 0:
                        rowCount = 4;
                        columnCount = 3;
                        break;

                    case 1:
                        rowCount = 6;
                        columnCount = 4;
                        break;

                    case 2:
                        rowCount = 3;
                        columnCount = 2;
                        break;

                    default:
                        rowCount = 4;
                        columnCount = 3;
                        break;
                }
            }
            else
            {
                switch (gridSize)
                {
                    case 0:
                        rowCount = 3;
                        columnCount = 4;
                        break;

                    case 1:
                        rowCount = 4;
                        columnCount = 6;
                        break;

                    case 2:
                        rowCount = 2;
                        columnCount = 3;
                        break;

                    default:
                        rowCount = 3;
                        columnCount = 4;
                        break;
                }
            }

            return (rowCount, columnCount);
        }

        /// <summary>
        /// Re-flows the site's dashboard items into a new grid when the dimensions of the chosen
        /// size differ from those of the stored size. The new size is saved either way. Two codes
        /// with equal dimensions, such as 0 and an unknown code, leave every item untouched.
        /// </summary>
        public static void ChangeGridSize(Site site, int gridSize, bool isTablet)
        {
            // The key is built from the site id, so site 7 uses "site.7.menu.gridsize". BuildMenu
            // writes the same key, and a site with no stored value compares against code 0.
            int current = Database.Instance.GetIntParameter("site." + site.Id.ToString() + ".menu.gridsize", 0);
            (byte columnCount, byte rowCount) = GetGridDimensions(gridSize, isTablet);
            (byte columnCountC, byte rowCountC) = GetGridDimensions(current, isTablet);
            // Codes are compared by their resulting dimensions rather than by the codes
            // themselves.
            if (rowCountC != rowCount || columnCountC != columnCount)
            {
                // Only the dashboard (place 0) is relaid out; the SMS panel, the macros' actions and
                // home-screen widgets keep their rows.
                var pages = Database.Instance.GetSitePageItems(site.Id).Where(p => p.Place == 0).ToList();
                // Items are read only from pages numbered up to lastPageNo.
                var lastPageNo = Database.Instance.GetMenuItemsLastPage(site.Id, 0);
                List<MenuItem> items = new List<MenuItem>();
                foreach (var page in pages)
                {
                    if (page.No <= lastPageNo)
                    {
                        foreach (var item in Database.Instance.GetMenuItems(site.Id, 0, page.No))
                        {
                            // Type 0 items are not collected, so the deletes below remove them
                            // instead of moving them.
                            if (item.Type != 0)
                            {
                                items.Add(item);
                            }
                        }
                    }
                }

                // Items are collected in memory first, because these deletes remove the rows they
                // were read from.
                foreach (var page in pages)
                {
                    Database.Instance.DeletePageItem(page.Id);
                }
                // This query passes no page number, so it removes the place-0 item rows across
                // pages, including any that were not collected above.
                foreach (var item in Database.Instance.GetMenuItems(site.Id, 0))
                {
                    Database.Instance.DeleteMenuItem(item.Id);
                }

                // Cell cursor for the re-flow. Pages fill left to right, then top to bottom,
                // starting at page 0, cell (0, 0).
                byte pageNo = 0;
                int column = 0;
                int row = 0;
                // Page 0 is saved empty before any item, so a site whose items were all filtered
                // out still gets its first page.
                PageItem pageItem = new PageItem() { Site = site.Id, Place = 0, No = pageNo, RowCount = rowCount, ColumnCount = columnCount, Items = new List<MenuItem>() };
                Database.Instance.SavePageItem(pageItem);
                foreach (var item in items)
                {
                    // A page is full at RowCount × ColumnCount items. For a 3×4 grid that is 12,
                    // so the 13th item opens page 1 at cell (0, 0).
                    if (pageItem.Items.Count == pageItem.RowCount * pageItem.ColumnCount)
                    {
                        pageNo++;
                        pageItem = new PageItem()
                        {
                            Site = site.Id,
                            Place = 0,
                            No = pageNo,
                            RowCount = rowCount,
                            ColumnCount = columnCount,
                            Items = new List<MenuItem>()
                        };
                        // Each new page row is saved as soon as it opens, before any of its items.
                        Database.Instance.SavePageItem(pageItem);
                        column = 0;
                        row = 0;
                    }
                    // Resetting Id makes SaveMenuItem insert a new row, since the original rows
                    // were deleted above. A macro's actions are found by its id, so they follow it.
                    var actions = Database.Instance.GetMenuItems(site.Id, 2, item.Id);
                    item.Id = 0;
                    item.Column = column;
                    item.Row = row;
                    // PageNo links the item to its page by page number, not by the page row's id.
                    item.PageNo = pageItem.No;
                    pageItem.Items.Add(item);
                    // The id returned here is the value the actions' PageNo must point to, so it
                    // is assigned before the loop below.
                    item.Id = Database.Instance.SaveMenuItem(item);
                    foreach (var action in actions)
                    {
                        action.PageNo = item.Id;
                        Database.Instance.SaveMenuItem(action);
                    }

                    // The column advances up to columnCount - 1, then wraps to 0 and the row
                    // advances. With 4 columns the cells run (0,0), (0,1), (0,2), (0,3), (1,0) as
                    // (row, column). The row resets only when a new page opens.
                    if (column < columnCount - 1)
                    {
                        column++;
                    }
                    else
                    {
                        column = 0;
                        row++;
                    }
                }

                // Pads place 0 with empty pages up to ten, numbering from the current count. If
                // ten or more already exist, nothing is added. Numbering by count relies on the
                // pages just built being numbered 0 upward without gaps.
                int pageCount = Database.Instance.GetSitePageItems(site.Id).Count(p => p.Place == 0);
                for (int i = pageCount; i < 10; i++)
                {
                    PageItem last = new PageItem()
                    {
                        Site = site.Id,
                        Place = 0,
                        No = (byte)i,
                        RowCount = rowCount,
                        ColumnCount = columnCount,
                        Items = new List<MenuItem>()
                    };
                    Database.Instance.SavePageItem(last);
                }

            }

            // Saved even when the dimensions matched and nothing was rebuilt, so the stored code
            // always reflects the user's latest choice.
            Database.Instance.SaveIntParameter("site." + site.Id.ToString() + ".menu.gridsize", gridSize);
        }

        /// <summary>
        /// Changes rows and columns position in the menu if it exceeds grid size in rotated view
        /// </summary>
        /// <param name="items"></param>
        /// <param name="rowCount"></param>
        /// <param name="columnCount"></param>
        public static void RotateMenu(List<MenuItem> items, int rowCount, int columnCount)
        {
            // A null or empty list is left alone, which also keeps Max from running on an empty
            // sequence.
            if (items != null && items.Count > 0)
            {
                int maxRow = items.Max(mi => mi.Row);
                int maxCol = items.Max(mi => mi.Column);
                // Rotation happens only when some item lies outside the target grid, for example
                // an item in row 3 of a 3-row grid whose rows are 0 to 2. Then every item swaps
                // Row and Column, not just the ones outside.
                if (maxRow + 1 > rowCount || maxCol + 1 > columnCount)
                {
                    foreach (MenuItem item in items)
                    {
                        int row = item.Row;
                        item.Row = item.Column;
                        item.Column = row;
                        // Each swapped item is saved at once, so the database matches the list
                        // after the loop.
                        Database.Instance.SaveMenuItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the site menu pages and items from the Config object
        /// </summary>
        /// <param name="site"></param>
        /// <param name="config"></param>
        /// <param name="isTablet"></param>
        public static void BuildMenu(Site site, Config config, bool isTablet)
        {
            // The device type comes from the shared SiteConnection.Instance, not from site. With
            // no active connection, the non-Neo64 decodings below are used.
            var isNeo64 = SiteConnection.Instance != null && SiteConnection.Instance.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
            // Stored first, so a later ChangeGridSize compares against the size this config was
            // built with.
            Database.Instance.SaveIntParameter("site." + site.Id.ToString() + ".menu.gridsize", config.gridsize);

            (byte columnCount, byte rowCount) = GetGridDimensions(config.gridsize, isTablet);

            // The site's pages, items and every kind of set are deleted before rebuilding, so the
            // config replaces the old menu entirely rather than merging with it.
            Database.Instance.DeleteSitePageItems(site.Id);
            Database.Instance.DeleteSiteMenuItems(site.Id);

            Database.Instance.DeleteSiteInputSets(site.Id);
            Database.Instance.DeleteSiteOutputSets(site.Id);
            Database.Instance.DeleteSiteZoneSets(site.Id);
            Database.Instance.DeleteSiteTempSensorSets(site.Id);
            Database.Instance.DeleteSiteSensorSets(site.Id);
            Database.Instance.DeleteSiteWirelessSensorSets(site.Id);
            Database.Instance.DeleteSiteAnalogInputSets(site.Id);
            Database.Instance.DeleteSiteRollerShutterSets(site.Id);
            Database.Instance.DeleteSiteRollerShutterGroupSets(site.Id);

            // Same cell cursor and page filling as in ChangeGridSize: page 0 is saved empty, and a
            // new page opens whenever the current one holds RowCount × ColumnCount items.
            byte pageNo = 0;
            int column = 0;
            int row = 0;
            PageItem pageItem = new PageItem() { Site = site.Id, Place = 0, No = pageNo, RowCount = rowCount, ColumnCount = columnCount, Items = new List<MenuItem>() };
            Database.Instance.SavePageItem(pageItem);
            foreach (Widget widget in config.widgets)
            {
                if (pageItem.Items.Count == pageItem.RowCount * pageItem.ColumnCount)
                {
                    pageNo++;
                    pageItem = new PageItem() { Site = site.Id, Place = 0, No = pageNo, RowCount = rowCount, ColumnCount = columnCount, Items = new List<MenuItem>() };
                    Database.Instance.SavePageItem(pageItem);
                    column = 0;
                    row = 0;
                }
                // Each widget becomes a 1×1 item at the current cell, and widget.type becomes the
                // item Type. The branches below read widget.data bytes whose meaning depends on
                // that type and, for several types, on isNeo64. A data array shorter than the
                // bytes a branch reads makes this method throw, because nothing here catches the
                // error.
                MenuItem item = new MenuItem() { Site = site.Id, Column = column, Row = row, ColumnSpan = 1, RowSpan = 1, PageNo = pageItem.No, Place = pageItem.Place, Name = widget.name, Type = widget.type };
                // Types 1, 2 and 3 carry a zone bitmask in data[0], followed by the zone-screen
                // and code-required flag bits.
                if (item.Type == 1 || item.Type == 2 || item.Type == 3)
                {
                    ZoneSet zoneSet = new ZoneSet() { Site = site.Id };
                    if (isNeo64)
                    {
                        // On Neo64, bits 0–3 select four zones, bit 4 shows the zone screen and
                        // bit 5 requires a code. For example, data[0] = 0x13 (binary 0001 0011)
                        // selects zones 0 and 1, leaves zones 2 and 3 clear, shows the zone screen
                        // and requires no code.
                        zoneSet.Set(0, (widget.data[0] & 0x01) == 1);
                        zoneSet.Set(1, (widget.data[0] >> 1 & 0x01) == 1);
                        zoneSet.Set(2, (widget.data[0] >> 2 & 0x01) == 1);
                        zoneSet.Set(3, (widget.data[0] >> 3 & 0x01) == 1);
                        item.ShowZoneScreen = (widget.data[0] >> 4 & 0x01) == 1;
                        item.CodeRequired = (widget.data[0] >> 5 & 0x01) == 1;
                    }
                    else
                    {
                        // Other devices use only two zone bits, so the screen and code flags move
                        // down to bits 2 and 3.
                        zoneSet.Set(0, (widget.data[0] & 0x01) == 1);
                        zoneSet.Set(1, (widget.data[0] >> 1 & 0x01) == 1);
                        item.ShowZoneScreen = (widget.data[0] >> 2 & 0x01) == 1;
                        item.CodeRequired = (widget.data[0] >> 3 & 0x01) == 1;
                    }

                    // The zone set row is saved first so its new id can be stored on the item.
                    item.ZoneSetId = Database.Instance.SaveZoneSet(zoneSet);
                }
                else if (item.Type == 14)
                {
                    // analog input - there is only one analog input
                    item.AnalogNo = 0;
                    item.NoOfDecimalPlaces = 1;
                }
                else if (item.Type == 6)
                {
                    // On Neo64, data[0] = 1 means a thermostat over a sensor set taken from
                    // bitmask data[1], where bit i is sensor i for eight sensors. Any other value
                    // selects the single sensor data[2], with its mode taken from data[3]: 0
                    // temperature, 1 analog, 2 remote, anything else digital.
                    if (isNeo64)
                    {
                        if (widget.data[0] == 1)
                        {
                            item.SensorMode = (byte)SensorMode.THERMOSTAT;
                            SensorSet sensorSet = new SensorSet() { Site = site.Id };
                            for (int i = 0; i < 8; i++)
                            {
                                // Bit i of data[1], lowest bit first: data[1] = 0x05 selects
                                // sensors 0 and 2.
                                sensorSet.Set(i, (widget.data[1] >> i & 0x01) == 1);
                            }
                            item.TempSensorSetId = Database.Instance.SaveSensorSet(sensorSet);
                        }
                        else
                        {
                            // temp. sensor
                            item.TempSensorNo = widget.data[2];
                            switch (widget.data[3])
                            {
                                case 0:
                                    item.SensorMode = (byte)SensorMode.TEMPERATURE;
                                    break;

                                case 1:
                                    item.SensorMode = (byte)SensorMode.ANALOG;
                                    break;

                                case 2:
                                    item.SensorMode = (byte)SensorMode.REMOTE;
                                    break;

                                default:
                                    item.SensorMode = (byte)SensorMode.DIGITAL;
                                    break;
                            }
                        }

                    }
                    else
                    {
                        // temp. sensor
                        item.TempSensorNo = widget.data[0];
                    }
                    item.NoOfDecimalPlaces = 1;
                }
                else if (item.Type == 9)
                {
                    // Types 9, 47 and 45 share this shape: data[0] is the threshold number. On
                    // Neo64, types 9 and 47 also take a sensor number from data[1]. Type 47 shows
                    // no decimals; the other two show one.
                    item.ThresholdNo = widget.data[0];
                    if (isNeo64)
                    {
                        item.TempSensorNo = widget.data[1];
                    }
                    item.NoOfDecimalPlaces = 1;
                }
                else if (item.Type == 47)
                {
                    item.ThresholdNo = widget.data[0];
                    if (isNeo64)
                    {
                        item.HumiditySensorNo = widget.data[1];
                    }
                    item.NoOfDecimalPlaces = 0;
                }
                else if (item.Type == 45)
                {
                    item.ThresholdNo = widget.data[0];
                    item.NoOfDecimalPlaces = 1;
                }
                else if (item.Type == 5)
                {
                    // Widget input numbers are 1-based, so subtracting 1 gives the 0-based
                    // InputNo: data[0] = 5 gives input 4, and 0 gives -1. data[1] = 1 allows
                    // locking.
                    item.InputNo = widget.data[0] - 1;
                    item.AllowLock = widget.data[1] == 1;
                }
                else if (item.Type == 7)
                {
                    InputSet set = new InputSet();
                    for (int i = 0; i < (isNeo64 ? 64 : 32); i++)
                    {
                        // Bit i of the mask is bit i % 8 of byte i / 8, lowest bit first, so i =
                        // 10 reads bit 2 of data[1]. Neo64 reads 64 inputs from data[0..7]; other
                        // devices read 32 from data[0..3].
                        set.Set(i, (widget.data[i / 8] >> i % 8 & 0x01) == 1);
                    }
                    set.Site = site.Id;
                    item.InputSetId = Database.Instance.SaveInputSet(set);
                }
                else if (item.Type == 34 || item.Type == 35)
                {
                    // Types 34 and 35 keep the code flag in data[0], so their output mask starts
                    // one byte later: output i is bit i % 8 of data[i / 8 + 1], and output 9 reads
                    // bit 1 of data[2]. Neo64 covers 48 outputs (data[1..6]); others cover 32
                    // (data[1..4]).
                    item.CodeRequired = widget.data[0] == 1;
                    OutputSet set = new OutputSet();
                    for (int i = 0; i < (isNeo64 ? 48 : 32); i++)
                    {
                        set.Set(i, (widget.data[i / 8 + 1] >> i % 8 & 0x01) == 1);
                    }
                    set.Site = site.Id;
                    item.OutputSetId = Database.Instance.SaveOutputSet(set);
                }
                else if (item.Type == 4)
                {
                    OutputSet set = new OutputSet();
                    // Type 4 has no flag byte, so its mask starts at data[0]. It spans 64 outputs
                    // on Neo64 or 48 elsewhere, and CodeRequired is set to false for this type.
                    for (int i = 0; i < (isNeo64 ? 64 : 48); i++)
                    {
                        set.Set(i, (widget.data[i / 8] >> i % 8 & 0x01) == 1);
                    }
                    set.Site = site.Id;
                    item.OutputSetId = Database.Instance.SaveOutputSet(set);
                    item.CodeRequired = false;
                }
                else if (item.Type == 36)
                {
                    // On Neo64, data[0] and data[1] are two 8-bit masks, for temperature and
                    // humidity sensors respectively, each saved as its own sensor set.
                    if (isNeo64)
                    {
                        // temperature sensors
                        SensorSet tempSensorSet = new SensorSet() { Site = site.Id };
                        for (int i = 0; i < 8; i++)
                        {
                            tempSensorSet.Set(i, (widget.data[0] >> i & 0x01) == 1);
                        }
                        item.TempSensorSetId = Database.Instance.SaveSensorSet(tempSensorSet);

                        // humidity sensors
                        SensorSet humiditySensorSet = new SensorSet() { Site = site.Id };
                        for (int i = 0; i < 8; i++)
                        {
                            humiditySensorSet.Set(i, (widget.data[1] >> i & 0x01) == 1);
                        }
                        item.HumiditySensorSetId = Database.Instance.SaveSensorSet(humiditySensorSet);
                    }
                    else
                    {
                        var wirelessSensorSet = new WirelessSensorSet();
                        // Non-Neo64 devices list up to six wireless sensors in the low six bits of
                        // data[0]; the upper two bits are not read.
                        for (int i = 0; i < 6; i++)
                        {
                            wirelessSensorSet.Set(i, (widget.data[0] >> i & 0x01) == 1);
                        }
                        wirelessSensorSet.Site = site.Id;
                        item.WirelessSensorSetId = Database.Instance.SaveWirelessSensorSet(wirelessSensorSet);
                    }
                }
                else if (item.Type == 46)
                {
                    if (isNeo64)
                    {
                        // On Neo64, data[0] = 1 gives a thermostat over the humidity set from
                        // data[1], and 0 gives the single sensor data[2] in remote mode. Any other
                        // value leaves the sensor fields and mode as constructed.
                        if (widget.data[0] == 1)
                        {
                            item.SensorMode = (byte)SensorMode.THERMOSTAT;
                            SensorSet sensorSet = new SensorSet() { Site = site.Id };
                            for (int i = 0; i < 8; i++)
                            {
                                sensorSet.Set(i, (widget.data[1] >> i & 0x01) == 1);
                            }
                            item.HumiditySensorSetId = Database.Instance.SaveSensorSet(sensorSet);
                        }

                        if (widget.data[0] == 0)
                        {
                            // one humidity sensor
                            item.HumiditySensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.REMOTE;
                        }
                    }
                    else
                    {
                        // one humidity sensor
                        item.WirelessSensorNo = widget.data[0];
                    }
                    item.NoOfDecimalPlaces = 1;
                }
                else if (item.Type == 48)
                {
                    // On Neo64, data[0] picks the mode: 0 digital, 1 thermostat over the set from
                    // data[1], 2 remote, 3 wind, 4 wireless. Every mode except 1 takes its sensor
                    // number from data[2]. Values above 4 leave the mode unset, and non-Neo64
                    // devices get only the decimal setting.
                    if (isNeo64)
                    {
                        if (widget.data[0] == 0)
                        {
                            // one CO2 sensor
                            item.Co2SensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.DIGITAL;
                        }

                        if (widget.data[0] == 1)
                        {
                            item.SensorMode = (byte)SensorMode.THERMOSTAT;
                            SensorSet sensorSet = new SensorSet() { Site = site.Id };
                            for (int i = 0; i < 8; i++)
                            {
                                sensorSet.Set(i, (widget.data[1] >> i & 0x01) == 1);
                            }
                            item.Co2SensorSetId = Database.Instance.SaveSensorSet(sensorSet);
                        }
                        else if (widget.data[0] == 2)
                        {
                            item.Co2SensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.REMOTE;
                        }
                        else if (widget.data[0] == 3)
                        {
                            item.Co2SensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.WIND;
                        }
                        else if (widget.data[0] == 4)
                        {
                            item.Co2SensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.WIRELESS;
                        }
                    }
                    item.NoOfDecimalPlaces = 1;
                }
                else if (item.Type == 50)
                {
                    // Type 50 decodes data exactly like type 48, filling the Hvoc fields instead
                    // of the Co2 ones.
                    if (isNeo64)
                    {
                        if (widget.data[0] == 0)
                        {
                            // one HVOC sensor
                            item.HvocSensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.DIGITAL;
                        }

                        if (widget.data[0] == 1)
                        {
                            item.SensorMode = (byte)SensorMode.THERMOSTAT;
                            SensorSet sensorSet = new SensorSet() { Site = site.Id };
                            for (int i = 0; i < 8; i++)
                            {
                                sensorSet.Set(i, (widget.data[1] >> i & 0x01) == 1);
                            }
                            item.HvocSensorSetId = Database.Instance.SaveSensorSet(sensorSet);
                        }
                        else if (widget.data[0] == 2)
                        {
                            item.HvocSensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.REMOTE;
                        }
                        else if (widget.data[0] == 3)
                        {
                            item.HvocSensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.WIND;
                        }
                        else if (widget.data[0] == 4)
                        {
                            item.HvocSensorNo = widget.data[2];
                            item.SensorMode = (byte)SensorMode.WIRELESS;
                        }
                    }
                    item.NoOfDecimalPlaces = 1;
                }
                else if (item.Type == 33)
                {
                    // data[0] is a 1-based output number and data[1] the code flag. data[2] = 1
                    // links a 1-based input from data[3]; any other value sets InputNo to -1,
                    // meaning no linked input.
                    item.OutputNo = widget.data[0] - 1;
                    item.CodeRequired = widget.data[1] == 1;
                    if (widget.data[2] == 1)
                    {
                        item.InputNo = widget.data[3] - 1;
                    }
                    else
                    {
                        item.InputNo = -1;
                    }
                    // Var1U is set only for OutputNo 69, which is data[0] = 70 before the 1-based
                    // shift.
                    if (item.OutputNo == 69)
                    {
                        item.Var1U = true;
                    }
                    else
                    {
                        item.Var1U = false;
                    }
                }
                else if (item.Type == 15 || item.Type == 16 || item.Type == 32 || item.Type == 19 || item.Type == 18 ||
                         item.Type == 57 || item.Type == 54 || item.Type == 58 || item.Type == 60 || item.Type == 61 ||
                         item.Type == 62 || item.Type == 63 || item.Type == 64 || item.Type == 65 || item.Type == 66 ||
                         item.Type == 67 || item.Type == 68 || item.Type == 69 || item.Type == 74 || item.Type == 75 ||
                         item.Type == 76 || item.Type == 59 || item.Type == 17 || item.Type == 22 || item.Type == 23 ||
                         item.Type == 24 || item.Type == 25 || item.Type == 21 || item.Type == 72 || item.Type == 73 ||
                         item.Type == 20 || item.Type == 70 || item.Type == 71 || item.Type == 26 || item.Type == 27 ||
                         item.Type == 28 || item.Type == 29 || item.Type == 30 || item.Type == 31 || item.Type == 55 ||
                         item.Type == 56)
                {
                    // data[4] chooses what the widget becomes. A value of 1 turns it into a type
                    // 93 item with roller-shutter settings, and 2 turns it into a type 90 item
                    // with macro-control settings. Any other value keeps the type and decodes
                    // output and input as type 33 does, without Var1U. In the first two cases the
                    // original type only picks the Image index; types not listed in the first
                    // switch, such as 55 and 56, keep the Image the new item was constructed with.
                    if (widget.data[4] == 1)
                    {
                        switch (item.Type)
                        {
                            case 19:
                                item.Image = "0";
                                break;
                            case 18:
                                item.Image = "1";
                                break;
                            case 54:
                                item.Image = "2";
                                break;
                            case 15:
                                item.Image = "4";
                                break;
                            case 16:
                                item.Image = "6";
                                break;
                            case 32:
                                item.Image = "4";
                                break;
                            case 17:
                                item.Image = "8";
                                break;
                            case 22:
                                item.Image = "10";
                                break;
                            case 23:
                                item.Image = "11";
                                break;
                            case 24:
                                item.Image = "12";
                                break;
                            case 25:
                                item.Image = "13";
                                break;
                            case 21:
                                item.Image = "14";
                                break;
                            case 20:
                                item.Image = "15";
                                break;
                            case 26:
                                item.Image = "16";
                                break;
                            case 27:
                                item.Image = "18";
                                break;
                            case 28:
                                item.Image = "20";
                                break;
                            case 29:
                                item.Image = "22";
                                break;
                            case 30:
                                item.Image = "24";
                                break;
                            case 31:
                                item.Image = "26";
                                break;
                            case 57:
                                item.Image = "28";
                                break;
                            case 58:
                                item.Image = "29";
                                break;
                            case 59:
                                item.Image = "31";
                                break;
                            case 60:
                                item.Image = "33";
                                break;
                            case 61:
                                item.Image = "35";
                                break;
                            case 62:
                                item.Image = "36";
                                break;
                            case 63:
                                item.Image = "37";
                                break;
                            case 64:
                                item.Image = "38";
                                break;
                            case 65:
                                item.Image = "39";
                                break;
                            case 66:
                                item.Image = "40";
                                break;
                            case 67:
                                item.Image = "41";
                                break;
                            case 68:
                                item.Image = "42";
                                break;
                            case 69:
                                item.Image = "43";
                                break;
                            case 70:
                                item.Image = "44";
                                break;
                            case 71:
                                item.Image = "45";
                                break;
                            case 72:
                                item.Image = "46";
                                break;
                            case 73:
                                item.Image = "47";
                                break;
                            case 74:
                                item.Image = "48";
                                break;
                            case 75:
                                item.Image = "49";
                                break;
                            case 76:
                                item.Image = "50";
                                break;
                        }
                        // The type is replaced only after the switch, because the switch keys on
                        // the widget's original type.
                        item.Type = 93;
                        // data[0] to data[3] hold, in order, the screen flag, control type, action
                        // and movement flag.
                        item.ShowRollerShutterScreen = widget.data[0] == 1;
                        item.RollerShutterControlType = widget.data[1];
                        item.RollerShutterAction = widget.data[2];
                        item.ShowMovement = widget.data[3] == 1;
                        // Control type 0 selects individual shutters from a bitmask; any other
                        // value selects shutter groups instead.
                        if (item.RollerShutterControlType == 0)
                        {
                            RollerShutterSet set = new RollerShutterSet();
                            // Shutter i is bit i % 8 of data[i / 8 + 5]. Neo64 reads 32 shutters
                            // from data[5..8] and other devices read 16 from data[5..6], which is
                            // why the input byte below sits at data[9] or data[7].
                            for (int i = 0; i < (isNeo64 ? 32 : 16); i++)
                            {
                                set.Set(i, ((widget.data[(i / 8) + 5] >> (i % 8)) & 0x01) == 1);
                            }
                            set.Site = site.Id;
                            item.RollerShutterSetId = Database.Instance.SaveRollerShutterSet(set);
                        }
                        else
                        {
                            RollerShutterGroupSet groupSet = new RollerShutterGroupSet();
                            // Only four groups are read, all from the low four bits of data[5],
                            // because i / 8 is 0 for every i below 4.
                            for (int i = 0; i < 4; i++)
                            {
                                groupSet.Set(i, (widget.data[i / 8 + 5] >> (i % 8) & 0x01) == 1);
                            }
                            groupSet.Site = site.Id;
                            item.RollerShutterGroupSetId = Database.Instance.SaveRollerShutterGroupSet(groupSet);
                        }

                        // Widget input numbers are 1-based and follow the shutter mask. A stored 0
                        // becomes -1, so 0 in the widget gives "no input".
                        item.InputNo = widget.data[isNeo64 ? 9 : 7] - 1;
                    }
                    else if (widget.data[4] == 2)
                    {
                        // Macro control uses its own Image table, and any unlisted type falls back
                        // to "0". data[0] and data[1] become the macro control number and command.
                        switch (item.Type)
                        {
                            case 25:
                                item.Image = "0";
                                break;
                            case 56:
                                item.Image = "1";
                                break;
                            case 55:
                                item.Image = "2";
                                break;
                            case 19:
                                item.Image = "3";
                                break;
                            case 18:
                                item.Image = "4";
                                break;
                            case 54:
                                item.Image = "5";
                                break;
                            case 15:
                                item.Image = "6";
                                break;
                            case 16:
                                item.Image = "7";
                                break;
                            case 32:
                                item.Image = "6";
                                break;
                            case 17:
                                item.Image = "8";
                                break;
                            case 22:
                                item.Image = "9";
                                break;
                            case 23:
                                item.Image = "10";
                                break;
                            case 24:
                                item.Image = "11";
                                break;
                            case 21:
                                item.Image = "12";
                                break;
                            case 20:
                                item.Image = "13";
                                break;
                            case 26:
                                item.Image = "14";
                                break;
                            case 27:
                                item.Image = "15";
                                break;
                            case 28:
                                item.Image = "16";
                                break;
                            case 29:
                                item.Image = "17";
                                break;
                            case 30:
                                item.Image = "18";
                                break;
                            case 31:
                                item.Image = "19";
                                break;
                            case 57:
                                item.Image = "20";
                                break;
                            case 58:
                                item.Image = "21";
                                break;
                            case 59:
                                item.Image = "23";
                                break;
                            case 60:
                                item.Image = "25";
                                break;
                            case 61:
                                item.Image = "27";
                                break;
                            case 62:
                                item.Image = "28";
                                break;
                            case 63:
                                item.Image = "29";
                                break;
                            case 64:
                                item.Image = "30";
                                break;
                            case 65:
                                item.Image = "31";
                                break;
                            case 66:
                                item.Image = "32";
                                break;
                            case 67:
                                item.Image = "33";
                                break;
                            case 68:
                                item.Image = "34";
                                break;
                            case 69:
                                item.Image = "35";
                                break;
                            case 70:
                                item.Image = "36";
                                break;
                            case 71:
                                item.Image = "37";
                                break;
                            case 72:
                                item.Image = "38";
                                break;
                            case 73:
                                item.Image = "39";
                                break;
                            case 74:
                                item.Image = "40";
                                break;
                            case 75:
                                item.Image = "41";
                                break;
                            case 76:
                                item.Image = "42";
                                break;
                            default:
                                item.Image = "0";
                                break;
                        }
                        item.Type = 90;
                        item.MacroControlNo = widget.data[0];
                        item.MacroControlCommand = widget.data[1];
                    }
                    else
                    {
                        // Plain output widgets decode data[0..3] the same way as type 33, with
                        // 1-based output and input numbers shifted down by one.
                        item.OutputNo = widget.data[0] - 1;
                        item.CodeRequired = widget.data[1] == 1;
                        if (widget.data[2] == 1)
                        {
                            item.InputNo = widget.data[3] - 1;
                        }
                        else
                        {
                            item.InputNo = -1;
                        }
                    }
                }
                else if (item.Type == 42)
                {
                    // Type 42 reads a single flag from data[0]; every other widget type gets no
                    // data decoding at all.
                    item.ExitLogout = widget.data[0] == 1;
                }

                // The in-memory page list is used only to count capacity; the database link
                // between item and page is PageNo.
                pageItem.Items.Add(item);
                item.Id = Database.Instance.SaveMenuItem(item);

                // Same cursor advance as in ChangeGridSize: wrap to column 0 and move down a row
                // once the last column is used.
                if (column < columnCount - 1)
                {
                    column++;
                }
                else
                {
                    column = 0;
                    row++;
                }
            }

            // Counts all of the site's pages, which here are just the dashboard pages built above,
            // because the site's pages were deleted first. Empty pages are then added until there
            // are ten.
            int pageCount = Database.Instance.GetSitePageItems(site.Id).ToList().Count;
            for (int i = pageCount; i < 10; i++)
            {
                PageItem last = new PageItem()
                {
                    Site = site.Id,
                    Place = 0,
                    No = (byte)i,
                    RowCount = rowCount,
                    ColumnCount = columnCount,
                    Items = new List<MenuItem>()
                };
                Database.Instance.SavePageItem(last);
            }
        }

        /// <summary>
        /// Writes contacts as a CSV file: a header row, then Idx, Name, Phone and Group on each
        /// line. Commas are stripped from name and phone so every line splits back into exactly
        /// four fields; the name "Gate, rear" is written as "Gate rear". A null name or phone
        /// becomes an empty field. FileMode.Create replaces an existing file. Returns 0 on success
        /// and -1 on any exception.
        /// </summary>
        public static int SavePhones(string phonesFile, List<Contact> phones)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(new FileStream(phonesFile, FileMode.Create)))
                {
                    // Header row; GetPhones discards the first line without reading it, so the
                    // text itself is never parsed.
                    writer.WriteLine("Nr,Nazwa,Numer tel.,Grupa");
                    foreach (Contact item in phones)
                    {
                        // Group is a char written with ToString, and it is not stripped, so a
                        // group character of ',' would add a fifth field on reading.
                        string line = item.Idx.ToString() + "," +
                                      (item.Name != null ? item.Name.Replace(",", "") : "") + "," +
                                      (item.Phone != null ? item.Phone.Replace(",", "") : "") + "," +
                                      item.Group.ToString();
                        writer.WriteLine(line);
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads the format SavePhones writes: the header is skipped, blank lines are ignored, and
        /// each other line is split on commas into index, name, phone and group. Every contact gets
        /// Action 2. Any failure returns null, not a partial list: an absent file, a line with
        /// fewer than four fields, a non-numeric or out-of-range index, or a group that isn't
        /// exactly one character.
        /// </summary>
        public static List<Contact> GetPhones(string phonesFile)
        {
            try
            {
                List<Contact> Phones = new List<Contact>();
                using (StreamReader reader = new StreamReader(new FileStream(phonesFile, FileMode.Open)))
                {
                    // Discards the header. An empty file makes the first ReadLine in the loop
                    // return null, so the result is an empty list rather than null.
                    reader.ReadLine();
                    while (true)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }

                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] values = line.Split(',');
                            Phones.Add(new Contact()
                            {
                                Action = 2,
                                Idx = Convert.ToUInt16(values[0]),
                                Name = values[1],
                                Phone = values[2],
                                Group = Convert.ToChar(values[3])
                            });
                        }
                    }
                }
                return Phones;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an AppSettings snapshot for export. It holds every site with its inputs, outputs,
        /// zones, sensors, analog inputs, pages, items and macro actions, plus all parameters.
        /// Names and site fields are VMPC-encoded under password or, when password is null, the
        /// built-in key. With a password, settings.Key holds a BCrypt hash of it made with a fresh
        /// salt; without one, Key is left unset. Returns null on any exception.
        /// </summary>
        public static AppSettings GetSettingsFromDatabase(string password)
        {
            try
            {
                AppSettings settings = new AppSettings();
                string p_key = password;
                if (p_key == null)
                {
                    p_key = vmpcKey;
                }
                else
                {
                    // A new salt on each call means two exports with the same password store
                    // different hashes.
                    settings.Key = BCrypt.Net.BCrypt.HashPassword(p_key, BCrypt.Net.BCrypt.GenerateSalt());
                }
                settings.CreateTime = DateTime.Now;

                var sites = Database.Instance.GetSites();
                foreach (Site site in sites)
                {
                    // The site's Code is cleared in the snapshot, so it is never written out;
                    // SaveSettingsToDatabase clears it again on import.
                    site.Code = null;
                    site.Ip = VMPC.EncodeString(site.Ip, p_key, vmpcVector);
                    site.Name = VMPC.EncodeString(site.Name, p_key, vmpcVector);
                    site.Phone = VMPC.EncodeString(site.Phone, p_key, vmpcVector);
                    site.DevicePhone = VMPC.EncodeString(site.DevicePhone, p_key, vmpcVector);
                    site.CheckPattern = VMPC.EncodeString(site.CheckPattern, p_key, vmpcVector);
                    site.PrepaidPattern = VMPC.EncodeString(site.PrepaidPattern, p_key, vmpcVector);
                    site.TcpCode = VMPC.EncodeString(site.TcpCode, p_key, vmpcVector);
                    site.DeviceId = VMPC.EncodeString(site.DeviceId, p_key, vmpcVector);

                    // The device type is read from the current connection for each site, so every
                    // site in one export is read with the same Neo64 choice.
                    var isNeo64 = SiteConnection.Instance != null && SiteConnection.Instance.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                    var inputs = Database.Instance.GetSiteInputs(site.Id, isNeo64);
                    foreach (Input input in inputs)
                    {
                        input.Name = VMPC.EncodeString(input.Name, p_key, vmpcVector);
                    }
                    site.Inputs = new List<Input>(inputs);

                    var outputs = Database.Instance.GetSiteOutputs(site.Id, isNeo64);
                    foreach (Output output in outputs)
                    {
                        output.Name = VMPC.EncodeString(output.Name, p_key, vmpcVector);
                    }
                    site.Outputs = new List<Output>(outputs);

                    var zones = Database.Instance.GetSiteZones(site.Id, isNeo64);
                    foreach (Zone zone in zones)
                    {
                        zone.Name = VMPC.EncodeString(zone.Name, p_key, vmpcVector);
                    }
                    site.Zones = new List<Zone>(zones);

                    // Neo64 exports the generic sensor list, queried with 2, into Sensors; other
                    // devices export TempSensors instead. Wireless sensors and analog inputs are
                    // exported in both cases.
                    if (isNeo64)
                    {
                        var sensors = Database.Instance.GetSiteSensors(site.Id, 2);
                        foreach (Sensor sensor in sensors)
                        {
                            sensor.Name = VMPC.EncodeString(sensor.Name, p_key, vmpcVector);
                        }
                        site.Sensors = new List<Sensor>(sensors);
                    }
                    else
                    {
                        var tempSensors = Database.Instance.GetSiteTempSensors(site.Id);
                        foreach (TempSensor tempSensor in tempSensors)
                        {
                            tempSensor.Name = VMPC.EncodeString(tempSensor.Name, p_key, vmpcVector);
                        }
                        site.TempSensors = new List<TempSensor>(tempSensors);
                    }

                    var wirelessSensors = Database.Instance.GetSiteWirelessSensors(site.Id);
                    foreach (WirelessSensor sensor in wirelessSensors)
                    {
                        sensor.Name = VMPC.EncodeString(sensor.Name, p_key, vmpcVector);
                    }
                    site.WirelessSensors = new List<WirelessSensor>(wirelessSensors);

                    var analogInputs = Database.Instance.GetSiteAnalogInputs(site.Id);
                    foreach (AnalogInput analogInput in analogInputs)
                    {
                        analogInput.Name = VMPC.EncodeString(analogInput.Name, p_key, vmpcVector);
                    }
                    site.AnalogInputs = new List<AnalogInput>(analogInputs);

                    // Pages of every place are exported, and each page's items are fetched by
                    // place and page number so the page carries them inline.
                    var pages = Database.Instance.GetSitePageItems(site.Id);
                    foreach (PageItem page in pages)
                    {
                        page.Name = VMPC.EncodeString(page.Name, p_key, vmpcVector);
                        var items = Database.Instance.GetMenuItems(site.Id, page.Place, page.No);
                        foreach (MenuItem item in items)
                        {
                            item.Name = VMPC.EncodeString(item.Name, p_key, vmpcVector);
                            // Attaches the set objects that the item's ids refer to, so
                            // SaveMenuItem can insert copies on import.
                            LoadMenuItemDetails(item);
                            // Macro items (type 98) also carry their actions, which are stored
                            // under place 2 with PageNo equal to the macro's id. Each action gets
                            // the same name encoding and set loading.
                            if (item.Type == 98)
                            {
                                item.Actions = Database.Instance.GetMenuItems(item.Site, 2, item.Id).ToList();
                                if (item.Actions != null && item.Actions.Count > 0)
                                {
                                    foreach (var action in item.Actions)
                                    {
                                        action.Name = VMPC.EncodeString(action.Name, p_key, vmpcVector);
                                        LoadMenuItemDetails(action);
                                    }
                                }
                            }
                        }
                        page.Items = new List<MenuItem>(items);
                    }
                    site.PageItems = new List<PageItem>(pages);
                }
                settings.Sites = new List<Site>(sites);

                // Only Key and Vals are encoded; Vali and Vald are exported as stored.
                var parameters = Database.Instance.GetParameters();
                foreach (Parameter parameter in parameters)
                {
                    parameter.Key = VMPC.EncodeString(parameter.Key, p_key, vmpcVector);
                    parameter.Vals = VMPC.EncodeString(parameter.Vals, p_key, vmpcVector);
                }
                settings.Parameters = new List<Parameter>(parameters);
                return settings;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Attaches the set objects an item refers to so they are written inline in the export. Ids
        /// of 0 or less mean no set.
        /// </summary>
        private static void LoadMenuItemDetails(MenuItem item)
        {
            if (item.InputSetId > 0)
            {
                item.InputSet = Database.Instance.GetInputSet(item.InputSetId);
            }
            if (item.OutputSetId > 0)
            {
                item.OutputSet = Database.Instance.GetOutputSet(item.OutputSetId);
            }
            if (item.ZoneSetId > 0)
            {
                item.ZoneSet = Database.Instance.GetZoneSet(item.ZoneSetId);
            }
            // The four sensor-set ids (temperature, humidity, CO2 and HVOC) all resolve through
            // the same GetSensorSet call.
            if (item.TempSensorSetId > 0)
            {
                item.TempSensorSet = Database.Instance.GetSensorSet(item.TempSensorSetId);
            }
            if (item.HumiditySensorSetId > 0)
            {
                item.HumiditySensorSet = Database.Instance.GetSensorSet(item.HumiditySensorSetId);
            }
            if (item.Co2SensorSetId > 0)
            {
                item.Co2SensorSet = Database.Instance.GetSensorSet(item.Co2SensorSetId);
            }
            if (item.HvocSensorSetId > 0)
            {
                item.HvocSensorSet = Database.Instance.GetSensorSet(item.HvocSensorSetId);
            }
            if (item.WirelessSensorSetId > 0)
            {
                item.WirelessSensorSet = Database.Instance.GetWirelessSensorSet(item.WirelessSensorSetId);
            }
            if (item.AnalogInputSetId > 0)
            {
                item.AnalogInputSet = Database.Instance.GetAnalogInputSet(item.AnalogInputSetId);
            }
            if (item.RollerShutterSetId > 0)
            {
                item.RollerShutterSet = Database.Instance.GetRollerShutterSet(item.RollerShutterSetId);
            }
            if (item.RollerShutterGroupSetId > 0)
            {
                item.RollerShutterGroupSet = Database.Instance.GetRollerShutterGroupSet(item.RollerShutterGroupSetId);
            }
        }

        /// <summary>
        /// Deletes every site, parameter, message, log item, device entity, set, page and item,
        /// then writes app.password.mode 0 and an empty app.password. Returns 0, or -1 at the first
        /// exception; deletes already done before that point stay done.
        /// </summary>
        public static int ResetDatabase()
        {
            try
            {
                Database.Instance.DeleteAllSites();
                Database.Instance.DeleteAllParameters();
                Database.Instance.DeleteAllMessages();
                Database.Instance.DeleteAllLogItems();

                Database.Instance.DeleteAllInputs();
                Database.Instance.DeleteAllOutputs();
                Database.Instance.DeleteAllZones();
                Database.Instance.DeleteAllSensors();
                Database.Instance.DeleteAllWirelessSensors();
                Database.Instance.DeleteAllAnalogInputs();
                Database.Instance.DeleteAllInputSets();
                Database.Instance.DeleteAllOutputSets();
                Database.Instance.DeleteAllZoneSets();
                Database.Instance.DeleteAllSensorSets();
                Database.Instance.DeleteAllWirelessSensorSets();
                Database.Instance.DeleteAllAnalogInputSets();
                Database.Instance.DeleteAllRollerShutterSets();
                Database.Instance.DeleteAllRollerShutterGroupSets();
                Database.Instance.DeleteAllPageItems();
                Database.Instance.DeleteAllMenuItems();

                // These two writes come after DeleteAllParameters, so they are the only parameters
                // left after a successful reset.
                Database.Instance.SaveIntParameter("app.password.mode", 0);
                Database.Instance.SaveStringParameter("app.password", "");
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Imports an AppSettings snapshot, decoding with password or the built-in key, which must
        /// match the key used at export. It deletes all entity, set, page and item rows but keeps
        /// sites, parameters, messages and logs. It then merges sites by DeviceId and inserts their
        /// contents as new rows. Returns 0, or -1 on any exception; deletes and saves done before a
        /// failure remain.
        /// </summary>
        public static int SaveSettingsToDatabase(AppSettings settings, string password, int[] widgetIds)
        {
            try
            {
                string p_key = password;
                if (p_key == null)
                {
                    p_key = vmpcKey;
                }

                // Sites are not deleted, so a stored site absent from the import keeps its row but
                // loses its pages, items and entities.
                Database.Instance.DeleteAllInputs();
                Database.Instance.DeleteAllOutputs();
                Database.Instance.DeleteAllZones();
                Database.Instance.DeleteAllSensors();
                Database.Instance.DeleteAllWirelessSensors();
                Database.Instance.DeleteAllAnalogInputs();
                Database.Instance.DeleteAllInputSets();
                Database.Instance.DeleteAllOutputSets();
                Database.Instance.DeleteAllZoneSets();
                Database.Instance.DeleteAllSensorSets();
                Database.Instance.DeleteAllWirelessSensorSets();
                Database.Instance.DeleteAllAnalogInputSets();
                Database.Instance.DeleteAllRollerShutterSets();
                Database.Instance.DeleteAllRollerShutterGroupSets();
                Database.Instance.DeleteAllPageItems();
                Database.Instance.DeleteAllMenuItems();

                foreach (Site site in settings.Sites)
                {
                    site.Code = null;
                    // Each field is decoded with the same key and vector that
                    // GetSettingsFromDatabase encoded it with.
                    site.Ip = VMPC.DecodeString(site.Ip, p_key, vmpcVector);
                    site.Name = VMPC.DecodeString(site.Name, p_key, vmpcVector);
                    site.Phone = VMPC.DecodeString(site.Phone, p_key, vmpcVector);
                    site.DevicePhone = VMPC.DecodeString(site.DevicePhone, p_key, vmpcVector);
                    site.CheckPattern = VMPC.DecodeString(site.CheckPattern, p_key, vmpcVector);
                    site.PrepaidPattern = VMPC.DecodeString(site.PrepaidPattern, p_key, vmpcVector);
                    site.TcpCode = VMPC.DecodeString(site.TcpCode, p_key, vmpcVector);
                    site.DeviceId = VMPC.DecodeString(site.DeviceId, p_key, vmpcVector);

                    // A site with no DeviceId after decoding is skipped together with all its
                    // contents. Otherwise a stored site with the same DeviceId lends its id, so
                    // the imported data lands on that row; a new site starts at Id 0 and takes the
                    // id SaveSite returns.
                    if (!string.IsNullOrEmpty(site.DeviceId))
                    {
                        var old_site = Database.Instance.GetSiteByDeviceId(site.DeviceId);
                        if (old_site != null)
                        {
                            site.Id = old_site.Id;
                        }
                        else
                        {
                            site.Id = 0;
                        }
                        site.Id = Database.Instance.SaveSite(site);

                        if (site.Inputs != null && site.Inputs.Count > 0)
                        {
                            foreach (Input input in site.Inputs)
                            {
                                // Child rows are inserted fresh with Id 0 and pointed at the site
                                // id chosen above, which may be new.
                                input.Id = 0;
                                input.Name = VMPC.DecodeString(input.Name, p_key, vmpcVector);
                                input.Site = site.Id;
                                Database.Instance.SaveInput(input);
                            }
                        }
                        if (site.Outputs != null && site.Outputs.Count > 0)
                        {
                            foreach (Output output in site.Outputs)
                            {
                                output.Id = 0;
                                output.Name = VMPC.DecodeString(output.Name, p_key, vmpcVector);
                                output.Site = site.Id;
                                Database.Instance.SaveOutput(output);
                            }
                        }
                        if (site.Zones != null && site.Zones.Count > 0)
                        {
                            foreach (Zone zone in site.Zones)
                            {
                                zone.Id = 0;
                                zone.Name = VMPC.DecodeString(zone.Name, p_key, vmpcVector);
                                zone.Site = site.Id;
                                Database.Instance.SaveZone(zone);
                            }
                        }
                        if (site.Sensors != null && site.Sensors.Count > 0)
                        {
                            foreach (Sensor sensor in site.Sensors)
                            {
                                sensor.Id = 0;
                                sensor.Name = VMPC.DecodeString(sensor.Name, p_key, vmpcVector);
                                sensor.Site = site.Id;
                                Database.Instance.SaveSensor(sensor);
                            }
                        }
                        if (site.TempSensors != null && site.TempSensors.Count > 0)
                        {
                            foreach (TempSensor tempSensor in site.TempSensors)
                            {
                                tempSensor.Id = 0;
                                tempSensor.Name = VMPC.DecodeString(tempSensor.Name, p_key, vmpcVector);
                                tempSensor.Site = site.Id;
                                Database.Instance.SaveTempSensor(tempSensor);
                            }
                        }
                        if (site.WirelessSensors != null && site.WirelessSensors.Count > 0)
                        {
                            foreach (WirelessSensor sensor in site.WirelessSensors)
                            {
                                sensor.Id = 0;
                                sensor.Name = VMPC.DecodeString(sensor.Name, p_key, vmpcVector);
                                sensor.Site = site.Id;
                                Database.Instance.SaveWirelessSensor(sensor);
                            }
                        }
                        if (site.AnalogInputs != null && site.AnalogInputs.Count > 0)
                        {
                            foreach (AnalogInput analogInput in site.AnalogInputs)
                            {
                                analogInput.Id = 0;
                                analogInput.Name = VMPC.DecodeString(analogInput.Name, p_key, vmpcVector);
                                analogInput.Site = site.Id;
                                Database.Instance.SaveAnalogInput(analogInput);
                            }
                        }

                        // site.PageItems must not be null for a site with a DeviceId, unlike the
                        // entity lists above, which are checked for null.
                        foreach (PageItem page in site.PageItems)
                        {
                            // Place 3 pages are restored only when their number appears in
                            // widgetIds; pages of every other place are restored unconditionally.
                            // widgetIds must not be null when the import contains a place-3 page,
                            // because Contains would throw and the import would return -1.
                            if (page.Place != 3 || widgetIds.Contains(page.No))
                            {
                                page.Id = 0;
                                page.Site = site.Id;
                                page.Name = VMPC.DecodeString(page.Name, p_key, vmpcVector);
                                foreach (MenuItem item in page.Items)
                                {
                                    item.Site = site.Id;
                                    item.Name = VMPC.DecodeString(item.Name, p_key, vmpcVector);
                                    // The item is inserted before its actions, so item.Id already
                                    // holds the new id when each action's PageNo is set to it.
                                    SaveMenuItem(item);
                                    if (item.Type == 98 && item.Actions != null)
                                    {
                                        foreach (var action in item.Actions)
                                        {
                                            action.Site = site.Id;
                                            action.Name = VMPC.DecodeString(action.Name, p_key, vmpcVector);
                                            action.PageNo = item.Id;
                                            SaveMenuItem(action);
                                        }
                                    }
                                }
                                // The page row is saved after its items, with Id 0, so it is
                                // inserted as a new row.
                                Database.Instance.SavePageItem(page);
                            }
                        }
                    }
                }

                foreach (var parameter in settings.Parameters)
                {
                    // Parameters are decoded and saved one by one. Stored parameters not present
                    // in the import are kept, since none were deleted above.
                    parameter.Key = VMPC.DecodeString(parameter.Key, p_key, vmpcVector);
                    parameter.Vals = VMPC.DecodeString(parameter.Vals, p_key, vmpcVector);
                    Database.Instance.SaveParameter(parameter);
                }

                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Inserts an imported item and copies of its sets. A set id greater than 0 signals that
        /// the matching inline set object is present, as LoadMenuItemDetails attached it at export.
        /// That object is inserted with Id 0 under the item's site, and its new id replaces the old
        /// one. A positive id with a null set object throws.
        /// </summary>
        private static void SaveMenuItem(MenuItem item)
        {
            // Zeroing the id first means the final SaveMenuItem inserts a new row instead of
            // reusing the exported id.
            item.Id = 0;
            if (item.InputSetId > 0)
            {
                InputSet set = item.InputSet;
                set.Id = 0;
                set.Site = item.Site;
                item.InputSetId = Database.Instance.SaveInputSet(set);
            }
            if (item.OutputSetId > 0)
            {
                OutputSet set = item.OutputSet;
                set.Id = 0;
                set.Site = item.Site;
                item.OutputSetId = Database.Instance.SaveOutputSet(set);
            }
            if (item.ZoneSetId > 0)
            {
                ZoneSet set = item.ZoneSet;
                set.Id = 0;
                set.Site = item.Site;
                item.ZoneSetId = Database.Instance.SaveZoneSet(set);
            }
            if (item.TempSensorSetId > 0)
            {
                SensorSet set = item.TempSensorSet;
                set.Id = 0;
                set.Site = item.Site;
                item.TempSensorSetId = Database.Instance.SaveSensorSet(set);
            }
            if (item.HumiditySensorSetId > 0)
            {
                SensorSet set = item.HumiditySensorSet;
                set.Id = 0;
                set.Site = item.Site;
                item.HumiditySensorSetId = Database.Instance.SaveSensorSet(set);
            }
            if (item.Co2SensorSetId > 0)
            {
                SensorSet set = item.Co2SensorSet;
                set.Id = 0;
                set.Site = item.Site;
                item.Co2SensorSetId = Database.Instance.SaveSensorSet(set);
            }
            if (item.HvocSensorSetId > 0)
            {
                SensorSet set = item.HvocSensorSet;
                set.Id = 0;
                set.Site = item.Site;
                item.HvocSensorSetId = Database.Instance.SaveSensorSet(set);
            }
            if (item.WirelessSensorSetId > 0)
            {
                WirelessSensorSet set = item.WirelessSensorSet;
                set.Id = 0;
                set.Site = item.Site;
                item.WirelessSensorSetId = Database.Instance.SaveWirelessSensorSet(set);
            }
            if (item.AnalogInputSetId > 0)
            {
                AnalogInputSet set = item.AnalogInputSet;
                set.Id = 0;
                set.Site = item.Site;
                item.AnalogInputSetId = Database.Instance.SaveAnalogInputSet(set);
            }
            if (item.RollerShutterSetId > 0)
            {
                RollerShutterSet set = item.RollerShutterSet;
                set.Id = 0;
                set.Site = item.Site;
                item.RollerShutterSetId = Database.Instance.SaveRollerShutterSet(set);
            }
            if (item.RollerShutterGroupSetId > 0)
            {
                RollerShutterGroupSet set = item.RollerShutterGroupSet;
                set.Id = 0;
                set.Site = item.Site;
                item.RollerShutterGroupSetId = Database.Instance.SaveRollerShutterGroupSet(set);
            }
            item.Id = Database.Instance.SaveMenuItem(item);
        }

        /// <summary>
        /// Prepares an item, its attached sets and, for macros, its actions to be inserted as
        /// copies. Every id and set-id field is zeroed in memory only; nothing is written to the
        /// database. The set objects themselves are kept so AddMenuItem can insert them.
        /// </summary>
        public static void ResetMenuItem(MenuItem item)
        {
            item.Id = 0;
            item.InputSetId = 0;
            if (item.InputSet != null)
            {
                item.InputSet.Id = 0;
            }

            item.OutputSetId = 0;
            if (item.OutputSet != null)
            {
                item.OutputSet.Id = 0;
            }

            item.ZoneSetId = 0;
            if (item.ZoneSet != null)
            {
                item.ZoneSet.Id = 0;
            }

            item.TempSensorSetId = 0;
            if (item.TempSensorSet != null)
            {
                item.TempSensorSet.Id = 0;
            }

            item.HumiditySensorSetId = 0;
            if (item.HumiditySensorSet != null)
            {
                item.HumiditySensorSet.Id = 0;
            }

            item.Co2SensorSetId = 0;
            if (item.Co2SensorSet != null)
            {
                item.Co2SensorSet.Id = 0;
            }

            item.HvocSensorSetId = 0;
            if (item.HvocSensorSet != null)
            {
                item.HvocSensorSet.Id = 0;
            }

            item.WirelessSensorSetId = 0;
            if (item.WirelessSensorSet != null)
            {
                item.WirelessSensorSet.Id = 0;
            }

            item.AnalogInputSetId = 0;
            if (item.AnalogInputSet != null)
            {
                item.AnalogInputSet.Id = 0;
            }

            item.RollerShutterSetId = 0;
            if (item.RollerShutterSet != null)
            {
                item.RollerShutterSet.Id = 0;
            }

            item.RollerShutterGroupSetId = 0;
            if (item.RollerShutterGroupSet != null)
            {
                item.RollerShutterGroupSet.Id = 0;
            }
            // Actions are reset recursively, so a macro copied this way brings along copies of all
            // its actions.
            if (item.Type == 98 && item.Actions != null)
            {
                foreach (MenuItem action in item.Actions)
                {
                    ResetMenuItem(action);
                }
            }
        }

        /// <summary>
        /// Inserts every set object attached to the item, deciding by whether the object is
        /// non-null rather than by its id, and stores the new set ids. It then inserts the item,
        /// and finally each macro action with PageNo set to the macro's new id, recursively.
        /// item.Id is passed to SaveMenuItem as it stands; ResetMenuItem zeroes it beforehand when
        /// a copy is wanted.
        /// </summary>
        public static void AddMenuItem(MenuItem item)
        {
            if (item.InputSet != null)
            {
                item.InputSet.Id = 0;
                int setId = Database.Instance.SaveInputSet(item.InputSet);
                item.InputSetId = setId;
            }
            if (item.OutputSet != null)
            {
                item.OutputSet.Id = 0;
                int setId = Database.Instance.SaveOutputSet(item.OutputSet);
                item.OutputSetId = setId;
            }
            if (item.ZoneSet != null)
            {
                item.ZoneSet.Id = 0;
                int setId = Database.Instance.SaveZoneSet(item.ZoneSet);
                item.ZoneSetId = setId;
            }
            if (item.TempSensorSet != null)
            {
                item.TempSensorSet.Id = 0;
                int setId = Database.Instance.SaveSensorSet(item.TempSensorSet);
                item.TempSensorSetId = setId;
            }
            if (item.HumiditySensorSet != null)
            {
                item.HumiditySensorSet.Id = 0;
                int setId = Database.Instance.SaveSensorSet(item.HumiditySensorSet);
                item.HumiditySensorSetId = setId;
            }
            if (item.Co2SensorSet != null)
            {
                item.Co2SensorSet.Id = 0;
                int setId = Database.Instance.SaveSensorSet(item.Co2SensorSet);
                item.Co2SensorSetId = setId;
            }
            if (item.HvocSensorSet != null)
            {
                item.HvocSensorSet.Id = 0;
                int setId = Database.Instance.SaveSensorSet(item.HvocSensorSet);
                item.HvocSensorSetId = setId;
            }
            if (item.WirelessSensorSet != null)
            {
                item.WirelessSensorSet.Id = 0;
                int setId = Database.Instance.SaveWirelessSensorSet(item.WirelessSensorSet);
                item.WirelessSensorSetId = setId;
            }
            if (item.AnalogInputSet != null)
            {
                item.AnalogInputSet.Id = 0;
                int setId = Database.Instance.SaveAnalogInputSet(item.AnalogInputSet);
                item.AnalogInputSetId = setId;
            }
            if (item.RollerShutterSet != null)
            {
                item.RollerShutterSet.Id = 0;
                int setId = Database.Instance.SaveRollerShutterSet(item.RollerShutterSet);
                item.RollerShutterSetId = setId;
            }
            if (item.RollerShutterGroupSet != null)
            {
                item.RollerShutterGroupSet.Id = 0;
                int setId = Database.Instance.SaveRollerShutterGroupSet(item.RollerShutterGroupSet);
                item.RollerShutterGroupSetId = setId;
            }
            item.Id = Database.Instance.SaveMenuItem(item);
            // Actions are added after the macro because their PageNo needs the macro's newly
            // assigned id.
            if (item.Type == 98 && item.Actions != null)
            {
                foreach (MenuItem action in item.Actions)
                {
                    // Each action's id is zeroed here so it is inserted as a new row, even when
                    // ResetMenuItem was not called first.
                    action.Id = 0;
                    action.PageNo = item.Id;
                    AddMenuItem(action);
                }
            }
        }

        /// <summary>
        /// Deletes an item together with the sets it refers to. Macros (type 98) first delete their
        /// actions, found by place 2 and the macro's id, recursively. Each set id is zeroed on the
        /// in-memory item after its delete, so the object no longer points at removed rows.
        /// </summary>
        public static void DeleteMenuItem(MenuItem item)
        {
            if (item.Type == 98)
            {
                // Actions are read while the macro row still exists, keyed by its current id.
                var items = Database.Instance.GetMenuItems(item.Site, 2, item.Id);
                foreach (MenuItem action in items)
                {
                    DeleteMenuItem(action);
                }
            }
            if (item.InputSetId > 0)
            {
                Database.Instance.DeleteInputSet(item.InputSetId);
                item.InputSetId = 0;
            }
            if (item.OutputSetId > 0)
            {
                Database.Instance.DeleteOutputSet(item.OutputSetId);
                item.OutputSetId = 0;
            }
            if (item.ZoneSetId > 0)
            {
                Database.Instance.DeleteZoneSet(item.ZoneSetId);
                item.ZoneSetId = 0;
            }
            if (item.TempSensorSetId > 0)
            {
                Database.Instance.DeleteSensorSet(item.TempSensorSetId);
                item.TempSensorSetId = 0;
            }
            if (item.HumiditySensorSetId > 0)
            {
                Database.Instance.DeleteSensorSet(item.HumiditySensorSetId);
                item.HumiditySensorSetId = 0;
            }
            if (item.Co2SensorSetId > 0)
            {
                Database.Instance.DeleteSensorSet(item.Co2SensorSetId);
                item.Co2SensorSetId = 0;
            }
            if (item.HvocSensorSetId > 0)
            {
                Database.Instance.DeleteSensorSet(item.HvocSensorSetId);
                item.HvocSensorSetId = 0;
            }
            if (item.WirelessSensorSetId > 0)
            {
                Database.Instance.DeleteWirelessSensorSet(item.WirelessSensorSetId);
                item.WirelessSensorSetId = 0;
            }
            if (item.AnalogInputSetId > 0)
            {
                Database.Instance.DeleteAnalogInputSet(item.AnalogInputSetId);
                item.AnalogInputSetId = 0;
            }
            if (item.RollerShutterSetId > 0)
            {
                Database.Instance.DeleteRollerShutterSet(item.RollerShutterSetId);
                item.RollerShutterSetId = 0;
            }
            if (item.RollerShutterGroupSetId > 0)
            {
                Database.Instance.DeleteRollerShutterGroupSet(item.RollerShutterGroupSetId);
                item.RollerShutterGroupSetId = 0;
            }
            // The item row goes last, after its actions and sets, so nothing left behind still
            // references it.
            Database.Instance.DeleteMenuItem(item.Id);
        }

        /// <summary>
        /// Writes settings as indented Json.NET text followed by a newline. Disposing the
        /// StreamWriter also closes the caller's stream, so that stream can't be used afterwards.
        /// Serialization and write errors are not caught here.
        /// </summary>
        public static void SaveSettingsToStream(AppSettings settings, Stream stream)
        {
            var settingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.WriteLine(settingsJson);
            }
        }

        /// <summary>
        /// Reads the stream line by line and joins the lines without separators before Json.NET
        /// parses them. That is harmless for the indented JSON SaveSettingsToStream writes, because
        /// its line breaks fall only between tokens and JSON strings escape their own newlines. The
        /// stream is closed when the reader is disposed, and any read or parse error returns null.
        /// </summary>
        public static AppSettings GetSettingsFromStream(Stream stream)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                using (StreamReader reader = new StreamReader(stream))
                {
                    while (true)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        builder.Append(line);
                    }
                }
                AppSettings settings = Newtonsoft.Json.JsonConvert.DeserializeObject<AppSettings>(builder.ToString());
                return settings;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets NotificationCfgChanged on every stored site and saves each one individually, with
        /// one write per site.
        /// </summary>
        public static void MarkConfigurationChange()
        {
            var sites = Database.Instance.GetSites();
            foreach (var site in sites)
            {
                site.NotificationCfgChanged = true;
                Database.Instance.SaveSite(site);
            }
        }
    }
}
