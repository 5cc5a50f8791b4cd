/*
 * Wraps a native client object for .NET callers and routes native sensor events back to the
 * managed instance they belong to. Most of the members are convenience overloads that fill
 * trailing arguments with defaults (null lists, null user IDs, false flags,
 * Constants.DEFAULT_PRIORITY) and forward to the longest overload of the same name in the partial
 * class. Events arrive through the static DispatchSensorEvent, which reads an integer ID carried
 * in the native context pointer and looks it up in the shared m_ObjectMap. It then calls that
 * instance's DoHandleSensorEvent, which converts the event with NativeConverter and passes it to
 * the stored callback delegate together with m_ClientData. Dispose(true) releases the native
 * method pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using RenviNia.AFSSClientLib;

namespace RenviNia.DotNetClientLib {
	public partial class IAFSSClient : AFSSUserObjectBase, IDisposable {
		/// <summary>
		/// Raw pointer to the native client object, so it is only meaningful while that native
		/// object exists.
		/// </summary>
		internal unsafe AFSSClientLib.IAFSSClient *_clientObject;
		private int m_ObjectID;
		/// <summary>
		/// Passed unchanged as the second argument of every callback invocation in
		/// DoHandleSensorEvent.
		/// </summary>
		private object m_ClientData;
		/// <summary>
		/// When this is null, DoHandleSensorEvent returns 0 before converting the native event.
		/// </summary>
		private NotifyCallbackDelegate _callbackDelegate;
		/// <summary>
		/// Shared by all instances. It is only advanced through GetNextObjectID, so with the
		/// initial value of 1 the first ID handed out is 2.
		/// </summary>
		internal static int m_NextObjectID = 1;
		/// <summary>
		/// Static map from integer ID to instance, shared by every client. DispatchSensorEvent
		/// reads it to find the target of a native event, and an ID missing from the map causes
		/// that event to be dropped.
		/// </summary>
		internal static Dictionary<int, IAFSSClient> m_ObjectMap = new Dictionary<int, IAFSSClient>();

		// Overloaded methods to support "optional" arguments with default values
		public AT_RESULT Startup(NotifyCallbackDelegate delCallback) {
			// Defaults to no context object and the STARTUP_FLAG_AUTO_SESSION_SWITCH startup flag.
			return Startup(delCallback, null, Constants.STARTUP_FLAG_AUTO_SESSION_SWITCH);
		}
		public AT_RESULT Startup(NotifyCallbackDelegate delCallback, object pvContext) {
			// Keeps the caller's context but still uses the auto-session-switch flag.
			return Startup(delCallback, pvContext, Constants.STARTUP_FLAG_AUTO_SESSION_SWITCH);
		}

		public AT_RESULT ReqFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID) {
			// Each ReqFingerEnrollment overload adds the next argument in order. Anything omitted
			// becomes null for the payload and sensor lists, false for roaming, and
			// DEFAULT_PRIORITY for priority.
			return ReqFingerEnrollment(eWhichFinger, userID, null, null, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, AFSSPayloadList payloadList) {
			return ReqFingerEnrollment(eWhichFinger, userID, payloadList, null, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, AFSSPayloadList payloadList, AFSSSensorList sensorList) {
			return ReqFingerEnrollment(eWhichFinger, userID, payloadList, sensorList, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		/// <summary>
		/// MarshalAs U1 makes the bool cross the interop boundary as a single byte.
		/// </summary>
		public AT_RESULT ReqFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, AFSSPayloadList payloadList, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bRoaming) {
			return ReqFingerEnrollment(eWhichFinger, userID, payloadList, sensorList, bRoaming, (uint)Constants.DEFAULT_PRIORITY);
		}

		public AT_RESULT ReqSelfStoreFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, out AFSSTemplate afssTemplate) {
			// The out template is passed straight through. bStoreBoth and bRoaming default to
			// false, both lists to null, and the priority to DEFAULT_PRIORITY.
			return ReqSelfStoreFingerEnrollment(eWhichFinger, userID, out afssTemplate, null, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqSelfStoreFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, out AFSSTemplate afssTemplate, AFSSPayloadList payloadList) {
			return ReqSelfStoreFingerEnrollment(eWhichFinger, userID, out afssTemplate, payloadList, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqSelfStoreFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, out AFSSTemplate afssTemplate, AFSSPayloadList payloadList, AFSSSensorList sensorList) {
			return ReqSelfStoreFingerEnrollment(eWhichFinger, userID, out afssTemplate, payloadList, sensorList, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqSelfStoreFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, out AFSSTemplate afssTemplate, AFSSPayloadList payloadList, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bStoreBoth) {
			return ReqSelfStoreFingerEnrollment(eWhichFinger, userID, out afssTemplate, payloadList, sensorList, bStoreBoth, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqSelfStoreFingerEnrollment(eFingerIndex eWhichFinger, byte[] userID, out AFSSTemplate afssTemplate, AFSSPayloadList payloadList, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bStoreBoth, [MarshalAs(UnmanagedType.U1)] bool bRoaming) {
			return ReqSelfStoreFingerEnrollment(eWhichFinger, userID, out afssTemplate, payloadList, sensorList, bStoreBoth, bRoaming, (uint)Constants.DEFAULT_PRIORITY);
		}

		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload) {
			// The user info produced by the full overload is discarded. The default initialisation
			// is not required, because an out argument is always assigned by the callee.
			AFSSUserInfo userInfo = default(AFSSUserInfo);
			return ReqPayloadFromAuthentication(out payload, out userInfo, null, null, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo) {
			// Every omitted input is null (template list, user ID, sensor list) or false
			// (bListOnly, bRoamTemplates), and the priority is DEFAULT_PRIORITY.
			return ReqPayloadFromAuthentication(out payload, out userInfo, null, null, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo, AFSSTemplateList templateList) {
			return ReqPayloadFromAuthentication(out payload, out userInfo, templateList, null, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID) {
			return ReqPayloadFromAuthentication(out payload, out userInfo, templateList, userID, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList) {
			return ReqPayloadFromAuthentication(out payload, out userInfo, templateList, userID, sensorList, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bListOnly) {
			return ReqPayloadFromAuthentication(out payload, out userInfo, templateList, userID, sensorList, bListOnly, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromAuthentication(out AFSSPayload payload, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bListOnly, [MarshalAs(UnmanagedType.U1)] bool bRoamTemplates) {
			return ReqPayloadFromAuthentication(out payload, out userInfo, templateList, userID, sensorList, bListOnly, bRoamTemplates, (uint)Constants.DEFAULT_PRIORITY);
		}

		public AT_RESULT ReqPayloadFromCache(out AFSSPayload payload) {
			// In this method userInfo is an input, not an out argument, so leaving it out passes
			// null.
			return ReqPayloadFromCache(out payload, null, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromCache(out AFSSPayload payload, AFSSUserInfo userInfo) {
			return ReqPayloadFromCache(out payload, userInfo, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqPayloadFromCache(out AFSSPayload payload, AFSSUserInfo userInfo, AFSSSensorList sensorList) {
			return ReqPayloadFromCache(out payload, userInfo, sensorList, (uint)Constants.DEFAULT_PRIORITY);
		}

		public AT_RESULT RequestImage(out AFSSSensorImage bitmap) {
			// Defaults to a DIB image with no sensor list and no encryption key.
			return RequestImage(out bitmap, ImageType.ImageType_DIB, null, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT RequestImage(out AFSSSensorImage bitmap, ImageType imageType) {
			return RequestImage(out bitmap, imageType, null, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT RequestImage(out AFSSSensorImage bitmap, ImageType imageType, AFSSSensorList sensorList) {
			return RequestImage(out bitmap, imageType, sensorList, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT RequestImage(out AFSSSensorImage bitmap, ImageType imageType, AFSSSensorList sensorList, byte[] encryptionKey) {
			return RequestImage(out bitmap, imageType, sensorList, encryptionKey, (uint)Constants.DEFAULT_PRIORITY);
		}

		public AT_RESULT ReqIdentifyUser(out AFSSUserInfo userInfo, out AFSSTemplateList templateList) {
			// bListOnly defaults to false, userID and sensorList to null, and priority to
			// DEFAULT_PRIORITY.
			return ReqIdentifyUser(out userInfo, out templateList, false, null, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqIdentifyUser(out AFSSUserInfo userInfo, out AFSSTemplateList templateList, [MarshalAs(UnmanagedType.U1)] bool bListOnly) {
			return ReqIdentifyUser(out userInfo, out templateList, bListOnly, null, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqIdentifyUser(out AFSSUserInfo userInfo, out AFSSTemplateList templateList, [MarshalAs(UnmanagedType.U1)] bool bListOnly, byte[] userID) {
			return ReqIdentifyUser(out userInfo, out templateList, bListOnly, userID, null, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqIdentifyUser(out AFSSUserInfo userInfo, out AFSSTemplateList templateList, [MarshalAs(UnmanagedType.U1)] bool bListOnly, byte[] userID, AFSSSensorList sensorList) {
			return ReqIdentifyUser(out userInfo, out templateList, bListOnly, userID, sensorList, (uint)Constants.DEFAULT_PRIORITY);
		}

		public AT_RESULT InitializeSecurity(string ownerPassPhrase, string primarySensorSN) {
			// Passes null as the third argument of the full overload.
			return InitializeSecurity(ownerPassPhrase, primarySensorSN, null);
		}

		public AT_RESULT SetBiometricConfiguration(AFSSBiometricConfiguration biometricConfiguration) {
			// Passes null as the second argument of the full overload.
			return SetBiometricConfiguration(biometricConfiguration, null);
		}

		public AT_RESULT ReqTemplateDeleteWithAuthentication(eFingerIndex eWhichFinger) {
			// The user info returned by the authenticated delete is discarded.
			AFSSUserInfo userInfo;
			// A null user ID is forwarded when the caller gives none.
			return ReqTemplateDeleteWithAuthentication(eWhichFinger, null, out userInfo);
		}
		public AT_RESULT ReqTemplateDeleteWithAuthentication(eFingerIndex eWhichFinger, byte[] userID) {
			AFSSUserInfo userInfo;
			return ReqTemplateDeleteWithAuthentication(eWhichFinger, userID, out userInfo);
		}

		/// <summary>
		/// The list is passed by ref, so the full overload may replace the caller's reference. The
		/// returned user info is dropped.
		/// </summary>
		public AT_RESULT ReqTemplateInsertWithAuthentication(ref AFSSTemplateList templateList) {
			AFSSUserInfo userInfo = null;
			return ReqTemplateInsertWithAuthentication(ref templateList, out userInfo);
		}

		public AT_RESULT ReqTemplateBackupMigrating(string rcOwnerPassPhrase, string rcBackupPassPhrase, string rcSensorSN, out byte[] rBackupData) {
			// The user ID and the last argument both default to null. The backup bytes come back
			// through rBackupData.
			return ReqTemplateBackupMigrating(rcOwnerPassPhrase, rcBackupPassPhrase, rcSensorSN, out rBackupData, null, null);
		}
		public AT_RESULT ReqTemplateBackupMigrating(string rcOwnerPassPhrase, string rcBackupPassPhrase, string rcSensorSN, out byte[] rBackupData, byte[] pUserID) {
			return ReqTemplateBackupMigrating(rcOwnerPassPhrase, rcBackupPassPhrase, rcSensorSN, out rBackupData, pUserID, null);
		}

		public AT_RESULT ReqTemplateRestoreMigrating(string rcOwnerPassPhrase, string rcBackupPassPhrase, string rcSensorSN, byte[] rBackupData, out AFSSTemplateList rTemplateList) {
			// Only the final argument is defaulted, to null.
			return ReqTemplateRestoreMigrating(rcOwnerPassPhrase, rcBackupPassPhrase, rcSensorSN, rBackupData, out rTemplateList, null);
		}

		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList) {
			// The user info is discarded. All other omitted inputs default as in
			// ReqPayloadFromAuthentication: null lists and ID, false flags, DEFAULT_PRIORITY.
			AFSSUserInfo userInfo = null;
			return ReqFullPayloadListWithAuthentication(out payloadList, out userInfo, null, null, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList, out AFSSUserInfo userInfo) {
			return ReqFullPayloadListWithAuthentication(out payloadList, out userInfo, null, null, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList, out AFSSUserInfo userInfo, AFSSTemplateList templateList) {
			return ReqFullPayloadListWithAuthentication(out payloadList, out userInfo, templateList, null, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID) {
			return ReqFullPayloadListWithAuthentication(out payloadList, out userInfo, templateList, userID, null, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList) {
			return ReqFullPayloadListWithAuthentication(out payloadList, out userInfo, templateList, userID, sensorList, false, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bListOnly) {
			return ReqFullPayloadListWithAuthentication(out payloadList, out userInfo, templateList, userID, sensorList, bListOnly, false, (uint)Constants.DEFAULT_PRIORITY);
		}
		public AT_RESULT ReqFullPayloadListWithAuthentication(out AFSSPayloadList payloadList, out AFSSUserInfo userInfo, AFSSTemplateList templateList, byte[] userID, AFSSSensorList sensorList, [MarshalAs(UnmanagedType.U1)] bool bListOnly, [MarshalAs(UnmanagedType.U1)] bool bRoamTemplates) {
			return ReqFullPayloadListWithAuthentication(out payloadList, out userInfo, templateList, userID, sensorList, bListOnly, bRoamTemplates, (uint)Constants.DEFAULT_PRIORITY);
		}

		public AT_RESULT ReqFullPayloadListWithPassPhrase(string ownerPassPhrase, byte[] userID, out AFSSPayloadList payloadList) {
			// Passes null as the last argument after the out payload list.
			return ReqFullPayloadListWithPassPhrase(ownerPassPhrase, userID, out payloadList, null);
		}

		public AT_RESULT ReqPayloadUpdateWithAuthentication(AFSSPayloadList payloadList) {
			// Both the template list and the user info returned by the update are discarded. Only
			// the AT_RESULT reaches the caller.
			AFSSUserInfo userInfo;
			AFSSTemplateList templateList = null;
			return ReqPayloadUpdateWithAuthentication(payloadList, out templateList, out userInfo);
		}
		public AT_RESULT ReqPayloadUpdateWithAuthentication(AFSSPayloadList payloadList, out AFSSTemplateList templateList) {
			AFSSUserInfo userInfo;
			// The caller receives the template list, while the user info is dropped.
			return ReqPayloadUpdateWithAuthentication(payloadList, out templateList, out userInfo);
		}

		public AT_RESULT ReqPayloadUpdateWithPassPhrase(string ownerPassPhrase, byte[] userID, AFSSPayloadList payloadList) {
			// The template list from the full overload is discarded.
			AFSSTemplateList templateList = null;
			return ReqPayloadUpdateWithPassPhrase(ownerPassPhrase, userID, payloadList, out templateList);
		}

		public AT_RESULT ReqPayloadDeleteWithAuthentication(byte[] payloadIDArray, byte[] userID, out AFSSTemplateList templateList) {
			// The user info is discarded and the template list is returned to the caller.
			AFSSUserInfo userInfo;
			return ReqPayloadDeleteWithAuthentication(payloadIDArray, userID, out templateList, out userInfo);
		}
		public AT_RESULT ReqPayloadDeleteWithAuthentication(byte[] payloadIDArray, byte[] userID) {
			AFSSUserInfo userInfo;
			AFSSTemplateList templateList = null;
			return ReqPayloadDeleteWithAuthentication(payloadIDArray, userID, out templateList, out userInfo);
		}
		public AT_RESULT ReqPayloadDeleteWithAuthentication(byte[] payloadIDArray) {
			AFSSUserInfo userInfo;
			AFSSTemplateList templateList = null;
			// This overload sends a null user ID and throws away both outputs.
			return ReqPayloadDeleteWithAuthentication(payloadIDArray, null, out templateList, out userInfo);
		}

		public AT_RESULT ReqPayloadDeleteWithPassPhrase(string ownerPassPhrase, byte[] userID, byte[] clientIDList) {
			// The template list produced by the delete is discarded.
			AFSSTemplateList templateList = null;
			return ReqPayloadDeleteWithPassPhrase(ownerPassPhrase, userID, clientIDList, out templateList);
		}

		public AT_RESULT GetPayloadSize(byte[] userID, byte ucClientID, out ushort ruwPayloadSize) {
			// Passes null as the trailing argument. The size is returned through ruwPayloadSize.
			return GetPayloadSize(userID, ucClientID, out ruwPayloadSize, null);
		}

		public AT_RESULT GetTotalPayloadSpaceRemaining(byte[] userID, out ushort ruwPayloadSize) {
			// Passes null as the trailing argument, after the out size.
			return GetTotalPayloadSpaceRemaining(userID, out ruwPayloadSize, null);
		}

		public AT_RESULT ReqBatchUpdateWithAuthentication(byte[] userID) {
			// Overloads add the payload list, then the finger index list. The fourth argument is
			// always null here.
			return ReqBatchUpdateWithAuthentication(userID, null, null, null);
		}
		public AT_RESULT ReqBatchUpdateWithAuthentication(byte[] userID, AFSSPayloadList payloadList) {
			return ReqBatchUpdateWithAuthentication(userID, payloadList, null, null);
		}
		public AT_RESULT ReqBatchUpdateWithAuthentication(byte[] userID, AFSSPayloadList payloadList, AFSSFingerIndexList fingerIndexList) {
			return ReqBatchUpdateWithAuthentication(userID, payloadList, fingerIndexList, null);
		}

		public AT_RESULT GetSensorTemplates(out AFSSTemplateList sensorTemplates) {
			// The user ID and the last argument default to null.
			return GetSensorTemplates(out sensorTemplates, null, null);
		}
		public AT_RESULT GetSensorTemplates(out AFSSTemplateList sensorTemplates, byte[] poUserID) {
			return GetSensorTemplates(out sensorTemplates, poUserID, null);
		}

		// INTERNAL METHODS

		internal unsafe AFSSClientLib.AT_RESULT DoHandleSensorEvent(AFSSClientLib.AFSSEvent *sourceEvent) {
			// Converts one native event and invokes the callback. The result is 0 when no delegate
			// is set or the conversion yields null; otherwise it is the delegate's return value
			// cast to the native AT_RESULT.
			AFSSEvent dotNetEvent;
			AFSSClientLib.AT_RESULT returnValue = 0;

			// Checked before conversion so that no managed event is built when nobody will receive
			// it.
			if (_callbackDelegate == null) { return 0; }

			// A null result from the converter is not passed on. The method then returns 0, just
			// as when no delegate is set.
			dotNetEvent = NativeConverter.ConvertEvent(sourceEvent);

			// The delegate receives this instance, the stored client data and the converted event,
			// in that order.
			if (dotNetEvent != null) { returnValue = (AFSSClientLib.AT_RESULT)_callbackDelegate(this, m_ClientData, dotNetEvent); }

			return returnValue;
		}

		internal static int GetNextObjectID() {
			// Interlocked.Increment atomically returns the new value, so two threads never receive
			// the same ID. After int.MaxValue it wraps to int.MinValue.
			return Interlocked.Increment(ref m_NextObjectID);
		}

		internal static unsafe AFSSClientLib.AT_RESULT DispatchSensorEvent(void *data, AFSSClientLib.AFSSEvent *clientEvent) {
			// The native context pointer is never dereferenced. Its value is the instance's ID and
			// is cast straight back to int.
			int dotNetObjectID = (int)data;

			// An unknown ID, for example after the instance has been removed from the map, yields
			// 0 and the event is ignored.
			if (m_ObjectMap.ContainsKey(dotNetObjectID)) {
				return m_ObjectMap[dotNetObjectID].DoHandleSensorEvent(clientEvent);
			} else {
				return 0;
			}
		}

		// IDISPOSABLE INTERFACE

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing) {
			// Native method pointers are released only on an explicit Dispose. When isDisposing is
			// false, this method does nothing.
			if (isDisposing) {
				ReleaseNativeMethodPointers();
			}
		}

		public void Dispose() {
			// Runs the disposing path, then tells the GC not to run the finalizer for this object.
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

	}
}
