/*
 * Keeps the postal inventory data in one JSON file under the user's local application data folder,
 * and mirrors it to a remote admin server. Initialize must run first: it fixes the file path,
 * loads or creates the data, starts the dashboard server and starts a timer that syncs in the
 * background. Every SaveDatabase writes the file, raises OnDataChanged and queues a background
 * sync, so timer syncs, save syncs and manual syncs can overlap and are serialized through
 * syncLock and IsSyncing. License state lives in DB.License: IsWriteAllowed reads the trial
 * window, and ValidateAndRedeemKey redeems a key online first, then falls back to local checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TALDARIO.PostalInventory.Native
{
    /// <summary>
    /// Static holder of the single in-memory database; nothing here works until Initialize has set
    /// dbFilePath and DB.
    /// </summary>
    public static class Repository
    {
        /// <summary>
        /// Full path of the JSON data file, set once in Initialize; LoadDatabase and SaveDatabase
        /// read and write only this path.
        /// </summary>
        private static string dbFilePath;
        /// <summary>
        /// Guards IsSyncing and is the monitor that waiting manual syncs sleep on until a running
        /// sync pulses it.
        /// </summary>
        private static object syncLock = new object();
        /// <summary>
        /// Kept in a static field so the running timer stays referenced for the life of the
        /// process.
        /// </summary>
        private static Timer syncTimer;

        /// <summary>
        /// Null until Initialize runs; LoadDatabase replaces the whole object, so callers should
        /// read DB again rather than keep an old reference.
        /// </summary>
        public static PostalDatabase DB { get; private set; }
        /// <summary>
        /// Raised on the thread that called SaveDatabase, after the file write and before the
        /// background sync is queued.
        /// </summary>
        public static event Action OnDataChanged;
        /// <summary>
        /// Raised by PerformSyncToServer, which the timer and the queued calls run on pool threads,
        /// so UI subscribers must marshal back themselves.
        /// </summary>
        public static event Action<bool, string> OnSyncStatusChanged;
        /// <summary>
        /// Set true only after an HTTP 200 from the sync endpoint and false after any sync
        /// exception; it starts false.
        /// </summary>
        public static bool IsOnline { get; private set; }
        public static string LastSyncTime { get; private set; }
        /// <summary>
        /// True while one PerformSyncToServer call holds the sync slot; changed only inside
        /// syncLock.
        /// </summary>
        public static bool IsSyncing { get; private set; }

        /// <summary>
        /// Startup order matters: the path must be set before LoadDatabase, and DB must exist
        /// before the device id is written into DB.License and before the timer can fire a sync.
        /// </summary>
        public static void Initialize()
        {
            string appData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TALDARIO",
                "PostalInventory");

            // CreateDirectory makes the nested folders in one call when they are missing.
            if (!Directory.Exists(appData))
            {
                Directory.CreateDirectory(appData);
            }

            // Check local directory of executable for a bundled database seed. It is copied into
            // the local data folder on the first start, as the install folder may not be writable.
            string localSeedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "postal_store.json");
            dbFilePath = Path.Combine(appData, "postal_store.json");
            // The copy only happens when no data file exists yet, so a user's existing data is
            // never overwritten by the bundled file.
            if (File.Exists(localSeedPath) && !File.Exists(dbFilePath))
            {
                File.Copy(localSeedPath, dbFilePath);
            }

            // LoadDatabase either returns with DB set or throws an IOException, which ends
            // Initialize before the web server and timer start.
            LoadDatabase();
            // Already done inside LoadDatabase on both of its paths; calling it again changes
            // nothing because the stored id then carries the WIN11-NODE- prefix with the same
            // computed value.
            GenerateHardwareDeviceId();

            // Start built-in dashboard server on port 5173
            LocalWebServer.StartIfAvailable(5173);

            // Start quiet background auto-sync timer (every 6 seconds)
            syncTimer = new Timer(CheckAutoSync, null, 1500, 6000);
        }

        /// <summary>
        /// Reads the data file and fills in missing settings, attached offices and device id; with
        /// no file, or a file that deserializes to null, it builds the sample database and saves it
        /// at once.
        /// </summary>
        private static void LoadDatabase()
        {
            if (File.Exists(dbFilePath))
            {
                try
                {
                    string json = File.ReadAllText(dbFilePath);
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // Lifts the serializer's default length cap so a large data file can still be
                    // read.
                    serializer.MaxJsonLength = int.MaxValue;

                    DB = serializer.Deserialize<PostalDatabase>(json);
                    // A file whose JSON is the literal null deserializes to null without throwing,
                    // so it falls through to the sample data below, and SaveDatabase then
                    // overwrites the file.
                    if (DB != null)
                    {
                        if (DB.Settings == null) DB.Settings = new OfficeSettings();
                        DB.Settings.EnsureDefaults();
                        EnsureAttachedOfficesDefaults();
                        GenerateHardwareDeviceId();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A data file that is there but can't be read stops the start and is left
                    // as it is, rather than being replaced by the sample data below.
                    throw new IOException("The data file " + dbFilePath + " could not be read and has been left as it is.\n\n" + ex.Message, ex);
                }
            }

            // Initialize default database
            DB = CreateDefaultDatabase();
            // The sample database is normalized the same way as a loaded one, so both paths leave
            // DB with settings, attached offices and the office name list filled in.
            if (DB.Settings == null) DB.Settings = new OfficeSettings();
            DB.Settings.EnsureDefaults();
            EnsureAttachedOfficesDefaults();
            GenerateHardwareDeviceId();
            // Writing the new file here also fires OnDataChanged and queues a sync, even during
            // startup.
            SaveDatabase();
        }

        /// <summary>
        /// Serializes all of DB and replaces the file contents, then notifies listeners and starts
        /// a sync; any failure, including one thrown by an OnDataChanged handler, is shown in a
        /// message box and not rethrown.
        /// </summary>
        public static void SaveDatabase()
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;

                string json = serializer.Serialize(DB);
                File.WriteAllText(dbFilePath, json);

                // Runs only after the write succeeded, so listeners see data that is already on
                // disk.
                if (OnDataChanged != null)
                {
                    OnDataChanged();
                }

                // Auto sync instantly on changes
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object s) {
                    PerformSyncToServer(false, null);
                });
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("The data could not be saved to " + dbFilePath + ".\n\n" + ex.Message, "Save Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds a device id from the machine name, user name and processor count, so it depends
        /// on those three values and on the runtime's string hash.
        /// </summary>
        public static string GetHardwareDeviceId()
        {
            // Bind to the Windows machine name, user name and processor count
            // of this installation computer.
            string rawHardwareString = Environment.MachineName + Environment.UserName + Environment.ProcessorCount;
            // Math.Abs keeps the value non-negative, so it formats as plain hex digits rather than
            // a two's complement pattern.
            int hash = Math.Abs(rawHardwareString.GetHashCode());
            // X8 pads to eight upper-case hex digits, so a hash of 255 gives "000000FF" and the id
            // "WIN11-NODE-000000FF"; Substring keeps all eight characters.
            return "WIN11-NODE-" + hash.ToString("X8").Substring(0, 8);
        }

        /// <summary>
        /// Rewrites DB.License.DeviceId to the current machine id when it is empty or carries
        /// either of the two known prefixes; an id in any other form is kept.
        /// </summary>
        private static void GenerateHardwareDeviceId()
        {
            string hardwareId = GetHardwareDeviceId();
            // Clear any old/incorrect device IDs like WIN11-POSTAL- automatically on launch
            if (String.IsNullOrEmpty(DB.License.DeviceId) || 
                DB.License.DeviceId.StartsWith("WIN11-POSTAL-") || 
                DB.License.DeviceId.StartsWith("WIN11-NODE-"))
            {
                DB.License.DeviceId = hardwareId;
            }
        }

        // Automatically structure attached offices and names to preserve backwards compatibility
        public static void EnsureAttachedOfficesDefaults()
        {
            if (DB.AttachedOffices == null) DB.AttachedOffices = new List<AttachedOffice>();
            if (DB.Offices == null) DB.Offices = new List<string>();

            // Sample offices are added only when the list is empty, so a user who has any attached
            // office of their own never gets the samples mixed in.
            if (DB.AttachedOffices.Count == 0)
            {
                DB.AttachedOffices.Add(new AttachedOffice {
                    Id = "off-1", Name = "Northfield Branch Unit", Type = "Branch", Pincode = "670307",
                    OfficerInCharge = "A. B. Sample", Designation = "Branch Manager",
                    ContactPhone = "+91 90000 00001", ContactEmail = "northfield@example.com", Address = "Northfield Main Road - 670307", Active = true
                });
                DB.AttachedOffices.Add(new AttachedOffice {
                    Id = "off-2", Name = "Valley Field Station", Type = "Field", Pincode = "670141",
                    OfficerInCharge = "C. D. Sample", Designation = "Store In-Charge",
                    ContactPhone = "+91 90000 00002", ContactEmail = "valley@example.com", Address = "Valley Point Station - 670141", Active = true
                });
                DB.AttachedOffices.Add(new AttachedOffice {
                    Id = "off-3", Name = "Eastwood Zonal Depot", Type = "Zonal", Pincode = "670702",
                    OfficerInCharge = "E. F. Sample", Designation = "Deputy Manager",
                    ContactPhone = "+91 90000 00003", ContactEmail = "eastwood@example.com", Address = "Eastwood Cross - 670702", Active = true
                });
                DB.AttachedOffices.Add(new AttachedOffice {
                    Id = "off-4", Name = "City Center Station", Type = "Branch", Pincode = "670006",
                    OfficerInCharge = "G. H. Sample", Designation = "Station Officer",
                    ContactPhone = "+91 90000 00004", ContactEmail = "city@example.com", Address = "City Center Complex - 670006", Active = true
                });
                DB.AttachedOffices.Add(new AttachedOffice {
                    Id = "off-5", Name = "South Hills Branch", Type = "Branch", Pincode = "670008",
                    OfficerInCharge = "J. K. Sample", Designation = "Branch Officer",
                    ContactPhone = "+91 90000 00005", ContactEmail = "southhills@example.com", Address = "South Hills Station - 670008", Active = true
                });
            }

            SyncOfficeNamesList();
        }

        /// <summary>
        /// Adds the name of each active attached office to DB.Offices when it is not already there;
        /// it never removes names. With Offices ["A"] and attached active "A" and "B" plus inactive
        /// "C", Offices becomes ["A", "B"]. The name match is exact and case-sensitive.
        /// </summary>
        public static void SyncOfficeNamesList()
        {
            if (DB.AttachedOffices == null) return;
            if (DB.Offices == null) DB.Offices = new List<string>();

            foreach (AttachedOffice off in DB.AttachedOffices)
            {
                if (off.Active && !String.IsNullOrWhiteSpace(off.Name) && !DB.Offices.Contains(off.Name))
                {
                    DB.Offices.Add(off.Name);
                }
            }
        }

        // Triggering an explicit user-facing synchronization in background
        public static void TriggerManualSync()
        {
            TriggerManualSync(null);
        }

        /// <summary>
        /// Queues a manual sync on a pool thread and returns at once; onComplete is then called on
        /// that pool thread, and only when the sync finishes with HTTP 200 or with an exception.
        /// </summary>
        public static void TriggerManualSync(Action<bool, string> onComplete)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object s) {
                PerformSyncToServer(true, onComplete);
            });
        }

        /// <summary>
        /// Timer callback: first run 1500 ms after Initialize, then every 6000 ms, as an automatic
        /// sync that is skipped while another sync is running.
        /// </summary>
        private static void CheckAutoSync(object state)
        {
            PerformSyncToServer(false, null);
        }

        // Web Admin Sync transmitter
        public static void PerformSyncToServer(bool isManual, Action<bool, string> onComplete)
        {
            lock (syncLock)
            {
                // A manual sync waits for a running one to end, so that it still runs and answers
                // its caller; an automatic one is skipped.
                while (isManual && IsSyncing) Monitor.Wait(syncLock);
                // Only an automatic sync can reach this return, since a manual one has waited
                // until IsSyncing was false.
                if (IsSyncing) return;
                IsSyncing = true;
            }

            try
            {
                string serverUrl = DB.Settings.ServerUrl;
                if (String.IsNullOrWhiteSpace(serverUrl)) serverUrl = "https://inventory-admin.example";
                string endpoint = serverUrl.TrimEnd('/') + "/api/sync";

                // Build JSON payload representing complete state
                var payloadObj = new System.Collections.Generic.Dictionary<string, object>();
                payloadObj["deviceId"] = DB.License.DeviceId;
                payloadObj["officeName"] = DB.Settings.OfficeName;
                payloadObj["circle"] = DB.Settings.Circle;
                payloadObj["pincode"] = DB.Settings.Pincode;
                payloadObj["division"] = DB.Settings.DivisionName;
                payloadObj["officerName"] = DB.Settings.UserName;
                payloadObj["designation"] = DB.Settings.Designation;
                payloadObj["phone"] = DB.Settings.MobileNumber;
                payloadObj["email"] = DB.Settings.Email;
                payloadObj["emailVerified"] = DB.Settings.EmailVerified;
                payloadObj["address"] = DB.Settings.Address;
                // Reports the attached office count, falls back to the plain name list count when
                // that list is null, and to 0 when both are null.
                payloadObj["attachedOfficesCount"] = (DB.AttachedOffices != null) ? DB.AttachedOffices.Count : (DB.Offices != null ? DB.Offices.Count : 0);
                payloadObj["attachedOffices"] = DB.AttachedOffices;

                // License snapshot
                var licObj = new System.Collections.Generic.Dictionary<string, object>();
                licObj["deviceId"] = DB.License.DeviceId;
                licObj["status"] = DB.License.Status;
                licObj["plan"] = DB.License.Plan;
                licObj["licenseKey"] = DB.License.LicenseKey;
                licObj["trialStartedAt"] = DB.License.TrialStartedAt;
                licObj["expiresAt"] = DB.License.ExpiresAt;
                licObj["activatedAt"] = DB.License.ActivatedAt;
                payloadObj["license"] = licObj;

                // Metrics stats
                var statsObj = new System.Collections.Generic.Dictionary<string, object>();
                int totalStock = 0;
                // Counting happens while holding a lock on the DB object, so code elsewhere that
                // locks DB while changing the lists cannot change them midway through the count.
                lock (DB)
                {
                    statsObj["categoriesCount"] = (DB.Categories != null) ? DB.Categories.Count : 0;
                    statsObj["itemsCount"] = (DB.Items != null) ? DB.Items.Count : 0;
                    if (DB.Items != null)
                    {
                        foreach (var itm in DB.Items)
                        {
                            // With the sample items, the stocks 3, 3, 5, 4 and 40 add up to 55.
                            totalStock += itm.Stock;
                        }
                    }
                    statsObj["totalStock"] = totalStock;
                    statsObj["purchasesCount"] = (DB.Purchases != null) ? DB.Purchases.Count : 0;
                    statsObj["suppliesCount"] = (DB.Supplies != null) ? DB.Supplies.Count : 0;
                    statsObj["historySheetsCount"] = (DB.HistorySheets != null) ? DB.HistorySheets.Count : 0;
                    statsObj["attachedOfficesCount"] = (DB.AttachedOffices != null) ? DB.AttachedOffices.Count : 0;
                }
                payloadObj["stats"] = statsObj;

                // Full database chunk for complete mirror backup
                payloadObj["fullDatabase"] = DB;

                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                // The payload nests the full DB, so its size grows with the whole data set, which
                // is why MaxJsonLength is raised.
                string jsonPayload = serializer.Serialize(payloadObj);

                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(endpoint);
                req.Method = "POST";
                req.ContentType = "application/json; charset=utf-8";
                // HttpWebRequest.Timeout is in milliseconds, so the request gives up after five
                // seconds and lands in the catch block as offline.
                req.Timeout = 5000; // fast 5 sec timeout

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonPayload);
                req.ContentLength = bytes.Length;

                using (System.IO.Stream stream = req.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                // GetResponse throws a WebException for 4xx and 5xx replies, so those go to the
                // catch block; a 2xx other than 200 leaves IsOnline unchanged and calls neither
                // OnSyncStatusChanged nor onComplete.
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)req.GetResponse())
                {
                    // Status flags and the callbacks are updated only for an exact 200 reply.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Read response back from server to detect remote overrides (e.g., Admin Panel manual revocations)
                        try {
                            using (System.IO.StreamReader rdr = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8)) {
                                string jsonResp = rdr.ReadToEnd();
                                var respObj = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(jsonResp);
                                if (respObj != null && respObj.ContainsKey("licenseStatus") && respObj["licenseStatus"] != null) {
                                    string remoteStatus = respObj["licenseStatus"].ToString();
                                    if (remoteStatus.Equals("Revoked", StringComparison.OrdinalIgnoreCase)) {
                                        // Only a case-insensitive "Revoked" changes the local
                                        // status; the change stays in memory until some later
                                        // SaveDatabase writes it, and other status values are
                                        // ignored.
                                        DB.License.Status = "revoked"; // Enforce immediate local lockout
                                    }
                                }
                            }
                        } catch {}

                        // A reply body that cannot be read or parsed is ignored above, so the sync
                        // still counts as successful here.
                        IsOnline = true;
                        // Formatted on the 12-hour clock with AM or PM, in local time.
                        LastSyncTime = DateTime.Now.ToString("hh:mm:ss tt");

                        if (OnSyncStatusChanged != null)
                        {
                            OnSyncStatusChanged(true, "🟢 Online • Synced with Admin Panel (" + LastSyncTime + ")");
                        }

                        if (onComplete != null)
                        {
                            onComplete(true, "Synchronized successfully with TALDARIO Web Admin Portal!\n\nDevice: " + DB.License.DeviceId + "\nOffice: " + DB.Settings.OfficeName + "\nTime: " + LastSyncTime);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from building the payload to reading the reply, marks the app
                // offline; nothing is retried here, and the next timer tick tries again.
                IsOnline = false;
                if (OnSyncStatusChanged != null)
                {
                    OnSyncStatusChanged(false, "🟡 Server Offline • Saved locally (Auto-retrying...)");
                }

                if (onComplete != null)
                {
                    // This message falls back to the default address only when the setting is
                    // null, not when it is empty or blank as the request code does.
                    string url = DB.Settings.ServerUrl ?? "https://inventory-admin.example";
                    onComplete(false, "Could not reach server at " + url + ".\n\nChanges are safely preserved locally and will auto-sync once server is reachable.\n\nDetails: " + ex.Message);
                }
            }
            finally
            {
                // Runs on every path, including the early error paths, so the sync slot is always
                // released and any manual sync waiting on syncLock is woken.
                lock (syncLock)
                {
                    IsSyncing = false;
                    Monitor.PulseAll(syncLock);
                }
            }
        }

        /// <summary>
        /// Allows writes for an activated license or within 48 hours of TrialStartedAt; otherwise
        /// it sets the status to "expired" in memory and returns false.
        /// </summary>
        public static bool IsWriteAllowed()
        {
            if (DB.License.Status == "activated") return true;

            // 48-hour free trial window
            DateTime start;
            // An unparsable or missing start date skips the window check and ends as expired; a
            // trial started 47 hours ago returns true, and one started 49 hours ago returns false.
            if (DateTime.TryParse(DB.License.TrialStartedAt, out start))
            {
                if (DateTime.UtcNow.Subtract(start).TotalHours < 48)
                {
                    return true;
                }
            }

            // Also reached for statuses other than "activated", such as "revoked", so those are
            // overwritten with "expired" here without being saved.
            DB.License.Status = "expired";
            return false;
        }

        // Validates key using hardware device ID verification and online commercial key lock
        public static bool ValidateAndRedeemKey(string key, out string msg)
        {
            // Input " digi-m30x " becomes "DIGI-M30X", which passes the prefix check; null becomes
            // empty and is rejected.
            key = (key ?? "").Trim().ToUpper();
            if (String.IsNullOrEmpty(key) || !key.StartsWith("DIGI-"))
            {
                msg = "Invalid key format. License keys start with DIGI-";
                return false;
            }

            string deviceId = GetHardwareDeviceId();

            // ANTI-PIRACY CHECK 1: Check local device registry binding
            // Strictly prevent the same commercial key from being used on multiple computers
            string registeredDeviceId = null;
            try
            {
                // The registry value name is the key itself and its data is the device id it was
                // bound to; a missing subkey or an error leaves registeredDeviceId null.
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\TALDARIO\\PostalInventory\\Bindings"))
                {
                    if (rk != null)
                    {
                        registeredDeviceId = rk.GetValue(key) as string;
                    }
                }
            }
            catch { }

            // Device ids are compared ignoring case; with no stored binding the check passes and
            // the server decides.
            if (!String.IsNullOrEmpty(registeredDeviceId) && !String.Equals(registeredDeviceId, deviceId, StringComparison.OrdinalIgnoreCase))
            {
                msg = String.Format(
                    "HARDWARE LOCK VIOLATION:\n\nThis license key is permanently locked to another PC ({0}).\nAnti-piracy policy restricts 1 key per PC.\nCurrent PC: {1}\n\nTo transfer this license to a new PC, reset the device binding in the TALDARIO Web Admin Portal.",
                    registeredDeviceId, deviceId);
                return false;
            }

            // ANTI-PIRACY CHECK 2: Validate key online against live commercial server
            try
            {
                // Same server address rule as the sync, giving "<server>/api/license/redeem".
                string serverUrl = DB.Settings.ServerUrl;
                if (String.IsNullOrWhiteSpace(serverUrl)) serverUrl = "https://inventory-admin.example";
                string endpoint = serverUrl.TrimEnd('/') + "/api/license/redeem";

                var payload = new System.Collections.Generic.Dictionary<string, object>();
                payload["key"] = key;
                payload["deviceId"] = deviceId;
                payload["officeName"] = DB.Settings.OfficeName;
                payload["email"] = DB.Settings.Email;

                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                string jsonPayload = serializer.Serialize(payload);

                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(endpoint);
                req.Method = "POST";
                req.ContentType = "application/json; charset=utf-8";
                req.Timeout = 5000;

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonPayload);
                req.ContentLength = bytes.Length;

                using (System.IO.Stream stream = req.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)req.GetResponse())
                {
                    using (System.IO.StreamReader rdr = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        string jsonResponse = rdr.ReadToEnd();
                        var respObj = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(jsonResponse);

                        if (respObj != null)
                        {
                            // A missing "success" entry counts as failure, and the server's
                            // "error" text, when present, becomes the message.
                            bool success = respObj.ContainsKey("success") && Convert.ToBoolean(respObj["success"]);
                            if (!success)
                            {
                                msg = respObj.ContainsKey("error") ? respObj["error"].ToString() : "Activation failed.";
                                return false;
                            }

                            // Valid key on server! Record device binding and activate
                            string planName = respObj.ContainsKey("plan") ? respObj["plan"].ToString() : (key.Contains("M30") ? "Monthly Plan (30 Days)" : "Yearly Plan (365 Days)");
                            string expiresAt = respObj.ContainsKey("expiresAt") ? respObj["expiresAt"].ToString() : (DateTime.UtcNow.AddDays(key.Contains("M30") ? 30 : 365)).ToString("o");
                            // Only changes which success message is shown; the stored license
                            // fields are the same either way.
                            bool isReactivation = respObj.ContainsKey("isReactivation") && Convert.ToBoolean(respObj["isReactivation"]);

                            DB.License.Status = "activated";
                            DB.License.Plan = planName;
                            DB.License.LicenseKey = key;
                            DB.License.DeviceId = deviceId;
                            DB.License.ActivatedAt = DateTime.UtcNow.ToString("o");
                            DB.License.ExpiresAt = expiresAt;

                            // RedeemedKeys keeps each redeemed key once, and the later offline
                            // check uses it to refuse a key that no longer matches this device.
                            if (!DB.RedeemedKeys.Contains(key))
                            {
                                DB.RedeemedKeys.Add(key);
                            }

                            // Save device-to-key binding locally to Registry
                            try
                            {
                                // A failed registry write is ignored; the activation still stands
                                // in the database file.
                                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\TALDARIO\\PostalInventory\\Bindings"))
                                {
                                    if (rk != null)
                                    {
                                        rk.SetValue(key, deviceId);
                                    }
                                }
                            }
                            catch { }

                            // Persists the activation and also queues a sync, so the server
                            // receives the new license snapshot.
                            SaveDatabase();

                            if (isReactivation)
                            {
                                msg = String.Format("Hardware Re-activation Verified!\n\nThis PC ({0}) is the registered owner of this commercial license.\nPlan: {1}\nValid until: {2}", deviceId, planName, expiresAt);
                            }
                            else
                            {
                                msg = String.Format("Software successfully activated and bound to this PC!\n\nPlan: {0}\nHardware ID: {1}\nValid until: {2}", planName, deviceId, expiresAt);
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }

            // If the stored license matches this device, allow re-activation offline
            if (DB.License.LicenseKey == key && DB.License.DeviceId == deviceId)
            {
                // Reached when the online step threw, or the server reply parsed to null; a key
                // that matches both the stored key and this machine's id is activated again
                // without changing its plan or expiry.
                DB.License.Status = "activated";
                SaveDatabase();
                msg = String.Format("Re-activation Successful (Offline Validation)!\n\nRegistered PC: {0}\nPlan: {1}", deviceId, DB.License.Plan);
                return true;
            }

            // If local registry binding matches even without server confirmation
            if (!String.IsNullOrEmpty(registeredDeviceId) && String.Equals(registeredDeviceId, deviceId, StringComparison.OrdinalIgnoreCase))
            {
                // With no server data the plan is inferred from the key text, and the expiry
                // restarts from now: 30 days for an "M30" key, otherwise 365.
                string planName = key.Contains("M30") ? "Monthly Plan (30 Days)" : "Yearly Plan (365 Days)";
                int days = key.Contains("M30") ? 30 : 365;

                DB.License.Status = "activated";
                DB.License.Plan = planName;
                DB.License.LicenseKey = key;
                DB.License.DeviceId = deviceId;
                DB.License.ExpiresAt = DateTime.UtcNow.AddDays(days).ToString("o");
                
                if (!DB.RedeemedKeys.Contains(key))
                {
                    DB.RedeemedKeys.Add(key);
                }
                
                SaveDatabase();
                msg = String.Format("Re-activation Successful (Machine Registry Match)!\n\nRegistered PC: {0}\nPlan: {1}", deviceId, planName);
                return true;
            }

            // A redeemed key that matched neither the stored license nor a same-device binding is
            // refused here.
            if (DB.RedeemedKeys.Contains(key))
            {
                msg = "This license key has already been redeemed and cannot be reused on a different computer.";
                return false;
            }

            // Final answer for any key the server could not confirm and no local record covers.
            msg = "Live Server Connection Required:\n\nCommercial license validation requires an active connection to the TALDARIO Licensing Server (https://inventory-admin.example).\n\nPlease verify that your internet connection is active and try again.";
            return false;
        }

        /// <summary>
        /// Builds the sample database used when no data file exists; it fills the lists the new
        /// PostalDatabase exposes, so it needs them to be non-null.
        /// </summary>
        private static PostalDatabase CreateDefaultDatabase()
        {
            PostalDatabase db = new PostalDatabase();

            // Six office names are listed, while only five get AttachedOffice entries below; the
            // remaining name stays in the plain list only.
            db.Offices.AddRange(new string[] {
                "Northfield Branch Unit",
                "Central Depot Hub",
                "Valley Field Station",
                "Eastwood Zonal Depot",
                "City Center Station",
                "South Hills Branch"
            });

            // Same five attached offices as in EnsureAttachedOfficesDefaults, so that method finds
            // a non-empty list and adds none.
            db.AttachedOffices.Add(new AttachedOffice {
                Id = "off-1", Name = "Northfield Branch Unit", Type = "Branch", Pincode = "670307", OfficerInCharge = "A. B. Sample", Designation = "Branch Manager", ContactPhone = "+91 90000 00001", ContactEmail = "northfield@example.com", Address = "Northfield Main Road - 670307", Active = true
            });
            db.AttachedOffices.Add(new AttachedOffice {
                Id = "off-2", Name = "Valley Field Station", Type = "Field", Pincode = "670141", OfficerInCharge = "C. D. Sample", Designation = "Store In-Charge", ContactPhone = "+91 90000 00002", ContactEmail = "valley@example.com", Address = "Valley Point Station - 670141", Active = true
            });
            db.AttachedOffices.Add(new AttachedOffice {
                Id = "off-3", Name = "Eastwood Zonal Depot", Type = "Zonal", Pincode = "670702", OfficerInCharge = "E. F. Sample", Designation = "Deputy Manager", ContactPhone = "+91 90000 00003", ContactEmail = "eastwood@example.com", Address = "Eastwood Cross - 670702", Active = true
            });
            db.AttachedOffices.Add(new AttachedOffice {
                Id = "off-4", Name = "City Center Station", Type = "Branch", Pincode = "670006", OfficerInCharge = "G. H. Sample", Designation = "Station Officer", ContactPhone = "+91 90000 00004", ContactEmail = "city@example.com", Address = "City Center Complex - 670006", Active = true
            });
            db.AttachedOffices.Add(new AttachedOffice {
                Id = "off-5", Name = "South Hills Branch", Type = "Branch", Pincode = "670008", OfficerInCharge = "J. K. Sample", Designation = "Branch Officer", ContactPhone = "+91 90000 00005", ContactEmail = "southhills@example.com", Address = "South Hills Station - 670008", Active = true
            });

            // Items refer to these categories by Id, so Id values and each item's CategoryId must
            // stay in step.
            db.Categories.Add(new Category { Id = "cat-1", Code = "COMP_HW", Name = "Computer Hardware & Systems", Description = "Desktop PCs, Laptops, Monitors, UPS", Active = true });
            db.Categories.Add(new Category { Id = "cat-2", Code = "PRNT_SCN", Name = "Printers & Barcode Scanners", Description = "Thermal receipt printers, passbook printers, scanners", Active = true });
            db.Categories.Add(new Category { Id = "cat-3", Code = "SCALE_SYS", Name = "Digital Weighing Scales", Description = "Counter electronic weighing scales with high precision", Active = true });
            db.Categories.Add(new Category { Id = "cat-4", Code = "BIOMETRIC", Name = "Biometric & Authentication", Description = "Biometric scanners, Webcams", Active = true });
            db.Categories.Add(new Category { Id = "cat-5", Code = "OFF_STAT", Name = "Office Operational Stationery", Description = "Barcode rolls, printed registers, forms", Active = true });

            // Stock of the first item is 3, which is the 5 units bought in pur-1 minus the 2
            // dispatched in sup-1.
            db.Items.Add(new ItemMaster {
                Id = "itm-1", CategoryId = "cat-1", Name = "Desktop PC with 19.5\" LED Monitor", Type = "Serialized", Make = "HP", Model = "ProDesk 400 G7 Core i5", Unit = "Nos", ReorderLevel = 2, Stock = 3, CreatedAt = "2026-10-01"
            });
            db.Items.Add(new ItemMaster {
                Id = "itm-2", CategoryId = "cat-2", Name = "Thermal Receipt Printer (POS Counter)", Type = "Serialized", Make = "TVS", Model = "RP-3160 Gold USB", Unit = "Nos", ReorderLevel = 2, Stock = 3, CreatedAt = "2026-10-01"
            });
            db.Items.Add(new ItemMaster {
                Id = "itm-3", CategoryId = "cat-2", Name = "Handheld Barcode Scanner 1D/2D", Type = "Serialized", Make = "Honeywell", Model = "Voyager 1250g USB", Unit = "Nos", ReorderLevel = 3, Stock = 5, CreatedAt = "2026-10-02"
            });
            db.Items.Add(new ItemMaster {
                Id = "itm-4", CategoryId = "cat-3", Name = "Digital Weighing Scale 10kg", Type = "Serialized", Make = "Essae", Model = "DS-215 Electronic Precision", Unit = "Nos", ReorderLevel = 2, Stock = 4, CreatedAt = "2026-10-02"
            });
            db.Items.Add(new ItemMaster {
                Id = "itm-5", CategoryId = "cat-5", Name = "Barcoded Booking Labels (Roll)", Type = "Consumable", Make = "Security Press", Model = "Roll of 1000 Labels", Unit = "Rolls", ReorderLevel = 10, Stock = 40, CreatedAt = "2026-10-01"
            });

            // InvoiceAmount equals Quantity times UnitCost: 5 × 47000 = 235000, and for the second
            // order 5 × 9600 = 48000.
            PurchaseOrder p1 = new PurchaseOrder {
                Id = "pur-1", PurchaseDate = "2026-10-01", GemOrderNo = "GEMC-5116877209341", Supplier = "M/s Infotech Hardware Systems Pvt Ltd", InvoiceNo = "INV-2026-8812", InvoiceAmount = 235000, ItemId = "itm-1", ItemName = "Desktop PC with 19.5\" LED Monitor", Quantity = 5, UnitCost = 47000, WarrantyMonths = 36
            };
            p1.SerialNumbers.AddRange(new string[] { "SN-HP-2026-001", "SN-HP-2026-002", "SN-HP-2026-003", "SN-HP-2026-004", "SN-HP-2026-005" });
            db.Purchases.Add(p1);

            PurchaseOrder p2 = new PurchaseOrder {
                Id = "pur-2", PurchaseDate = "2026-10-02", GemOrderNo = "GEMC-5116877209342", Supplier = "M/s Horizon Technologies", InvoiceNo = "INV-2026-9044", InvoiceAmount = 48000, ItemId = "itm-2", ItemName = "Thermal Receipt Printer (POS Counter)", Quantity = 5, UnitCost = 9600, WarrantyMonths = 24
            };
            p2.SerialNumbers.AddRange(new string[] { "SN-TVS-901", "SN-TVS-902", "SN-TVS-903", "SN-TVS-904", "SN-TVS-905" });
            db.Purchases.Add(p2);

            // Mirror history registry
            string[] hpSerials = new string[] { "SN-HP-2026-001", "SN-HP-2026-002", "SN-HP-2026-003", "SN-HP-2026-004", "SN-HP-2026-005" };
            // Creates one history sheet per purchased desktop serial, with ids "hist-hp-0" to
            // "hist-hp-4"; indexes 0 and 1 are marked as supplied with a second timeline entry,
            // matching the two serials in sup-1, and the other three stay in stock.
            for (int i = 0; i < hpSerials.Length; i++)
            {
                ProductHistorySheet h = new ProductHistorySheet {
                    Id = "hist-hp-" + i,
                    SerialNumber = hpSerials[i],
                    ItemId = "itm-1",
                    ItemName = "Desktop PC with 19.5\" LED Monitor",
                    Make = "HP",
                    Model = "ProDesk 400 G7 Core i5",
                    PurchaseDate = "2026-10-01",
                    GemOrderNo = "GEMC-5116877209341",
                    WarrantyMonths = 36,
                    Status = (i < 2) ? "ACTIVE_AT_OFFICE" : "IN_STOCK",
                    SupplyDate = (i < 2) ? "2026-10-05" : null,
                    SuppliedOffice = (i < 2) ? "Northfield Branch Unit" : "Central Store (In Stock)"
                };
                h.Timeline.Add(new TimelineEntry { Date = "2026-10-01", Event = "Purchased via GeM Order GEMC-5116877209341, inwarded to Central Store." });
                if (i < 2)
                {
                    h.Timeline.Add(new TimelineEntry { Date = "2026-10-05", Event = "Supplied to Northfield Branch Unit vide Letter No: INV/SUPPLY/2026/01." });
                }
                db.HistorySheets.Add(h);
            }

            // Dispatch record for the two supplied serials; its Quantity of 2 must match both its
            // serial list and the history sheets marked as supplied.
            SupplyDispatch d1 = new SupplyDispatch {
                Id = "sup-1", DispatchDate = "2026-10-05", LetterNumber = "INV/SUPPLY/2026/01", TargetOffice = "Northfield Branch Unit", Remarks = "Modernisation equipment supply", ItemId = "itm-1", ItemName = "Desktop PC with 19.5\" LED Monitor", Quantity = 2, CreatedAt = "2026-10-05"
            };
            d1.SerialNumbers.Add("SN-HP-2026-001");
            d1.SerialNumbers.Add("SN-HP-2026-002");
            db.Supplies.Add(d1);

            return db;
        }
    }
}
