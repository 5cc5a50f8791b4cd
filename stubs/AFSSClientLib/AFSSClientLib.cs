// STAND-IN for the native AFSS client library and the fingerprint sensor behind it, which can't
// be had here. One simulated sensor per process: a caller presents fingers with
// SimulatedSensor.PresentFinger, and a request that needs a finger takes the next one. It keeps
// templates, payloads, the owner passphrase, the biometric configuration and the last
// authenticated user. Flags with no meaning for one sensor, and the priority, are ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace RenviNia.AFSSClientLib {
	public enum AT_RESULT {
		AT_SUCCESS = 0,
		AT_INVALID_PARAMETER = 1,
		AT_TIMEOUT = 2,
		AT_NO_MATCH = 3,
		AT_NOT_FOUND = 4,
		AT_BAD_PASSPHRASE = 5,
		AT_INSUFFICIENT_SPACE = 6,
		AT_SENSOR_NOT_FOUND = 7,
	}

	public struct AFSSEvent {
		public const uint EVENT_FINGER_READ = 1;
		public uint EventType;
	}

	public unsafe delegate AT_RESULT AFSSNotifyCallback(void *data, AFSSEvent *clientEvent);

	public class AFSSUserInfo {
		public byte[] UserID;
		public uint Finger;
	}

	public class AFSSPayload {
		public byte ClientID;
		public byte[] Data;
	}

	public class AFSSTemplate {
		public byte[] UserID;
		public uint Finger;
		public byte[] Data;
	}

	public static class SimulatedSensor {
		public const string SerialNumber = "SIM-00000001";
		internal const int PayloadCapacity = 1024;
		internal static readonly object s_Lock = new object();
		internal static readonly Queue<byte[]> s_Fingers = new Queue<byte[]>();
		internal static readonly List<AFSSTemplate> s_Templates = new List<AFSSTemplate>();
		internal static readonly Dictionary<string, SortedDictionary<byte, byte[]>> s_Payloads = new Dictionary<string, SortedDictionary<byte, byte[]>>();
		internal static string s_OwnerPassPhrase;
		internal static uint s_SecurityLevel;
		internal static AFSSUserInfo s_Cache;

		/// <summary>
		/// Queues a finger for the next request that reads one.
		/// </summary>
		public static void PresentFinger(byte[] print) {
			lock (s_Lock) { s_Fingers.Enqueue(print); }
		}
	}

	/// <summary>
	/// The native client object. It lives in unmanaged memory and holds its callback and the
	/// data pointer handed back with each event.
	/// </summary>
	public unsafe struct IAFSSClient {
		private const string BackupMagic = "AFSS-BACKUP";
		private IntPtr m_Callback;
		private IntPtr m_Data;

		public static IAFSSClient *Create() {
			IAFSSClient *client = (IAFSSClient *)Marshal.AllocHGlobal(sizeof(IAFSSClient));
			*client = new IAFSSClient();
			return client;
		}

		public static void Release(IAFSSClient *client) {
			Marshal.FreeHGlobal((IntPtr)client);
		}

		public AT_RESULT Startup(IntPtr callback, void *data, uint flags) {
			m_Callback = callback;
			m_Data = (IntPtr)data;
			return AT_RESULT.AT_SUCCESS;
		}

		public void Shutdown() {
			m_Callback = IntPtr.Zero;
		}

		public AT_RESULT ReqFingerEnrollment(uint finger, byte[] userID, AFSSPayload[] payloadList, string[] sensorList, bool bRoaming, uint priority) {
			AFSSTemplate template;
			return Enroll(finger, userID, payloadList, sensorList, true, out template);
		}

		public AT_RESULT ReqSelfStoreFingerEnrollment(uint finger, byte[] userID, out AFSSTemplate template, AFSSPayload[] payloadList, string[] sensorList, bool bStoreBoth, bool bRoaming, uint priority) {
			return Enroll(finger, userID, payloadList, sensorList, bStoreBoth, out template);
		}

		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo, AFSSTemplate[] templateList, byte[] userID, string[] sensorList, bool bListOnly, bool bRoamTemplates, uint priority) {
			payload = null;
			AT_RESULT result = Authenticate(templateList, userID, sensorList, out userInfo);
			if (result == AT_RESULT.AT_SUCCESS) { payload = FirstPayload(userInfo.UserID); }
			return result;
		}

		public AT_RESULT ReqPayloadFromCache(out AFSSPayload payload, AFSSUserInfo userInfo, string[] sensorList, uint priority) {
			payload = null;
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			lock (SimulatedSensor.s_Lock) {
				AFSSUserInfo cache = SimulatedSensor.s_Cache;
				if (cache == null) { return AT_RESULT.AT_NOT_FOUND; }
				if (userInfo != null && !userInfo.UserID.SequenceEqual(cache.UserID)) { return AT_RESULT.AT_NO_MATCH; }
				payload = FirstPayload(cache.UserID);
				return AT_RESULT.AT_SUCCESS;
			}
		}

		public AT_RESULT RequestImage(out byte[] image, uint imageType, string[] sensorList, byte[] encryptionKey, uint priority) {
			image = null;
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			return ReadFinger(out image);
		}

		public AT_RESULT ReqIdentifyUser(out AFSSUserInfo userInfo, out AFSSTemplate[] templateList, bool bListOnly, byte[] userID, string[] sensorList, uint priority) {
			templateList = null;
			AT_RESULT result = Authenticate(null, userID, sensorList, out userInfo);
			if (result == AT_RESULT.AT_SUCCESS) { templateList = TemplatesOf(userInfo.UserID); }
			return result;
		}

		public AT_RESULT InitializeSecurity(string ownerPassPhrase, string primarySensorSN, string[] sensorList) {
			if (string.IsNullOrEmpty(ownerPassPhrase)) { return AT_RESULT.AT_INVALID_PARAMETER; }
			if (primarySensorSN != SimulatedSensor.SerialNumber || !OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			lock (SimulatedSensor.s_Lock) {
				if (SimulatedSensor.s_OwnerPassPhrase == null) { SimulatedSensor.s_OwnerPassPhrase = ownerPassPhrase; }
				return CheckOwner(ownerPassPhrase);
			}
		}

		public AT_RESULT SetBiometricConfiguration(uint securityLevel, string[] sensorList) {
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			SimulatedSensor.s_SecurityLevel = securityLevel;
			return AT_RESULT.AT_SUCCESS;
		}

		public AT_RESULT ReqTemplateDeleteWithAuthentication(uint finger, byte[] userID, out AFSSUserInfo userInfo) {
			AT_RESULT result = Authenticate(null, userID, null, out userInfo);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			byte[] matchedUser = userInfo.UserID;
			lock (SimulatedSensor.s_Lock) {
				int removed = SimulatedSensor.s_Templates.RemoveAll(t => t.Finger == finger && t.UserID.SequenceEqual(matchedUser));
				return removed > 0 ? AT_RESULT.AT_SUCCESS : AT_RESULT.AT_NOT_FOUND;
			}
		}

		public AT_RESULT ReqTemplateInsertWithAuthentication(ref AFSSTemplate[] templateList, out AFSSUserInfo userInfo) {
			userInfo = null;
			if (templateList == null) { return AT_RESULT.AT_INVALID_PARAMETER; }
			AT_RESULT result = Authenticate(templateList, null, null, out userInfo);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			StoreTemplates(templateList);
			templateList = TemplatesOf(userInfo.UserID);
			return result;
		}

		public AT_RESULT ReqTemplateBackupMigrating(string ownerPassPhrase, string backupPassPhrase, string sensorSN, out byte[] backupData, byte[] userID, string[] sensorList) {
			backupData = null;
			AT_RESULT result = CheckMigrating(ownerPassPhrase, backupPassPhrase, sensorSN, sensorList);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			MemoryStream plain = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(plain);
			AFSSTemplate[] templates = TemplatesOf(userID);
			writer.Write(BackupMagic);
			writer.Write(templates.Length);
			foreach (AFSSTemplate t in templates) {
				writer.Write(t.UserID.Length); writer.Write(t.UserID);
				writer.Write(t.Finger);
				writer.Write(t.Data.Length); writer.Write(t.Data);
			}
			using (Aes aes = BackupCipher(backupPassPhrase)) {
				aes.GenerateIV();
				byte[] sealedData = aes.CreateEncryptor().TransformFinalBlock(plain.ToArray(), 0, (int)plain.Length);
				backupData = aes.IV.Concat(sealedData).ToArray();
			}
			return AT_RESULT.AT_SUCCESS;
		}

		public AT_RESULT ReqTemplateRestoreMigrating(string ownerPassPhrase, string backupPassPhrase, string sensorSN, byte[] backupData, out AFSSTemplate[] templateList, string[] sensorList) {
			templateList = null;
			AT_RESULT result = CheckMigrating(ownerPassPhrase, backupPassPhrase, sensorSN, sensorList);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			if (backupData == null || backupData.Length < 16) { return AT_RESULT.AT_INVALID_PARAMETER; }
			AFSSTemplate[] restored;
			try {
				using (Aes aes = BackupCipher(backupPassPhrase)) {
					aes.IV = backupData.Take(16).ToArray();
					byte[] plain = aes.CreateDecryptor().TransformFinalBlock(backupData, 16, backupData.Length - 16);
					BinaryReader reader = new BinaryReader(new MemoryStream(plain));
					if (reader.ReadString() != BackupMagic) { return AT_RESULT.AT_BAD_PASSPHRASE; }
					restored = new AFSSTemplate[reader.ReadInt32()];
					for (int i = 0; i < restored.Length; i++) {
						restored[i] = new AFSSTemplate { UserID = reader.ReadBytes(reader.ReadInt32()), Finger = reader.ReadUInt32() };
						restored[i].Data = reader.ReadBytes(reader.ReadInt32());
					}
				}
			} catch (Exception e) when (e is CryptographicException || e is IOException) {
				return AT_RESULT.AT_BAD_PASSPHRASE;
			}
			StoreTemplates(restored);
			templateList = restored;
			return AT_RESULT.AT_SUCCESS;
		}

		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayload[] payloadList, out AFSSUserInfo userInfo, AFSSTemplate[] templateList, byte[] userID, string[] sensorList, bool bListOnly, bool bRoamTemplates, uint priority) {
			payloadList = null;
			AT_RESULT result = Authenticate(templateList, userID, sensorList, out userInfo);
			if (result == AT_RESULT.AT_SUCCESS) { payloadList = PayloadsOf(userInfo.UserID); }
			return result;
		}

		public AT_RESULT ReqFullPayloadListWithPassPhrase(string ownerPassPhrase, byte[] userID, out AFSSPayload[] payloadList, string[] sensorList) {
			payloadList = null;
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			AT_RESULT result = CheckOwner(ownerPassPhrase);
			if (result == AT_RESULT.AT_SUCCESS) { payloadList = PayloadsOf(userID); }
			return result;
		}

		public AT_RESULT ReqPayloadUpdateWithAuthentication(AFSSPayload[] payloadList, out AFSSTemplate[] templateList, out AFSSUserInfo userInfo) {
			templateList = null;
			AT_RESULT result = Authenticate(null, null, null, out userInfo);
			return result != AT_RESULT.AT_SUCCESS ? result : UpdatePayloads(userInfo.UserID, payloadList, null, out templateList);
		}

		public AT_RESULT ReqPayloadUpdateWithPassPhrase(string ownerPassPhrase, byte[] userID, AFSSPayload[] payloadList, out AFSSTemplate[] templateList) {
			templateList = null;
			AT_RESULT result = CheckOwner(ownerPassPhrase);
			return result != AT_RESULT.AT_SUCCESS ? result : UpdatePayloads(userID, payloadList, null, out templateList);
		}

		public AT_RESULT ReqPayloadDeleteWithAuthentication(byte[] payloadIDArray, byte[] userID, out AFSSTemplate[] templateList, out AFSSUserInfo userInfo) {
			templateList = null;
			AT_RESULT result = Authenticate(null, userID, null, out userInfo);
			return result != AT_RESULT.AT_SUCCESS ? result : UpdatePayloads(userInfo.UserID, null, payloadIDArray, out templateList);
		}

		public AT_RESULT ReqPayloadDeleteWithPassPhrase(string ownerPassPhrase, byte[] userID, byte[] clientIDList, out AFSSTemplate[] templateList) {
			templateList = null;
			AT_RESULT result = CheckOwner(ownerPassPhrase);
			return result != AT_RESULT.AT_SUCCESS ? result : UpdatePayloads(userID, null, clientIDList, out templateList);
		}

		public AT_RESULT GetPayloadSize(byte[] userID, byte clientID, out ushort payloadSize, string[] sensorList) {
			payloadSize = 0;
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			AFSSPayload payload = PayloadsOf(userID).FirstOrDefault(p => p.ClientID == clientID);
			if (payload == null) { return AT_RESULT.AT_NOT_FOUND; }
			payloadSize = (ushort)payload.Data.Length;
			return AT_RESULT.AT_SUCCESS;
		}

		public AT_RESULT GetTotalPayloadSpaceRemaining(byte[] userID, out ushort payloadSize, string[] sensorList) {
			payloadSize = 0;
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			payloadSize = (ushort)(SimulatedSensor.PayloadCapacity - PayloadsOf(userID).Sum(p => p.Data.Length));
			return AT_RESULT.AT_SUCCESS;
		}

		public AT_RESULT ReqBatchUpdateWithAuthentication(byte[] userID, AFSSPayload[] payloadList, uint[] fingerIndexList, string[] sensorList) {
			AFSSUserInfo userInfo;
			AFSSTemplate[] templateList;
			AT_RESULT result = Authenticate(null, userID, sensorList, out userInfo);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			result = UpdatePayloads(userInfo.UserID, payloadList, null, out templateList);
			if (result == AT_RESULT.AT_SUCCESS && fingerIndexList != null) {
				byte[] matchedUser = userInfo.UserID;
				lock (SimulatedSensor.s_Lock) {
					SimulatedSensor.s_Templates.RemoveAll(t => t.UserID.SequenceEqual(matchedUser) && !fingerIndexList.Contains(t.Finger));
				}
			}
			return result;
		}

		public AT_RESULT GetSensorTemplates(out AFSSTemplate[] templateList, byte[] userID, string[] sensorList) {
			templateList = null;
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			templateList = TemplatesOf(userID);
			return AT_RESULT.AT_SUCCESS;
		}

		// SENSOR WORK

		/// <summary>
		/// Takes the next presented finger, or times out when none is queued. Each finger read
		/// raises an event through the registered callback.
		/// </summary>
		private AT_RESULT ReadFinger(out byte[] print) {
			lock (SimulatedSensor.s_Lock) {
				print = SimulatedSensor.s_Fingers.Count > 0 ? SimulatedSensor.s_Fingers.Dequeue() : null;
			}
			if (print == null) { return AT_RESULT.AT_TIMEOUT; }
			if (m_Callback != IntPtr.Zero) {
				AFSSEvent readEvent = new AFSSEvent { EventType = AFSSEvent.EVENT_FINGER_READ };
				Marshal.GetDelegateForFunctionPointer<AFSSNotifyCallback>(m_Callback)((void *)m_Data, &readEvent);
			}
			return AT_RESULT.AT_SUCCESS;
		}

		/// <summary>
		/// Reads a finger and matches it to a template with the same data: within the template list
		/// given, else the sensor's own; within the user ID when one is given. A match becomes the
		/// cached user.
		/// </summary>
		private AT_RESULT Authenticate(AFSSTemplate[] templateList, byte[] userID, string[] sensorList, out AFSSUserInfo userInfo) {
			userInfo = null;
			byte[] print;
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			AT_RESULT result = ReadFinger(out print);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			lock (SimulatedSensor.s_Lock) {
				AFSSTemplate match = (templateList ?? SimulatedSensor.s_Templates.ToArray())
					.FirstOrDefault(t => (userID == null || t.UserID.SequenceEqual(userID)) && t.Data.SequenceEqual(print));
				if (match == null) { return AT_RESULT.AT_NO_MATCH; }
				userInfo = new AFSSUserInfo { UserID = match.UserID, Finger = match.Finger };
				SimulatedSensor.s_Cache = userInfo;
			}
			return AT_RESULT.AT_SUCCESS;
		}

		private AT_RESULT Enroll(uint finger, byte[] userID, AFSSPayload[] payloadList, string[] sensorList, bool bStore, out AFSSTemplate template) {
			template = null;
			byte[] print;
			AFSSTemplate[] ignored;
			if (userID == null || userID.Length == 0) { return AT_RESULT.AT_INVALID_PARAMETER; }
			if (!OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			AT_RESULT result = ReadFinger(out print);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			result = UpdatePayloads(userID, payloadList, null, out ignored);
			if (result != AT_RESULT.AT_SUCCESS) { return result; }
			template = new AFSSTemplate { UserID = userID, Finger = finger, Data = print };
			if (bStore) { StoreTemplates(new[] { template }); }
			return AT_RESULT.AT_SUCCESS;
		}

		/// <summary>
		/// Sets the payloads given (by client ID) and deletes the IDs given, within the user's
		/// capacity, then gives back the user's templates.
		/// </summary>
		private static AT_RESULT UpdatePayloads(byte[] userID, AFSSPayload[] payloadList, byte[] deleteIDs, out AFSSTemplate[] templateList) {
			templateList = null;
			if (userID == null) { return AT_RESULT.AT_INVALID_PARAMETER; }
			lock (SimulatedSensor.s_Lock) {
				SortedDictionary<byte, byte[]> stored;
				string key = Convert.ToBase64String(userID);
				if (!SimulatedSensor.s_Payloads.TryGetValue(key, out stored)) { stored = new SortedDictionary<byte, byte[]>(); }
				SortedDictionary<byte, byte[]> updated = new SortedDictionary<byte, byte[]>(stored);
				foreach (AFSSPayload payload in payloadList ?? new AFSSPayload[0]) { updated[payload.ClientID] = payload.Data ?? new byte[0]; }
				foreach (byte clientID in deleteIDs ?? new byte[0]) { updated.Remove(clientID); }
				if (updated.Values.Sum(d => d.Length) > SimulatedSensor.PayloadCapacity) { return AT_RESULT.AT_INSUFFICIENT_SPACE; }
				SimulatedSensor.s_Payloads[key] = updated;
			}
			templateList = TemplatesOf(userID);
			return AT_RESULT.AT_SUCCESS;
		}

		private static AFSSPayload[] PayloadsOf(byte[] userID) {
			SortedDictionary<byte, byte[]> stored;
			lock (SimulatedSensor.s_Lock) {
				if (userID == null || !SimulatedSensor.s_Payloads.TryGetValue(Convert.ToBase64String(userID), out stored)) { return new AFSSPayload[0]; }
				return stored.Select(p => new AFSSPayload { ClientID = p.Key, Data = p.Value }).ToArray();
			}
		}

		/// <summary>
		/// The payload with the user's lowest client ID, or null when the user has none.
		/// </summary>
		private static AFSSPayload FirstPayload(byte[] userID) {
			return PayloadsOf(userID).FirstOrDefault();
		}

		/// <summary>
		/// The sensor's templates, of one user when a user ID is given.
		/// </summary>
		private static AFSSTemplate[] TemplatesOf(byte[] userID) {
			lock (SimulatedSensor.s_Lock) {
				return SimulatedSensor.s_Templates.Where(t => userID == null || t.UserID.SequenceEqual(userID)).ToArray();
			}
		}

		/// <summary>
		/// Stores each template, replacing the one of the same user and finger.
		/// </summary>
		private static void StoreTemplates(AFSSTemplate[] templateList) {
			lock (SimulatedSensor.s_Lock) {
				foreach (AFSSTemplate template in templateList) {
					SimulatedSensor.s_Templates.RemoveAll(t => t.Finger == template.Finger && t.UserID.SequenceEqual(template.UserID));
					SimulatedSensor.s_Templates.Add(template);
				}
			}
		}

		private static bool OnSensor(string[] sensorList) {
			return sensorList == null || sensorList.Contains(SimulatedSensor.SerialNumber);
		}

		private static AT_RESULT CheckOwner(string ownerPassPhrase) {
			lock (SimulatedSensor.s_Lock) {
				bool isOwner = SimulatedSensor.s_OwnerPassPhrase != null && SimulatedSensor.s_OwnerPassPhrase == ownerPassPhrase;
				return isOwner ? AT_RESULT.AT_SUCCESS : AT_RESULT.AT_BAD_PASSPHRASE;
			}
		}

		private static AT_RESULT CheckMigrating(string ownerPassPhrase, string backupPassPhrase, string sensorSN, string[] sensorList) {
			if (string.IsNullOrEmpty(backupPassPhrase)) { return AT_RESULT.AT_INVALID_PARAMETER; }
			if (sensorSN != SimulatedSensor.SerialNumber || !OnSensor(sensorList)) { return AT_RESULT.AT_SENSOR_NOT_FOUND; }
			return CheckOwner(ownerPassPhrase);
		}

		/// <summary>
		/// AES keyed by the SHA-256 of the backup passphrase.
		/// </summary>
		private static Aes BackupCipher(string backupPassPhrase) {
			Aes aes = Aes.Create();
			using (SHA256 sha = SHA256.Create()) { aes.Key = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(backupPassPhrase)); }
			return aes;
		}
	}
}
