using MailKit;
using Microsoft.Extensions.Configuration;
using Models;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

namespace Services
{
	/// <summary>
	/// Clase para manejar las opciones de appsettings.<br></br>
	/// Idealmente se deberia injectar la clase en caso de no necesitar un acceso estatico
	/// </summary>
	public class AppSettingsHelper
	{
		public IConfiguration Configuration { get; }

		public AppSettingsHelper(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		/// <summary>
		/// Adds or updates an appsettings value. This method will create or update
		/// the appsettings.
		/// <br></br>
		/// <br></br>
		/// <example>
		/// All examples uses a appsettings.json with this structure
		/// <code lang="json">
		/// {
		/// 	"ConnectionStrings": {
		/// 		"default": "yourdefaulttickets.db",
		/// 		"test": "yourtestest.db"
		/// 	},
		/// 	"Settings": {
		/// 		"LogCallSqls": true,
		/// 		"MaxWSPerfTicketAmount": 20,
		/// 		"BackgroundColor": "253, 122, 122",
		/// 		"BackgroundColor1": "253, 122, 122"
		/// 	},
		/// 	"TestArray": [1,2,3]
		/// }
		/// </code>
		/// </example>
		/// <example>
		/// 
		/// Update a simple value.
		/// <code>
		/// AddOrUpdateAppSetting("Settings:LogCallSqls", false);
		/// </code>
		/// would change the appsettings to
		/// <code lang="JSON">
		/// {
		/// 	"ConnectionStrings": {
				/// 		"default": "yourdefaulttickets.db",
				/// 		"test": "yourtestest.db"
				/// 	},
				/// 	"Settings": {
				/// 		<![CDATA[ "LogCallSqls": false, ]]>
				/// 		"MaxWSPerfTicketAmount": 20,
		/// 		"BackgroundColor": "253, 122, 122",
		/// 		"BackgroundColor1": "253, 122, 122"
		/// 	}
		/// }
		/// </code>
		/// </example>
		/// 
		/// <example>
		/// Integer arrays support also simple updates.
		/// <code>
		/// AddOrUpdateAppSetting("TestArray", new [] {5, 6});
		/// </code>
		/// would result in the json file being
		/// <code lang="JSON">
		/// {
		/// 	"ConnectionStrings": {
				/// 		"default": "yourdefaulttickets.db",
				/// 		"test": "yourtestest.db"
				/// 	},
				/// 	"Settings": {
				/// 		"LogCallSqls": true,
				/// 		"MaxWSPerfTicketAmount": 20,
		/// 		"BackgroundColor": "253, 122, 122",
		/// 		"BackgroundColor1": "253, 122, 122"
		/// 	},
		/// 	<![CDATA[ "TestArray": [5,6] ]]>
		/// }
		/// </code>
		/// </example>
		/// 
		/// <example>
		/// A value can be set to null by passing null as new value.
		/// <code>
		/// AddOrUpdateAppSetting&lt;string>("ConnectionStrings:default", null);
		/// </code>
		/// would result in
		/// <code lang="JSON">
		/// {
		/// 	"ConnectionStrings": {
				/// 		<![CDATA["default": null,]]>
				/// 		"test": "yourtestest.db"
				/// 	},
				/// 	"Settings": {
				/// 		"LogCallSqls": true,
				/// 		"MaxWSPerfTicketAmount": 20,
		/// 		"BackgroundColor": "253, 122, 122",
		/// 		"BackgroundColor1": "253, 122, 122"
		/// 	},
		/// 	"TestArray": [1,2,3]
		/// }
		/// </code>
		/// </example>
		/// </summary>
		/// <param name="sectionPathKey">Navigation path to the key that needs to be updated. Since part of the Navigation and keys can contain a ":" delimiter it
		/// won't work with complex keys</param>
		/// <param name="value">The value added to the key</param>
		public static void AddOrUpdateAppSetting<T>(string sectionPathKey, T value)
		{
			try
			{
				// The file is read from the build output folder, so edits land on that copy and
				// not on the project source.
				var configFilePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
				var json = File.ReadAllText(configFilePath);
				// A null or malformed file throws here and is swallowed by the catch below,
				// leaving the file untouched.
				dynamic jsonObj = JsonConvert.DeserializeObject(json);

				SetValueRecursively(sectionPathKey, jsonObj, value);

				var newJsonString = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
				// Rewriting drops comments and reflows the whole file with indentation; the
				// configuration reload only sees the change if reload-on-change is enabled.
				File.WriteAllText(configFilePath, newJsonString);
			}
			catch (Exception ex) 
			{
				// Failures are only logged, so callers never learn whether the write happened.
				Console.WriteLine("Error writing app settings | {0}",
				ex.Message);
			}
		}


		private static void SetValueRecursively<T>(string sectionPathKey, dynamic jsonObj, T value)
		{
			// Splitting at most once peels one section per call: "Settings:LogCallSqls" recurses
			// into "Settings" with "LogCallSqls" left.
			var remainingSections = sectionPathKey.Split(":", 2);

			var currentSection = remainingSections[0];
			if (remainingSections.Length > 1)
			{
				var nextSection = remainingSections[1];
				// A missing intermediate section makes jsonObj null on the next call and fails;
				// only the last key can be created.
				SetValueRecursively(nextSection, jsonObj[currentSection], value);
			}
			else
			{
				// Only int arrays are turned into a JArray explicitly; other values are assigned
				// through the dynamic indexer.
				if (value is int[])
					jsonObj[currentSection] = Newtonsoft.Json.Linq.JArray.FromObject(value);
				else
					jsonObj[currentSection] = value;
			}
		}

		/// <summary>
		/// Read an appsetting value from current appsettings.json
		/// </summary>
		/// <param name="searchKey">Delimiter for Complex objects is ":"</param>
		/// <param name="defaultValue">Fallback value, when no value was found, or an error occured while parsing</param>
		/// <returns>Parsed value of given type from the returned configuration option</returns>
		public T ReadAppSetting<T>(string searchKey, T defaultValue = default)
		{
			// A section that exists but has no scalar value makes GetValue return default, which
			// the next step replaces with defaultValue.
			if (Configuration.GetSection(searchKey).Exists())
			{
				T value;
				try
				{
					value = Configuration.GetValue<T>(searchKey);
					// For value types null never occurs, so a stored 0 or false is returned
					// instead of defaultValue.
					value = value != null ? value : defaultValue;
				}
				catch
				{
					return defaultValue;
				}

				return value;
			}

			return defaultValue;
		}

		/// <summary>
		/// Helper function to decrypt passwords written in appsettings.json
		/// </summary>
		/// <returns>The decrypted appsetting or null</returns>
		public static string GetDecryptedAppSetting(string cipherText)
		{
			byte[] cipherBytes;
			var key = "REPLACE_WITH_32_CHARACTER_KEY___";

			try
			{
				using (Aes aes = Aes.Create())
				{
					if (aes == null)
					{
						throw new InvalidOperationException("Aes provider is not available.");
					}

					// AES needs a 16, 24 or 32 byte key; a 32 character ASCII key gives 32 bytes
					// and selects AES-256.
					aes.Key = Encoding.UTF8.GetBytes(key);
					// Expected input is "ivhex:cipherhex"; the IV must be 32 hex digits giving 16
					// bytes, otherwise setting it throws.
					var parts = cipherText.Split(':');
					var iv = FromHexString(parts[0]);

					// Set the AES IV from the separated string
					aes.IV = iv;

					cipherBytes = FromHexString(parts[1]);

					return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				// Any failure, including a null or unsplittable input, yields null rather than an
				// exception.
				return null;
			}
		}

		/// <summary>
		/// Function that converts a hex string to bytes
		/// <br></br>
		/// From StackOverflow
		/// https://stackoverflow.com/a/13988256
		/// </summary>
		/// <returns>Bytes converted from the hex string</returns>
		public static byte[] FromHexString(string hexString)
		{
			// An odd trailing digit is ignored: "abc" gives one byte. Non-hex pairs throw.
			byte[] bytes = new byte[hexString.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
			}
			return bytes;
		}

	}
}
