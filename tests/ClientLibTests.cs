/*
 * xUnit tests that drive each request of the managed IAFSSClient against the SimulatedSensor,
 * which lives for the whole process. A test first queues a print with Touch or Enroll for every
 * request that reads a finger, then checks the result code and what the sensor now holds in
 * templates and payloads. Prints, templates, payloads, the owner passphrase and the cached user
 * are all shared across tests, so each test uses user names of its own and test parallelization is
 * turned off for the assembly. xUnit builds a new instance per test, so each test gets a fresh
 * client and event list, and Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenviNia.AFSSClientLib;
using RenviNia.DotNetClientLib;
using Xunit;
using AT_RESULT = RenviNia.DotNetClientLib.AT_RESULT;
using AFSSEvent = RenviNia.DotNetClientLib.AFSSEvent;
using AFSSPayload = RenviNia.DotNetClientLib.AFSSPayload;
using AFSSTemplate = RenviNia.DotNetClientLib.AFSSTemplate;
using AFSSUserInfo = RenviNia.DotNetClientLib.AFSSUserInfo;
using IAFSSClient = RenviNia.DotNetClientLib.IAFSSClient;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrueSuite.Tests
{
    /// <summary>
    /// Each request family through IAFSSClient and the simulated sensor. The sensor lives as long
    /// as the process, so every test uses users and prints of its own.
    /// </summary>
    public class ClientLibTests : IDisposable
    {
        /// <summary>
        /// The sensor keeps the first owner passphrase it is given, so every test initializes with
        /// this same constant; any other value would fail each later passphrase check.
        /// </summary>
        const string Owner = "owner pass";
        readonly IAFSSClient client = new IAFSSClient();
        /// <summary>
        /// Filled only by the callbacks this instance registers; tests assert Empty or Single on
        /// it, which holds because the list is new for each test.
        /// </summary>
        readonly List<AFSSEvent> events = new List<AFSSEvent>();

        public ClientLibTests()
        {
            // Records every event and reports success, so a test can count the events its own
            // requests raised.
            client.Startup((sender, data, afssEvent) => { events.Add(afssEvent); return AT_RESULT.AT_SUCCESS; });
        }

        public void Dispose()
        {
            client.Dispose();
        }

        static byte[] B(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// The print's bytes join the user, " print " and the finger, so the same user and finger
        /// always give the same bytes. The sensor authenticates by equal template data, so a Touch
        /// with the enrolled pair matches and any other pair does not.
        /// </summary>
        static byte[] Print(string user, eFingerIndex finger)
        {
            return B(user + " print " + finger);
        }

        /// <summary>
        /// Client IDs run from 1 in argument order, so Payloads("new", "added") gives 1:new and
        /// 2:added; with no arguments the list is empty, not null.
        /// </summary>
        static AFSSPayloadList Payloads(params string[] data)
        {
            AFSSPayloadList list = new AFSSPayloadList();
            for (int i = 0; i < data.Length; i++)
                list.Add(new AFSSPayload { ClientID = (byte)(i + 1), Data = B(data[i]) });
            return list;
        }

        /// <summary>
        /// The enrollment reads the print queued just before it, so that print becomes the template
        /// data.
        /// </summary>
        void Enroll(string user, eFingerIndex finger, params string[] payloads)
        {
            SimulatedSensor.PresentFinger(Print(user, finger));
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqFingerEnrollment(finger, B(user), Payloads(payloads)));
        }

        /// <summary>
        /// Queued prints are taken first in, first out by any later read, so each Touch must be
        /// used by a request in the same test; a print left over would be read by the next test's
        /// request.
        /// </summary>
        void Touch(string user, eFingerIndex finger)
        {
            SimulatedSensor.PresentFinger(Print(user, finger));
        }

        /// <summary>
        /// For example, client ID 3 with data "three" gives "3:three".
        /// </summary>
        static string Text(AFSSPayload payload)
        {
            return payload.ClientID + ":" + Encoding.UTF8.GetString(payload.Data);
        }

        AFSSTemplateList Templates(string user)
        {
            AFSSTemplateList templates;
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.GetSensorTemplates(out templates, B(user)));
            return templates;
        }

        /// <summary>
        /// Runs InitializeSecurity first so the owner passphrase is set even when this is the first
        /// test in the process. The result codes are not checked here; the tests compare the
        /// strings instead.
        /// </summary>
        string[] StoredPayloads(string user)
        {
            AFSSPayloadList payloads;
            client.InitializeSecurity(Owner, SimulatedSensor.SerialNumber);
            client.ReqFullPayloadListWithPassPhrase(Owner, B(user), out payloads);
            return payloads.Select(Text).ToArray();
        }

        [Fact]
        public void StartupDeliversEachFingerReadToTheCallbackWithItsClientData()
        {
            object seen = null;
            IAFSSClient sender = null;
            AFSSSensorImage image;
            // Registers again with the string "context" as client data and checks that the
            // callback gets the client itself as sender, that same object, and a single FingerRead
            // event for the single read.
            client.Startup((s, data, afssEvent) => { sender = s; seen = data; events.Add(afssEvent); return AT_RESULT.AT_SUCCESS; }, "context");
            Touch("startup", eFingerIndex.RightThumb);
            client.RequestImage(out image);
            Assert.Same(client, sender);
            Assert.Equal("context", seen);
            Assert.Equal(eEventType.FingerRead, Assert.Single(events).EventType);
        }

        [Fact]
        public void EnrollmentStoresTheTemplateOnTheSensor()
        {
            Enroll("enroll", eFingerIndex.LeftIndex, "secret");
            AFSSTemplate template = Assert.Single(Templates("enroll"));
            Assert.Equal(eFingerIndex.LeftIndex, template.Finger);
            Assert.Equal(Print("enroll", eFingerIndex.LeftIndex), template.Data);
        }

        /// <summary>
        /// Without storeBoth, the enrolled template comes back to the caller but is not kept on the
        /// sensor. Yet it still authenticates when the caller hands it in as the template list.
        /// With storeBoth true, only the LeftRing template ends up stored, so Single holds.
        /// </summary>
        [Fact]
        public void SelfStoreEnrollmentKeepsTheTemplateOnTheSensorOnlyWithStoreBoth()
        {
            AFSSTemplate hostTemplate, bothTemplate;
            Touch("self", eFingerIndex.RightIndex);
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqSelfStoreFingerEnrollment(eFingerIndex.RightIndex, B("self"), out hostTemplate, Payloads("self secret")));
            Assert.Empty(Templates("self"));

            AFSSPayload payload;
            AFSSUserInfo userInfo;
            Touch("self", eFingerIndex.RightIndex);
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqPayloadFromAuthentication(out payload, out userInfo, new AFSSTemplateList { hostTemplate }));
            Assert.Equal("1:self secret", Text(payload));

            Touch("self", eFingerIndex.LeftRing);
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqSelfStoreFingerEnrollment(eFingerIndex.LeftRing, B("self"), out bothTemplate, null, null, true));
            Assert.Equal(eFingerIndex.LeftRing, Assert.Single(Templates("self")).Finger);
        }

        [Fact]
        public void AuthenticationGivesTheUserFingerAndLowestClientIDPayload()
        {
            // IDs 7 and 3 are given in that order; authentication returns the lowest client ID, so
            // "3:three" comes back, not the first one given.
            AFSSPayloadList payloads = new AFSSPayloadList { new AFSSPayload { ClientID = 7, Data = B("seven") }, new AFSSPayload { ClientID = 3, Data = B("three") } };
            Touch("auth", eFingerIndex.RightMiddle);
            client.ReqFingerEnrollment(eFingerIndex.RightMiddle, B("auth"), payloads);
            AFSSPayload payload;
            AFSSUserInfo userInfo;
            Touch("auth", eFingerIndex.RightMiddle);
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqPayloadFromAuthentication(out payload, out userInfo));
            Assert.Equal(B("auth"), userInfo.UserID);
            Assert.Equal(eFingerIndex.RightMiddle, userInfo.Finger);
            Assert.Equal("3:three", Text(payload));
        }

        [Fact]
        public void CacheGivesTheLastAuthenticatedUsersPayloadAndRefusesAnother()
        {
            Enroll("cache", eFingerIndex.LeftThumb, "cached");
            AFSSPayload payload;
            AFSSUserInfo userInfo;
            Touch("cache", eFingerIndex.LeftThumb);
            client.ReqPayloadFromAuthentication(out payload, out userInfo);
            // No user info is given, so the payload comes from whichever user authenticated last,
            // which is this test's user because tests run one at a time.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqPayloadFromCache(out payload));
            Assert.Equal("1:cached", Text(payload));
            // The cache holds "cache", so asking for a different user ID gives NO_MATCH.
            Assert.Equal(AT_RESULT.AT_NO_MATCH, client.ReqPayloadFromCache(out payload, new AFSSUserInfo { UserID = B("someone else") }));
        }

        [Fact]
        public void ImageIsThePrintReadInTheTypeAskedFor()
        {
            AFSSSensorImage image;
            Touch("image", eFingerIndex.RightRing);
            // No image type is passed; the test expects ImageType_DIB as the result, with the raw
            // print as data.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.RequestImage(out image));
            Assert.Equal(ImageType.ImageType_DIB, image.Type);
            Assert.Equal(Print("image", eFingerIndex.RightRing), image.Data);
        }

        [Fact]
        public void IdentifyGivesTheUserAndAllItsTemplates()
        {
            Enroll("identify", eFingerIndex.RightIndex);
            Enroll("identify", eFingerIndex.LeftIndex);
            AFSSUserInfo userInfo;
            AFSSTemplateList templates;
            Touch("identify", eFingerIndex.LeftIndex);
            // The LeftIndex touch identifies the user; the template list then holds both of that
            // user's enrolled fingers, not only the one matched.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqIdentifyUser(out userInfo, out templates));
            Assert.Equal(eFingerIndex.LeftIndex, userInfo.Finger);
            Assert.Equal(2, templates.Count);
        }

        [Fact]
        public void InitializeSecurityNeedsThePrimarySensorAndKeepsTheFirstPassphrase()
        {
            // A serial other than the sensor's is refused before the passphrase is looked at.
            Assert.Equal(AT_RESULT.AT_SENSOR_NOT_FOUND, client.InitializeSecurity(Owner, "another sensor"));
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.InitializeSecurity(Owner, SimulatedSensor.SerialNumber));
            // The first passphrase is kept, so a second, different one is refused, whichever test
            // set it first.
            Assert.Equal(AT_RESULT.AT_BAD_PASSPHRASE, client.InitializeSecurity("not the owner", SimulatedSensor.SerialNumber));
        }

        [Fact]
        public void BiometricConfigurationIsSetOnlyOnThisSensor()
        {
            AFSSBiometricConfiguration configuration = new AFSSBiometricConfiguration { SecurityLevel = 3 };
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.SetBiometricConfiguration(configuration));
            // A sensor list that does not name this sensor's serial gives SENSOR_NOT_FOUND.
            Assert.Equal(AT_RESULT.AT_SENSOR_NOT_FOUND, client.SetBiometricConfiguration(configuration, new AFSSSensorList { "another sensor" }));
        }

        [Fact]
        public void TemplateDeleteRemovesTheAuthenticatedUsersFinger()
        {
            Enroll("delete", eFingerIndex.RightThumb);
            Enroll("delete", eFingerIndex.RightLittle);
            // The thumb only authenticates the user; the finger deleted is the one named in the
            // request (RightLittle), so the thumb template is the one left.
            Touch("delete", eFingerIndex.RightThumb);
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqTemplateDeleteWithAuthentication(eFingerIndex.RightLittle, B("delete")));
            Assert.Equal(eFingerIndex.RightThumb, Assert.Single(Templates("delete")).Finger);
        }

        [Fact]
        public void TemplateInsertStoresAListItsOwnerAuthenticatesAgainst()
        {
            AFSSTemplate template;
            Touch("insert", eFingerIndex.LeftMiddle);
            // Enrolled without being stored, so the insert below is what puts it on the sensor.
            client.ReqSelfStoreFingerEnrollment(eFingerIndex.LeftMiddle, B("insert"), out template);
            AFSSTemplateList templates = new AFSSTemplateList { template };
            AFSSTemplateList given = templates;
            Touch("insert", eFingerIndex.LeftMiddle);
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqTemplateInsertWithAuthentication(ref templates));
            // On success the ref list is replaced by the user's templates as read back from the
            // sensor, so it is no longer the list that was given.
            Assert.NotSame(given, templates);
            Assert.Equal(eFingerIndex.LeftMiddle, Assert.Single(Templates("insert")).Finger);
        }

        [Fact]
        public void BackupRestoresOnlyWithTheSameBackupPassphrase()
        {
            client.InitializeSecurity(Owner, SimulatedSensor.SerialNumber);
            Enroll("backup", eFingerIndex.LeftLittle);
            byte[] backup;
            AFSSTemplateList restored;
            // Fails on the owner passphrase before any template is read, so the missing user ID
            // does not matter here.
            Assert.Equal(AT_RESULT.AT_BAD_PASSPHRASE, client.ReqTemplateBackupMigrating("not the owner", "backup pass", SimulatedSensor.SerialNumber, out backup));
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqTemplateBackupMigrating(Owner, "backup pass", SimulatedSensor.SerialNumber, out backup, B("backup")));
            Touch("backup", eFingerIndex.LeftLittle);
            // No user ID is given, so the touched print alone selects the user whose LeftLittle
            // template is deleted.
            client.ReqTemplateDeleteWithAuthentication(eFingerIndex.LeftLittle);
            Assert.Empty(Templates("backup"));

            // The backup is sealed with a key taken from the backup passphrase, so a different one
            // cannot open it and the request gives BAD_PASSPHRASE.
            Assert.Equal(AT_RESULT.AT_BAD_PASSPHRASE, client.ReqTemplateRestoreMigrating(Owner, "other pass", SimulatedSensor.SerialNumber, backup, out restored));
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqTemplateRestoreMigrating(Owner, "backup pass", SimulatedSensor.SerialNumber, backup, out restored));
            Assert.Equal(eFingerIndex.LeftLittle, Assert.Single(restored).Finger);
            // The restore puts the original print data back on the sensor as well as returning it.
            Assert.Equal(Print("backup", eFingerIndex.LeftLittle), Assert.Single(Templates("backup")).Data);
        }

        [Fact]
        public void FullPayloadListWithAuthentication()
        {
            Enroll("list", eFingerIndex.RightRing, "a", "b");
            AFSSPayloadList payloads;
            AFSSUserInfo userInfo;
            Touch("list", eFingerIndex.RightRing);
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqFullPayloadListWithAuthentication(out payloads, out userInfo));
            // Payloads come back ordered by client ID: 1:a, then 2:b.
            Assert.Equal(new[] { "1:a", "2:b" }, payloads.Select(Text));
        }

        [Fact]
        public void FullPayloadListWithPassPhrase()
        {
            client.InitializeSecurity(Owner, SimulatedSensor.SerialNumber);
            Enroll("list pass", eFingerIndex.RightRing, "a", "b");
            AFSSPayloadList payloads;
            // No finger is read; the owner passphrase alone gives access to any user's payloads.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqFullPayloadListWithPassPhrase(Owner, B("list pass"), out payloads));
            Assert.Equal(new[] { "1:a", "2:b" }, payloads.Select(Text));
        }

        [Fact]
        public void PayloadUpdateWithAuthenticationReplacesByClientIDAndGivesTheTemplates()
        {
            Enroll("update", eFingerIndex.LeftRing, "old");
            AFSSTemplateList templates;
            Touch("update", eFingerIndex.LeftRing);
            // ID 1 "old" is replaced by "new" and ID 2 "added" is new; the call also returns the
            // user's templates.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqPayloadUpdateWithAuthentication(Payloads("new", "added"), out templates));
            Assert.Equal(eFingerIndex.LeftRing, Assert.Single(templates).Finger);
            Assert.Equal(new[] { "1:new", "2:added" }, StoredPayloads("update"));
        }

        [Fact]
        public void PayloadUpdateWithPassPhrase()
        {
            client.InitializeSecurity(Owner, SimulatedSensor.SerialNumber);
            Enroll("update pass", eFingerIndex.LeftRing, "old");
            // No finger is needed; the list given replaces ID 1's data.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqPayloadUpdateWithPassPhrase(Owner, B("update pass"), Payloads("new")));
            Assert.Equal(new[] { "1:new" }, StoredPayloads("update pass"));
        }

        [Fact]
        public void PayloadDeleteWithAuthentication()
        {
            Enroll("payload delete", eFingerIndex.RightIndex, "a", "b");
            Touch("payload delete", eFingerIndex.RightIndex);
            // Deletes client ID 1 of the authenticated user, leaving 2:b.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqPayloadDeleteWithAuthentication(new byte[] { 1 }));
            Assert.Equal(new[] { "2:b" }, StoredPayloads("payload delete"));
        }

        [Fact]
        public void PayloadDeleteWithPassPhrase()
        {
            client.InitializeSecurity(Owner, SimulatedSensor.SerialNumber);
            Enroll("payload delete pass", eFingerIndex.RightIndex, "a", "b");
            // Deletes client ID 2 by passphrase, leaving 1:a.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqPayloadDeleteWithPassPhrase(Owner, B("payload delete pass"), new byte[] { 2 }));
            Assert.Equal(new[] { "1:a" }, StoredPayloads("payload delete pass"));
        }

        [Fact]
        public void PayloadSizeIsCountedFromWhatIsStored()
        {
            Enroll("size", eFingerIndex.LeftThumb, "12345");
            ushort size;
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.GetPayloadSize(B("size"), 1, out size));
            // "12345" is five UTF-8 bytes, so the size is 5.
            Assert.Equal(5, size);
            // Client ID 9 was never stored for this user, so NOT_FOUND is returned.
            Assert.Equal(AT_RESULT.AT_NOT_FOUND, client.GetPayloadSize(B("size"), 9, out size));
        }

        [Fact]
        public void SpaceRemainingIsTheCapacityLessWhatIsStored()
        {
            ushort empty, used;
            // Read before enrolling, while the user has no payloads, so the test does not depend
            // on the capacity's value.
            client.GetTotalPayloadSpaceRemaining(B("space"), out empty);
            Enroll("space", eFingerIndex.LeftThumb, "1234", "56");
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.GetTotalPayloadSpaceRemaining(B("space"), out used));
            // "1234" and "56" take 4 + 2 = 6 bytes, so the space left drops by 6.
            Assert.Equal(empty - 6, used);
        }

        [Fact]
        public void BatchUpdateChangesPayloadsAndKeepsOnlyTheListedFingers()
        {
            Enroll("batch", eFingerIndex.RightThumb, "old");
            Enroll("batch", eFingerIndex.LeftThumb);
            Touch("batch", eFingerIndex.LeftThumb);
            // LeftThumb authenticates, yet only RightThumb is in the finger list, so the LeftThumb
            // template is removed while payload 1 becomes "new".
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.ReqBatchUpdateWithAuthentication(B("batch"), Payloads("new"), new AFSSFingerIndexList { eFingerIndex.RightThumb }));
            Assert.Equal(eFingerIndex.RightThumb, Assert.Single(Templates("batch")).Finger);
            Assert.Equal(new[] { "1:new" }, StoredPayloads("batch"));
        }

        [Fact]
        public void SensorTemplatesHoldEveryUserWithoutAUserID()
        {
            Enroll("all one", eFingerIndex.RightThumb);
            Enroll("all two", eFingerIndex.RightThumb);
            AFSSTemplateList templates;
            // No user ID gives the templates of every user. The test checks with Contains instead
            // of a count because templates from other tests stay on the sensor.
            Assert.Equal(AT_RESULT.AT_SUCCESS, client.GetSensorTemplates(out templates));
            Assert.Contains(templates, t => Encoding.UTF8.GetString(t.UserID) == "all one");
            Assert.Contains(templates, t => Encoding.UTF8.GetString(t.UserID) == "all two");
        }

        [Fact]
        public unsafe void DisposedClientLeavesTheMapAndGetsNoMoreEvents()
        {
            // The client's key in the object map is the value the test passes as the event's data
            // pointer.
            int id = IAFSSClient.m_ObjectMap.Single(entry => entry.Value == client).Key;
            RenviNia.AFSSClientLib.AFSSEvent readEvent = new RenviNia.AFSSClientLib.AFSSEvent { EventType = RenviNia.AFSSClientLib.AFSSEvent.EVENT_FINGER_READ };
            RenviNia.AFSSClientLib.AFSSEvent unknownEvent = new RenviNia.AFSSClientLib.AFSSEvent { EventType = 99 };
            // An event type other than FingerRead adds nothing to the list.
            IAFSSClient.DispatchSensorEvent((void*)id, &unknownEvent);
            Assert.Empty(events);

            client.Dispose();
            Assert.False(IAFSSClient.m_ObjectMap.ContainsKey(id));
            // After Dispose the key is gone, so even a FingerRead event for it reaches no
            // callback.
            IAFSSClient.DispatchSensorEvent((void*)id, &readEvent);
            Assert.Empty(events);
        }

        [Fact]
        public void RequestsFailWithoutAFingerWithAnUnknownFingerOrAWrongPassphrase()
        {
            Enroll("errors", eFingerIndex.RightThumb, "payload");
            Enroll("errors other", eFingerIndex.RightThumb);
            AFSSPayload payload;
            AFSSUserInfo userInfo;
            AFSSPayloadList payloads;
            // No print is queued, so the read times out.
            Assert.Equal(AT_RESULT.AT_TIMEOUT, client.ReqPayloadFromAuthentication(out payload, out userInfo));

            Touch("nobody", eFingerIndex.RightThumb);
            // The print matches no template of any user.
            Assert.Equal(AT_RESULT.AT_NO_MATCH, client.ReqPayloadFromAuthentication(out payload, out userInfo));
            Touch("errors other", eFingerIndex.RightThumb);
            // The print belongs to "errors other", but the request is limited to user "errors", so
            // it fails and no payload is returned.
            Assert.Equal(AT_RESULT.AT_NO_MATCH, client.ReqPayloadFromAuthentication(out payload, out userInfo, null, B("errors")));
            Assert.Null(payload);

            client.InitializeSecurity(Owner, SimulatedSensor.SerialNumber);
            Assert.Equal(AT_RESULT.AT_BAD_PASSPHRASE, client.ReqFullPayloadListWithPassPhrase("not the owner", B("errors"), out payloads));
            Assert.Equal(AT_RESULT.AT_BAD_PASSPHRASE, client.ReqPayloadDeleteWithPassPhrase("not the owner", B("errors"), new byte[] { 1 }));
            // The payload is unchanged, which shows the delete with the wrong passphrase removed
            // nothing.
            Assert.Equal(new[] { "1:payload" }, StoredPayloads("errors"));
        }
    }
}
