/*
 * Stores a license record as encrypted text and checks signed license blobs. The static
 * constructor of LookupTable fills its key names from CryptoHelpers.ResourceNames, and LicenseData
 * uses these names both to write and to read its fields. SaveEncrypted turns the fields into
 * key/value text, encrypts it with a CBC symmetric cipher and returns Base64. LoadEncrypted
 * reverses these steps with the same key and IV and assigns each recognised pair back to its
 * field. LicenseKeyHolder holds configuration defaults and checks an RSA signature over a
 * length-prefixed byte blob.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;

namespace App.Licensing
{
	internal partial class LicenseKeyProvider : LicenseProvider
	{
		internal partial class LookupTable
		{
			/// <summary>
			/// Runs once, before any LookupTable static member is first used. LoadEncrypted and
			/// SaveEncrypted both go by these values, so each field must keep the same key name on
			/// both sides for a saved record to load back.
			/// </summary>
			static LookupTable()
			{
				LookupTable.LookupEntry01 = CryptoHelpers.ResourceNames.GetString(4418);
				LookupTable.LookupEntry02 = CryptoHelpers.ResourceNames.GetString(4464);
				LookupTable.LookupEntry03 = CryptoHelpers.ResourceNames.GetString(4480);
				LookupTable.EditionKey = CryptoHelpers.ResourceNames.GetString(4530);
				LookupTable.IssueKey = CryptoHelpers.ResourceNames.GetString(4570);
				LookupTable.ExpiryKey = CryptoHelpers.ResourceNames.GetString(4608);
				LookupTable.CheckDateKey = CryptoHelpers.ResourceNames.GetString(4640);
				LookupTable.LookupEntry08 = CryptoHelpers.ResourceNames.GetString(4678);
				LookupTable.LicenseTypeNameKey = CryptoHelpers.ResourceNames.GetString(4720);
				LookupTable.LookupEntry10 = CryptoHelpers.ResourceNames.GetString(4762);
				LookupTable.ActivationKey = CryptoHelpers.ResourceNames.GetString(4800);
				LookupTable.LookupEntry12 = CryptoHelpers.ResourceNames.GetString(4838);
				LookupTable.LicenseIdKeyName = CryptoHelpers.ResourceNames.GetString(4884);
				LookupTable.DefaultKeyName = CryptoHelpers.ResourceNames.GetString(4918);
				LookupTable.LookupEntry15 = CryptoHelpers.ResourceNames.GetString(4980);
				LookupTable.LookupEntry16 = CryptoHelpers.ResourceNames.GetString(5012);
				LookupTable.LookupEntry17 = CryptoHelpers.ResourceNames.GetString(5038);
				LookupTable.ActiveKey = CryptoHelpers.ResourceNames.GetString(5068);
				LookupTable.HashKey = CryptoHelpers.ResourceNames.GetString(5092);
				LookupTable.LookupEntry20 = CryptoHelpers.ResourceNames.GetString(5130);
				LookupTable.LookupEntry21 = CryptoHelpers.ResourceNames.GetString(5162);
				LookupTable.LookupEntry22 = CryptoHelpers.ResourceNames.GetString(5204);
				LookupTable.LookupEntry23 = CryptoHelpers.ResourceNames.GetString(5240);
				LookupTable.LookupEntry24 = CryptoHelpers.ResourceNames.GetString(5278);
				LookupTable.ChecksumKey = CryptoHelpers.ResourceNames.GetString(5312);
				LookupTable.FlagKey = CryptoHelpers.ResourceNames.GetString(5348);
				LookupTable.DaysRemainingKey = CryptoHelpers.ResourceNames.GetString(5376);
				LookupTable.GracePeriodKey = CryptoHelpers.ResourceNames.GetString(5382);
				LookupTable.LicenseTypeKey = CryptoHelpers.ResourceNames.GetString(5388);
				LookupTable.LookupEntry30 = CryptoHelpers.ResourceNames.GetString(5394);
				LookupTable.LicenseIdKey = CryptoHelpers.ResourceNames.GetString(5400);
				LookupTable.IssueDateKey = CryptoHelpers.ResourceNames.GetString(5406);
				LookupTable.LastCheckKey = CryptoHelpers.ResourceNames.GetString(5412);
				LookupTable.LookupEntry34 = CryptoHelpers.ResourceNames.GetString(5418);
				LookupTable.FirstRunKey = CryptoHelpers.ResourceNames.GetString(5424);
				LookupTable.IsActiveKey = CryptoHelpers.ResourceNames.GetString(5430);
				LookupTable.LookupEntry37 = CryptoHelpers.ResourceNames.GetString(5436);
				LookupTable.LookupEntry38 = CryptoHelpers.ResourceNames.GetString(5442);
				LookupTable.LookupEntry39 = CryptoHelpers.ResourceNames.GetString(5448);
				LookupTable.ContactKey = CryptoHelpers.ResourceNames.GetString(5456);
			}
		}

		/// <summary>
		/// One license record. Fields whose keys are missing from the loaded text keep the values
		/// set by the constructor.
		/// </summary>
		internal class LicenseData
		{
			/// <summary>
			/// The two dates are today with the time part dropped. The strings start empty rather
			/// than null, because AppendValue throws on a null string when SaveEncrypted runs.
			/// </summary>
			public LicenseData()
			{
				this.IssueDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				this.LastCheckDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				this.FirstRunDate = new DateTime(1700, 1, 1);
				this.LicenseType = 1;
				this.OwnerName = "";
				this.IsActive = true;
				this.ProductName = "";
				this.ProductEdition = "";
				this.serializedData = "";
			}

			/// <summary>
			/// Base64 decoding and decryption run before the try block, so bad Base64, a wrong key
			/// or IV, or bad padding throw to the caller instead of returning false. Only a parse
			/// failure returns false, and fields assigned before that failure keep their new
			/// values.
			/// </summary>
			internal bool LoadEncrypted(string data, byte[] key, byte[] iv)
			{
				byte[] encrypted = Convert.FromBase64String(data);
				SymmetricAlgorithm symmetricAlgorithm = CryptoHelpers.ResourceNames.CreateSymmetricAlgorithm();
				// The cipher, mode, key and IV must match those used by SaveEncrypted, or the
				// padding check fails or the text comes out garbled.
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(key, iv);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(encrypted, 0, encrypted.Length);
				// FlushFinalBlock decrypts the last block and strips its padding. Without it the
				// tail of the text would be missing from the stream.
				cryptoStream.FlushFinalBlock();
				byte[] decrypted = memoryStream.ToArray();
				memoryStream.Close();
				cryptoStream.Close();
				// UTF-16 (Encoding.Unicode) matches the GetBytes call in SaveEncrypted.
				data = System.Text.Encoding.Unicode.GetString(decrypted, 0, decrypted.Length);
				try
				{
					string[] parts = data.Split(new char[]
					{
						'|'
					});
					// Parts are read as key/value pairs at even/odd indexes. For example,
					// "A|1|B|2" gives 4 parts and the pairs (A,1) and (B,2). An odd last part is
					// ignored, unknown keys are skipped, and if a key appears twice the later
					// value wins.
					for (int i = 0; i < parts.Length / 2; i++)
					{
						if (parts[i * 2] == LicenseKeyProvider.LookupTable.DaysRemainingKey)
						{
							this.DaysRemaining = this.ParseInt32(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.GracePeriodKey)
						{
							this.GracePeriodDays = this.ParseInt32(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.LicenseTypeKey)
						{
							this.LicenseType = this.ParseInt32(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.LookupEntry30)
						{
							this.MaxUsers = this.ParseInt32(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.LicenseIdKey)
						{
							this.LicenseId = this.ParseUInt64(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.IssueDateKey)
						{
							this.IssueDate = this.ParseDate(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.LastCheckKey)
						{
							this.LastCheckDate = this.ParseDate(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.FirstRunKey)
						{
							this.FirstRunDate = this.ParseDate(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.IsActiveKey)
						{
							this.IsActive = this.ParseFlag(parts[i * 2 + 1]);
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.LookupEntry34)
						{
							this.OwnerName = parts[i * 2 + 1];
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.LookupEntry37)
						{
							this.ProductName = parts[i * 2 + 1];
						}
						else if (parts[i * 2] == LicenseKeyProvider.LookupTable.LookupEntry38)
						{
							this.ProductEdition = parts[i * 2 + 1];
						}
					}
				}
				catch
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Returns true only when the text exactly matches the token that AppendValue writes
			/// for true. Any other text gives false.
			/// </summary>
			internal bool ParseFlag(string value)
			{
				return value == CryptoHelpers.ResourceNames.GetString(1556);
			}

			/// <summary>
			/// Convert.ToInt32 throws on text that is not a number or that overflows. LoadEncrypted
			/// catches this and returns false.
			/// </summary>
			internal int ParseInt32(string value)
			{
				return Convert.ToInt32(value);
			}

			internal ulong ParseUInt64(string value)
			{
				return Convert.ToUInt64(value);
			}

			/// <summary>
			/// Reads fixed widths: the first four characters are the year, the next two the month
			/// and the next two the day. Any extra characters are ignored. Text shorter than eight
			/// characters, or an out-of-range month or day, throws.
			/// </summary>
			internal DateTime ParseDate(string value)
			{
				string year = value.Substring(0, 4);
				string month = value.Substring(4, 2);
				string day = value.Substring(6, 2);
				return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
			}

			/// <summary>
			/// Clears the buffer, then writes twelve pairs in a fixed order before encrypting. The
			/// order does not matter to LoadEncrypted, which matches pairs by key.
			/// </summary>
			internal string SaveEncrypted(byte[] key, byte[] iv)
			{
				this.serializedData = "";
				this.AppendKey(LicenseKeyProvider.LookupTable.DaysRemainingKey);
				this.AppendValue(this.DaysRemaining);
				this.AppendKey(LicenseKeyProvider.LookupTable.GracePeriodKey);
				this.AppendValue(this.GracePeriodDays);
				this.AppendKey(LicenseKeyProvider.LookupTable.LicenseTypeKey);
				this.AppendValue(this.LicenseType);
				this.AppendKey(LicenseKeyProvider.LookupTable.LookupEntry30);
				this.AppendValue(this.MaxUsers);
				this.AppendKey(LicenseKeyProvider.LookupTable.LicenseIdKey);
				this.AppendValue(this.LicenseId);
				this.AppendKey(LicenseKeyProvider.LookupTable.IssueDateKey);
				this.AppendValue(this.IssueDate);
				this.AppendKey(LicenseKeyProvider.LookupTable.LastCheckKey);
				this.AppendValue(this.LastCheckDate);
				this.AppendKey(LicenseKeyProvider.LookupTable.FirstRunKey);
				this.AppendValue(this.FirstRunDate);
				this.AppendKey(LicenseKeyProvider.LookupTable.IsActiveKey);
				this.AppendValue(this.IsActive);
				this.AppendKey(LicenseKeyProvider.LookupTable.LookupEntry34);
				this.AppendValue(this.OwnerName);
				this.AppendKey(LicenseKeyProvider.LookupTable.LookupEntry37);
				this.AppendValue(this.ProductName);
				this.AppendKey(LicenseKeyProvider.LookupTable.LookupEntry38);
				this.AppendValue(this.ProductEdition);
				// UTF-16 bytes, which LoadEncrypted decodes with the same encoding.
				byte[] bytes = System.Text.Encoding.Unicode.GetBytes(this.serializedData);
				SymmetricAlgorithm symmetricAlgorithm = CryptoHelpers.ResourceNames.CreateSymmetricAlgorithm();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(key, iv);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(bytes, 0, bytes.Length);
				cryptoStream.FlushFinalBlock();
				byte[] inArray = memoryStream.ToArray();
				memoryStream.Close();
				cryptoStream.Close();
				// The Base64 result stays in serializedData as well as being returned.
				this.serializedData = System.Convert.ToBase64String(inArray);
				return this.serializedData;
			}

			/// <summary>
			/// Writes a separator only when the buffer already has text, so the output does not
			/// start with one.
			/// </summary>
			internal void AppendKey(string key)
			{
				if (this.serializedData.Length > 0)
				{
					this.serializedData += CryptoHelpers.ResourceNames.GetString(5462);
				}
				this.serializedData += key;
			}

			/// <summary>
			/// Always writes a separator first, since a key always comes just before. Only boxed
			/// int, DateTime, ulong, string and bool are handled. Any other type, or a null string,
			/// reaches the throw at the end.
			/// </summary>
			internal void AppendValue(object value)
			{
				this.serializedData += CryptoHelpers.ResourceNames.GetString(5462);
				if (value is int)
				{
					this.serializedData += ((int)value).ToString();
					return;
				}
				if (value is DateTime)
				{
					// ParseDate reads fixed widths of 4, 2 and 2 characters, so these formats must
					// produce exactly that layout for the value to load back.
					this.serializedData = this.serializedData + ((DateTime)value).Year.ToString(CryptoHelpers.ResourceNames.GetString(5468)) + ((DateTime)value).Month.ToString(CryptoHelpers.ResourceNames.GetString(5476)) + ((DateTime)value).Day.ToString(CryptoHelpers.ResourceNames.GetString(5476));
					return;
				}
				if (value is ulong)
				{
					this.serializedData += ((ulong)value).ToString();
					return;
				}
				if (value is string)
				{
					// Written as is. LoadEncrypted splits on '|', so a value containing that
					// character becomes extra parts and shifts the pairing of everything after it.
					this.serializedData += (string)value;
					return;
				}
				if (value is bool)
				{
					// The true token is the same text that ParseFlag compares against.
					if ((bool)value)
					{
						this.serializedData += CryptoHelpers.ResourceNames.GetString(1556);
						return;
					}
					this.serializedData += CryptoHelpers.ResourceNames.GetString(5484);
					return;
				}
				throw new Exception(CryptoHelpers.ResourceNames.GetString(5490));
			}

			internal DateTime IssueDate;

			internal DateTime LastCheckDate;

			internal DateTime FirstRunDate;

			internal int DaysRemaining;

			internal int GracePeriodDays;

			internal int LicenseType;

			internal ulong LicenseId;

			internal int MaxUsers;

			internal string OwnerName;

			internal bool IsActive;

			internal string ProductName;

			internal string ProductEdition;

			/// <summary>
			/// Working buffer for SaveEncrypted. After a save it holds the Base64 result.
			/// </summary>
			private string serializedData;
		}

		internal partial class LicenseKeyHolder
		{
			/// <summary>
			/// Fields not set here keep the language defaults: false, 0 or null. NextCheck is one
			/// day after the local time of construction.
			/// </summary>
			public LicenseKeyHolder()
			{
				this.ServerUrl = "";
				this.Entries = new ArrayList();
				this.CheckOnline = true;
				this.CheckUpdates = true;
				this.ProxyHost = "";
				this.ProxyUser = "";
				this.AllowCopy = true;
				this.ShowWatermark = true;
				this.LicenseFile = "";
				this.ValidateOnStart = true;
				this.ProductCode = CryptoHelpers.ResourceNames.GetString(5526);
				this.TrialDays = 28;
				// Reading LookupTable here runs its static constructor if it has not run yet.
				this.DefaultKeyName = LookupTable.DefaultKeyName;
				this.RetryCount = 5;
				this.GraceDays = 31;
				this.NextCheck = DateTime.Now.AddDays(1.0);
				this.MaxDevices = 20;
				this.PollInterval = 10;
				this.SessionMinutes = 60;
				this.Revision = 1;
				this.EnableHeartbeat = true;
				this.EnableCrypto = true;
				this.KeepAlive = true;
				this.AllowRoaming = true;
				this.UseHardwareId = true;
				this.UseMachineKey = true;
				this.AllowReactivate = true;
				this.RequireOnline = true;
				this.TrackUsage = true;
				this.EnableFallback = true;
				this.AllowEvaluation = true;
				this.ShowExpiry = true;
				this.AllowBackup = true;
				this.UseTls = true;
				this.VerifyHost = true;
				this.StoreName = CryptoHelpers.ResourceNames.GetString(5544);
				this.ContactEmail = CryptoHelpers.ResourceNames.GetString(5856);
				this.SupportUrl = CryptoHelpers.ResourceNames.GetString(6078);
				this.BuyUrl = CryptoHelpers.ResourceNames.GetString(6506);
				this.RenewUrl = CryptoHelpers.ResourceNames.GetString(6776);
				this.ActivateUrl = CryptoHelpers.ResourceNames.GetString(6950);
				this.DeactivateUrl = CryptoHelpers.ResourceNames.GetString(7284);
				this.ValidateUrl = CryptoHelpers.ResourceNames.GetString(7338);
				this.HeartbeatUrl = CryptoHelpers.ResourceNames.GetString(7500);
				this.ProductUrl = CryptoHelpers.ResourceNames.GetString(7692);
				this.HelpUrl = CryptoHelpers.ResourceNames.GetString(7878);
				this.IsEnabled = true;
				this.CacheDays = 90;
				this.Notes = "";
				this.Salt = CryptoHelpers.ResourceNames.GetString(7988);
				// Entries and Attributes start as empty collections, not null.
				this.Attributes = new Hashtable();
			}

			/// <summary>
			/// Layout of the blob: an Int32 length (read little-endian by BinaryReader), then that
			/// many data bytes, then the signature. For example, a 300-byte blob with length 40
			/// gives 40 data bytes and 300 - 4 - 40 = 256 signature bytes. Any exception, such as a
			/// negative length, yields false.
			/// </summary>
			internal bool VerifySignature(byte[] blob)
			{
				bool result;
				try
				{
					MemoryStream input = new MemoryStream(blob);
					BinaryReader binaryReader = new BinaryReader(input);
					input.Position = 0L;
					byte[] data = binaryReader.ReadBytes(binaryReader.ReadInt32());
					// The signature length is based on the data bytes actually read, so a length
					// field larger than the blob gives short data and an empty signature rather
					// than an exception.
					byte[] signature = binaryReader.ReadBytes((int)(input.Length - 4L - (long)data.Length));
					binaryReader.Close();
					// The key is built from a resource string with size 2048. A 2048-bit RSA
					// signature is 256 bytes long.
					if (LicenseKeyProvider.VerifyRsaSignature(LicenseKeyProvider.CreateRsaKey(CryptoHelpers.ResourceNames.GetString(1734), 2048), signature, data))
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
				catch
				{
					result = false;
				}
				return result;
			}

			/// <summary>
			/// Reads a segment with a one-byte length prefix, so a segment holds 0 to 255 bytes,
			/// and moves offset past it. For example, with offset 0 and buffer[0] = 3, bytes 1 to 3
			/// are copied and offset becomes 4. Reading past the end of the buffer throws.
			/// </summary>
			private static byte[] ReadSegment(ref int offset, byte[] buffer)
			{
				byte[] segment = new byte[(int)buffer[offset]];
				Array.Copy(buffer, offset + 1, segment, 0, segment.Length);
				offset = offset + 1 + segment.Length;
				return segment;
			}

			internal string ServerUrl;

			internal ArrayList Entries;

			internal bool CheckOnline;

			internal bool CheckUpdates;

			internal bool ShowDialog;

			internal bool ShowTrialNotice;

			internal bool AutoActivate;

			internal string ProxyHost;

			internal string ProxyUser;

			internal bool ReportErrors;

			internal bool EnableLogging;

			internal bool AllowCopy;

			internal bool StrictMode;

			internal bool UseCache;

			internal bool ShowWatermark;

			internal bool RequireSignature;

			internal bool AllowDebug;

			internal bool IsTrial;

			internal string LicenseFile;

			internal bool ValidateOnStart;

			internal bool AllowRemote;

			internal bool SkipCheck;

			internal string ProductCode;

			internal bool IsActivated;

			internal int TrialDays;

			internal string DefaultKeyName;

			internal int RetryCount;

			internal int WarningDays;

			internal bool NotifyExpiry;

			internal bool AllowExport;

			internal int GraceDays;

			internal bool AutoRenew;

			internal DateTime NextCheck;

			internal bool UseProxy;

			internal int MaxDevices;

			internal bool UseCompression;

			internal int PollInterval;

			internal bool CheckClock;

			internal int SessionMinutes;

			internal bool AllowTimeSkew;

			internal int Revision;

			internal bool IsLocked;

			internal bool EnableHeartbeat;

			internal bool EnableCrypto;

			internal bool KeepAlive;

			internal bool AllowRoaming;

			internal bool UseHardwareId;

			internal bool UseMachineKey;

			internal bool AllowReactivate;

			internal bool RequireOnline;

			internal bool TrackUsage;

			internal bool EnableFallback;

			internal bool AllowEvaluation;

			internal bool ShowExpiry;

			internal bool ForceUpdate;

			internal bool AllowBackup;

			internal bool UseTls;

			internal bool VerifyHost;

			internal string StoreName;

			internal string ContactEmail;

			internal string SupportUrl;

			internal string BuyUrl;

			internal string RenewUrl;

			internal string ActivateUrl;

			internal string DeactivateUrl;

			internal string ValidateUrl;

			internal string HeartbeatUrl;

			internal string ProductUrl;

			internal string HelpUrl;

			internal bool IsEnabled;

			internal int CacheDays;

			internal string Notes;

			internal string Salt;

			internal Hashtable Attributes;

			internal static RsaKeyParameters LicenseKeys;
		}
	}
}
