/*
 * Makes IAFSSClient a wrapper around one native client reached through the _clientObject pointer.
 * The constructor registers the object in m_ObjectMap under a new object ID and creates the native
 * client; Startup hands the native side that ID as its context and a function pointer to
 * DispatchSensorEvent. Each request converts its managed arguments with NativeConverter, calls the
 * native method of the same name, converts the native out values back and casts the native result
 * to AT_RESULT, whose values match. ReleaseNativeMethodPointers undoes the constructor and
 * Startup; requests need a live _clientObject, so none may run after it.
 */
using System.Runtime.InteropServices;

namespace RenviNia.DotNetClientLib {
	public partial class IAFSSClient {
		/// <summary>
		/// The native client holds a function pointer to this delegate, so it is kept here for as
		/// long as the client lives.
		/// </summary>
		private AFSSClientLib.AFSSNotifyCallback _nativeCallback;

		/// <summary>
		/// The object ID is what the native side later gets as context; the map entry ties it to
		/// this object until ReleaseNativeMethodPointers removes it.
		/// </summary>
		public unsafe IAFSSClient() {
			m_ObjectID = GetNextObjectID();
			m_ObjectMap[m_ObjectID] = this;
			_clientObject = AFSSClientLib.IAFSSClient.Create();
		}

		// FULL OVERLOADS

		public unsafe AT_RESULT Startup(NotifyCallbackDelegate delCallback, object pvContext, uint flags) {
			// Callback and context are set before the native Startup, so they are in place before
			// the native client has the function pointer.
			_callbackDelegate = delCallback;
			m_ClientData = pvContext;
			// Rooting the delegate in a field before taking its pointer keeps it from being
			// collected while native code can still call it; a local would be collectable once
			// Startup returns.
			_nativeCallback = DispatchSensorEvent;
			// The native context is the object ID cast to a pointer, not a managed reference;
			// flags take values such as STARTUP_FLAG_AUTO_SESSION_SWITCH, which is 1.
			return (AT_RESULT)_clientObject->Startup(Marshal.GetFunctionPointerForDelegate(_nativeCallback), (void *)m_ObjectID, flags);
		}

		public unsafe AT_RESULT ReqFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, AFSSPayloadList payloadList, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bRoaming, uint priority) {
			// The finger goes over as its number (RightIndex is 2), and null payload or sensor
			// lists go over as null arrays.
			return (AT_RESULT)_clientObject->ReqFingerEnrollment((uint)eWhichFinger, userID, NativeConverter.ConvertPayloadList(payloadList), NativeConverter.ConvertSensorList(sensorList), bRoaming, priority);
		}

