/*
 * Holds the application settings as a lazily created singleton: Initialize records the folder, and
 * the first read of Instance loads it. Loading prefers the encrypted JSON file settings.dat, falls
 * back to the legacy Einstellungen.ini (optionally migrating it), and otherwise uses defaults. A
 * Font.xml file, when present, replaces DefaultFont. SaveSettings writes back into the folder
 * stored in SettingsPath during loading.
 */
using TelviMex.Basic.DTO.Settings;
using TelviMex.Basic.Helper;
using System;
using System.IO;
using System.Text.Json;
using System.Xml.Serialization;

namespace TelviMex.Basic
{
    public class PublicSettings : PublicSettingsDTO
    {        
        /// <summary>
        /// Set only in LoadSettings; tryLoadDefaultFont and SaveSettings combine it with file
        /// names, so both rely on a load having run.
        /// </summary>
        public static string SettingsPath;

        #region Encryption

        /// <summary>
        /// SaveSettings encrypts and LoadSettings decrypts settings.dat with this same value, so a
        /// file can only be read with the value it was written with.
        /// </summary>
        private const string EncryptionKey = "<SETTINGS_ENCRYPTION_KEY>"; // Fester Schlüssel für die Verschlüsselung

        #endregion

        #region Settings


        /// <summary>
        /// Null until Initialize runs; by default, Lazy&lt;T&gt; runs the load once even when
        /// several threads read Instance at the same time.
        /// </summary>
        private static Lazy<PublicSettings> lazyInstance;


        private static PublicSettings LoadSettings(string path, bool createSettingsDat = false)
        {
            SettingsPath = path;

            var settings = new PublicSettings();

            // Without a folder, defaults are returned and no file is touched.
            if (SettingsPath == null)
            {
                Console.WriteLine("SettingsPath is null");
                return settings;
            }

            // New Settings
            string new_settingsFilepath = System.IO.Path.Combine(SettingsPath, "settings.dat");
            if (File.Exists(new_settingsFilepath))
            {
                var encryptedString = File.ReadAllText(new_settingsFilepath);
                var decryptedString = EncryptionHelper.Decrypt(encryptedString, EncryptionKey);
                var settings_new = JsonSerializer.Deserialize<PublicSettings>(decryptedString);

                Console.WriteLine("Settings loaded from settings.dat");

                // The font step runs for both file formats but not for fresh defaults.
                return tryLoadDefaultFont(settings_new);
            }

            // Old Settings
            string old_settingsFilepath = System.IO.Path.Combine(SettingsPath, "Einstellungen.ini");
            if (File.Exists(old_settingsFilepath))
            {
                var old_settings_Handler = new OldSettingsHelper(old_settingsFilepath);

                var settings_old = old_settings_Handler.LoadSettingsFromIniV2();
                settings_old = tryLoadDefaultFont(settings_old);

                // Migration writes settings.dat, so the next load takes the branch above and no
                // longer reads Einstellungen.ini.
                if (createSettingsDat)
                {
                    settings_old.SaveSettings();
                }

                Console.WriteLine("Settings loaded from Einstellungen.ini");

                return settings_old;
            }

            // The database error handlers are attached only on this path, where neither settings
            // file exists.
            Daten.db.Ticket.OnError += async (s, e) => await SYRINEXLog.WriteAsync(e, "SQL-Ticketsystem", true);
            Daten.db.Manager.OnError += async (s, e) => await SYRINEXLog.WriteAsync(e, "SQL-manager", true);

            Console.WriteLine("No settings file found, creating new settings");

            return settings;
        }

        static PublicSettings tryLoadDefaultFont(PublicSettings settings)
        {
            // Load Fonts-Settings
            try
            {
                var fontsettingspath = System.IO.Path.Combine(SettingsPath, "Font.xml");
                if (File.Exists(fontsettingspath))
                {
                    // Errors reading Font.xml are caught below, leaving the previous DefaultFont
                    // in place.
                    settings.DefaultFont = LoadOldFontSettings(fontsettingspath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading font settings: " + ex.Message);
            }


            return settings;
        }



        static SerializableFont LoadOldFontSettings(string fontsettingspath)
        {
            if (File.Exists(fontsettingspath))
            {
                var serializer = new XmlSerializer(typeof(SerializableFont));
                SerializableFont font = null;
                using (var file = new FileStream(fontsettingspath, FileMode.Open))
                {
                    font = (SerializableFont)serializer.Deserialize(file);
                }

                try
                {
                    // The file is removed once read; a failed delete is only logged, and the font
                    // is still returned.
                    File.Delete(fontsettingspath);
                }
                catch
                {
                    Console.WriteLine("Error deleting old font settings file");
                }

                return font;
            }
            else
            {
                return new SerializableFont();
            }
        }



        /// <summary>
        /// Replaces any earlier Lazy, so calling it again makes the next read of Instance load from
        /// the new path.
        /// </summary>
        public static void Initialize(string path, bool createSettingsDat = true)
        {
            lazyInstance = new Lazy<PublicSettings>(() => LoadSettings(path, createSettingsDat));
        }

        public static PublicSettings Instance
        {
            get
            {
                if (lazyInstance == null)
                {
                    return null;
                }
                return lazyInstance.Value;
            }
        }

        #endregion



        public string GetFormattedSettingsJSON()
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            return JsonSerializer.Serialize(this, options);
        }

        /// <summary>
        /// Writes the form LoadSettings expects, compact JSON encrypted with EncryptionKey,
        /// overwriting settings.dat under SettingsPath.
        /// </summary>
        public void SaveSettings()
        {
            // Serialize the settings to JSON
            string jsonString = JsonSerializer.Serialize(this);

            // Encrypt the JSON string
            string encryptedString = EncryptionHelper.Encrypt(jsonString, EncryptionKey);

            // Save the encrypted string to the file
            File.WriteAllText(System.IO.Path.Combine(SettingsPath, "settings.dat"), encryptedString);
        }
    }
}