		public unsafe AT_RESULT ReqSelfStoreFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, out AFSSTemplate afssTemplate, AFSSPayloadList payloadList, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bStoreBoth, [MarshalAs(UnmanagedType.U1)] bool bRoaming, uint priority) {
			AFSSClientLib.AFSSTemplate nativeTemplate;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqSelfStoreFingerEnrollment((uint)eWhichFinger, userID, out nativeTemplate, NativeConverter.ConvertPayloadList(payloadList), NativeConverter.ConvertSensorList(sensorList), bStoreBoth, bRoaming, priority);
			// The template is converted whatever the result, so on a failure it holds whatever the
			// native call left, null giving null; check the result before using it.
			afssTemplate = NativeConverter.ConvertTemplate(nativeTemplate);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bListOnly, [MarshalAs(UnmanagedType.U1)] bool bRoamTemplates, uint priority) {
			AFSSClientLib.AFSSPayload nativePayload;
			AFSSClientLib.AFSSUserInfo nativeUserInfo;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqPayloadFromAuthentication(out nativePayload, out nativeUserInfo, NativeConverter.ConvertTemplateList(templateList), userID, NativeConverter.ConvertSensorList(sensorList), bListOnly, bRoamTemplates, priority);
			// Both out values are converted even when the result is a failure; a null native value
			// gives null.
			payload = NativeConverter.ConvertPayload(nativePayload);
			userInfo = NativeConverter.ConvertUserInfo(nativeUserInfo);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqPayloadFromCache(out AFSSPayload payload, AFSSUserInfo userInfo, AFSSSensorList sensorList, uint priority) {
			AFSSClientLib.AFSSPayload nativePayload;
			// The given user info is converted to native form for the call; passing null passes
			// null.
			AFSSClientLib.AT_RESULT result = _clientObject->ReqPayloadFromCache(out nativePayload, NativeConverter.ConvertUserInfo(userInfo), NativeConverter.ConvertSensorList(sensorList), priority);
			payload = NativeConverter.ConvertPayload(nativePayload);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT RequestImage(out AFSSSensorImage bitmap, ImageType imageType, AFSSSensorList sensorList, byte[] encryptionKey, uint priority) {
			byte[] image;
			AFSSClientLib.AT_RESULT result = _clientObject->RequestImage(out image, (uint)imageType, NativeConverter.ConvertSensorList(sensorList), encryptionKey, priority);
			// The native call returns only bytes, so the image's Type is the requested one; a null
			// byte array gives a null bitmap rather than an empty image.
			bitmap = image == null ? null : new AFSSSensorImage { Type = imageType, Data = image };
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqIdentifyUser(out AFSSUserInfo userInfo, out AFSSTemplateList templateList, [MarshalAs(UnmanagedType.U1)] bool bListOnly, byte[] userID, AFSSSensorList sensorList, uint priority) {
			AFSSClientLib.AFSSUserInfo nativeUserInfo;
			AFSSClientLib.AFSSTemplate[] nativeTemplates;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqIdentifyUser(out nativeUserInfo, out nativeTemplates, bListOnly, userID, NativeConverter.ConvertSensorList(sensorList), priority);
			userInfo = NativeConverter.ConvertUserInfo(nativeUserInfo);
			// A null native template array gives a null list, not an empty one.
			templateList = NativeConverter.ConvertTemplateList(nativeTemplates);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT InitializeSecurity(string ownerPassPhrase, string primarySensorSN, AFSSSensorList sensorList) {
			return (AT_RESULT)_clientObject->InitializeSecurity(ownerPassPhrase, primarySensorSN, NativeConverter.ConvertSensorList(sensorList));
		}

		public unsafe AT_RESULT SetBiometricConfiguration(AFSSBiometricConfiguration biometricConfiguration, AFSSSensorList sensorList) {
			// Only SecurityLevel reaches the native client; a null configuration throws
			// NullReferenceException before any native call.
			return (AT_RESULT)_clientObject->SetBiometricConfiguration(biometricConfiguration.SecurityLevel, NativeConverter.ConvertSensorList(sensorList));
		}

		public unsafe AT_RESULT ReqTemplateDeleteWithAuthentication(eFingerIndex eWhichFinger, byte[] userID, out AFSSUserInfo userInfo) {
			AFSSClientLib.AFSSUserInfo nativeUserInfo;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqTemplateDeleteWithAuthentication((uint)eWhichFinger, userID, out nativeUserInfo);
			userInfo = NativeConverter.ConvertUserInfo(nativeUserInfo);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqTemplateInsertWithAuthentication(ref AFSSTemplateList templateList, out AFSSUserInfo userInfo) {
			AFSSClientLib.AFSSUserInfo nativeUserInfo;
			// The caller's list is converted in, the native call may replace the array through
			// ref, and a new list built from that array is assigned back, so the caller's
			// reference always ends up pointing to a new list, or to null if the array came back
			// null.
			AFSSClientLib.AFSSTemplate[] nativeTemplates = NativeConverter.ConvertTemplateList(templateList);
			AFSSClientLib.AT_RESULT result = _clientObject->ReqTemplateInsertWithAuthentication(ref nativeTemplates, out nativeUserInfo);
			templateList = NativeConverter.ConvertTemplateList(nativeTemplates);
			userInfo = NativeConverter.ConvertUserInfo(nativeUserInfo);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqTemplateBackupMigrating(string rcOwnerPassPhrase, string rcBackupPassPhrase, string rcSensorSN, out byte[] rBackupData, byte[] pUserID, AFSSSensorList sensorList) {
			// The strings and the backup byte array pass through without conversion; only the
			// sensor list is converted.
			return (AT_RESULT)_clientObject->ReqTemplateBackupMigrating(rcOwnerPassPhrase, rcBackupPassPhrase, rcSensorSN, out rBackupData, pUserID, NativeConverter.ConvertSensorList(sensorList));
		}

		public unsafe AT_RESULT ReqTemplateRestoreMigrating(string rcOwnerPassPhrase, string rcBackupPassPhrase, string rcSensorSN, byte[] rBackupData, out AFSSTemplateList rTemplateList, AFSSSensorList sensorList) {
			AFSSClientLib.AFSSTemplate[] nativeTemplates;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqTemplateRestoreMigrating(rcOwnerPassPhrase, rcBackupPassPhrase, rcSensorSN, rBackupData, out nativeTemplates, NativeConverter.ConvertSensorList(sensorList));
			// Restored templates come back as a new list, null when the native array is null.
			rTemplateList = NativeConverter.ConvertTemplateList(nativeTemplates);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bListOnly, [MarshalAs(UnmanagedType.U1)] bool bRoamTemplates, uint priority) {
			AFSSClientLib.AFSSPayload[] nativePayloads;
			AFSSClientLib.AFSSUserInfo nativeUserInfo;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqFullPayloadListWithAuthentication(out nativePayloads, out nativeUserInfo, NativeConverter.ConvertTemplateList(templateList), userID, NativeConverter.ConvertSensorList(sensorList), bListOnly, bRoamTemplates, priority);
			// The native payload array becomes an AFSSPayloadList with one entry per element, with
			// null elements kept.
			payloadList = NativeConverter.ConvertPayloadList(nativePayloads);
			userInfo = NativeConverter.ConvertUserInfo(nativeUserInfo);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqFullPayloadListWithPassPhrase(string ownerPassPhrase, byte[] userID, out AFSSPayloadList payloadList, AFSSSensorList sensorList) {
			AFSSClientLib.AFSSPayload[] nativePayloads;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqFullPayloadListWithPassPhrase(ownerPassPhrase, userID, out nativePayloads, NativeConverter.ConvertSensorList(sensorList));
			payloadList = NativeConverter.ConvertPayloadList(nativePayloads);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqPayloadUpdateWithAuthentication(AFSSPayloadList payloadList, out AFSSTemplateList templateList, out AFSSUserInfo userInfo) {
			AFSSClientLib.AFSSTemplate[] nativeTemplates;
			AFSSClientLib.AFSSUserInfo nativeUserInfo;
			// The payload list is converted to a new array before the call, so later changes to
			// the caller's list do not reach it.
			AFSSClientLib.AT_RESULT result = _clientObject->ReqPayloadUpdateWithAuthentication(NativeConverter.ConvertPayloadList(payloadList), out nativeTemplates, out nativeUserInfo);
			templateList = NativeConverter.ConvertTemplateList(nativeTemplates);
			userInfo = NativeConverter.ConvertUserInfo(nativeUserInfo);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqPayloadUpdateWithPassPhrase(string ownerPassPhrase, byte[] userID, AFSSPayloadList payloadList, out AFSSTemplateList templateList) {
			AFSSClientLib.AFSSTemplate[] nativeTemplates;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqPayloadUpdateWithPassPhrase(ownerPassPhrase, userID, NativeConverter.ConvertPayloadList(payloadList), out nativeTemplates);
			templateList = NativeConverter.ConvertTemplateList(nativeTemplates);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqPayloadDeleteWithAuthentication(byte[] payloadIDArray, byte[] userID, out AFSSTemplateList templateList, out AFSSUserInfo userInfo) {
			AFSSClientLib.AFSSTemplate[] nativeTemplates;
			AFSSClientLib.AFSSUserInfo nativeUserInfo;
			// Both byte arrays go to the native call as given.
			AFSSClientLib.AT_RESULT result = _clientObject->ReqPayloadDeleteWithAuthentication(payloadIDArray, userID, out nativeTemplates, out nativeUserInfo);
			templateList = NativeConverter.ConvertTemplateList(nativeTemplates);
			userInfo = NativeConverter.ConvertUserInfo(nativeUserInfo);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT ReqPayloadDeleteWithPassPhrase(string ownerPassPhrase, byte[] userID, byte[] clientIDList, out AFSSTemplateList templateList) {
			AFSSClientLib.AFSSTemplate[] nativeTemplates;
			AFSSClientLib.AT_RESULT result = _clientObject->ReqPayloadDeleteWithPassPhrase(ownerPassPhrase, userID, clientIDList, out nativeTemplates);
			templateList = NativeConverter.ConvertTemplateList(nativeTemplates);
			return (AT_RESULT)result;
		}

		public unsafe AT_RESULT GetPayloadSize(byte[] userID, byte ucClientID, out ushort ruwPayloadSize, AFSSSensorList sensorList) {
			// The size is a ushort, so at most 65535; the native call writes the out value
			// directly.
			return (AT_RESULT)_clientObject->GetPayloadSize(userID, ucClientID, out ruwPayloadSize, NativeConverter.ConvertSensorList(sensorList));
		}

		public unsafe AT_RESULT GetTotalPayloadSpaceRemaining(byte[] userID, out ushort ruwPayloadSize, AFSSSensorList sensorList) {
			return (AT_RESULT)_clientObject->GetTotalPayloadSpaceRemaining(userID, out ruwPayloadSize, NativeConverter.ConvertSensorList(sensorList));
		}

		public unsafe AT_RESULT ReqBatchUpdateWithAuthentication(byte[] userID, AFSSPayloadList payloadList, AFSSFingerIndexList fingerIndexList, AFSSSensorList sensorList) {
			// All four arguments are converted, and null lists pass as null.
			return (AT_RESULT)_clientObject->ReqBatchUpdateWithAuthentication(userID, NativeConverter.ConvertPayloadList(payloadList), NativeConverter.ConvertFingerIndexList(fingerIndexList), NativeConverter.ConvertSensorList(sensorList));
		}

		public unsafe AT_RESULT GetSensorTemplates(out AFSSTemplateList sensorTemplates, byte[] poUserID, AFSSSensorList sensorList) {
			AFSSClientLib.AFSSTemplate[] nativeTemplates;
			AFSSClientLib.AT_RESULT result = _clientObject->GetSensorTemplates(out nativeTemplates, poUserID, NativeConverter.ConvertSensorList(sensorList));
			sensorTemplates = NativeConverter.ConvertTemplateList(nativeTemplates);
			return (AT_RESULT)result;
		}

		// INTERNAL METHODS

		/// <summary>
		/// Called by Dispose(true): the object leaves m_ObjectMap, and the native client is shut
		/// down and freed.
		/// </summary>
		internal unsafe void ReleaseNativeMethodPointers() {
			// Removal comes first and does not depend on the pointer, so the map entry goes even
			// when the native client was already released.
			m_ObjectMap.Remove(m_ObjectID);
			// Because the pointer is cleared after the first call, a second call skips Shutdown
			// and Release.
			if (_clientObject != null) {
				// The native client is shut down before Release frees it; in the other order
				// Shutdown would be called through a freed pointer.
				_clientObject->Shutdown();
				AFSSClientLib.IAFSSClient.Release(_clientObject);
				_clientObject = null;
			}
			// Cleared last, after the native client is shut down, so the delegate stays rooted for
			// as long as the native side could call it.
			_nativeCallback = null;
		}
	}
}
