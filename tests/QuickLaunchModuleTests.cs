/*
 * Writes one shared datastore document through DataFile and checks what QuickLaunchModule and
 * CEnrollmentDatastore read back from it: a user's icons of one database type, stored images by
 * URI, and a user's theme. Calls run inside each using block, while TRUESUITE_DATA_FILE still
 * names the file, and assertions run afterwards on the returned values.
 */
using System.Collections.Generic;
using System.Linq;
using TrueSuite.EDS;
using TrueSuite.Icons;
using Xunit;

namespace TrueSuite.Tests
{
    /// <summary>
    /// The datastore rules that the password dialog and the icon lists rest on.
    /// </summary>
    public class QuickLaunchModuleTests
    {
        /// <summary>
        /// Alice has two BROWSEWEBSITE icons and one BROWSEAPPLICATION icon, bob has one icon and
        /// no Theme attribute, and one Image is stored only under the first site's URI.
        /// </summary>
        const string Data = @"<TrueSuite>
  <User Name=""alice"" Domain=""WORK"" Theme=""Dark"">
    <Icon Type=""BROWSEWEBSITE"" IconType=""EXTERNALDBDATA"" Uri=""http://a.example"" Tip=""A site""/>
    <Icon Type=""BROWSEAPPLICATION"" IconType=""EXTERNALNODBDATA"" Uri=""/usr/bin/app"" Tip=""An app""/>
    <Icon Type=""BROWSEWEBSITE"" IconType=""INTERNALDBDATA"" Uri=""icons/b.png"" Tip=""B site""/>
  </User>
  <User Name=""bob"" Domain=""WORK"">
    <Icon Type=""BROWSEWEBSITE"" IconType=""EXTERNALDBDATA"" Uri=""http://c.example"" Tip=""C site""/>
  </User>
  <Image Uri=""http://a.example"">AQID</Image>
</TrueSuite>";

        [Fact]
        public void IconsAreTheUsersOfThatDatabaseType()
        {
            List<QLIcon> icons, none;
            using (DataFile data = new DataFile())
            {
                data.Write(Data);
                // Name and domain differ in letter case from the file, so the expected result
                // needs matching that ignores case; carol has no User element and must yield an
                // empty list, not null.
                QuickLaunchModule.GetInstance().GetQLIconForUser("Alice", "work", eQLIconDataBaseType.BROWSEWEBSITE, out icons);
                QuickLaunchModule.GetInstance().GetQLIconForUser("carol", "WORK", eQLIconDataBaseType.BROWSEWEBSITE, out none);
            }
            // Only alice's BROWSEWEBSITE icons are expected, in file order.
            Assert.Equal(new[] { "A site EXTERNALDBDATA", "B site INTERNALDBDATA" }, icons.Select(i => i.QLIconTip + " " + i.QLIconType));
            Assert.Equal("http://a.example", icons[0].QLIconUri);
            Assert.Empty(none);
        }

        [Fact]
        public void ImageExistsOnlyWhereOneIsStored()
        {
            QLImage stored, missing;
            using (DataFile data = new DataFile())
            {
                data.Write(Data);
                QuickLaunchModule.GetInstance().GetQLImage("http://a.example", out stored);
                // No Image element has this URI, so the result should report that no image exists.
                QuickLaunchModule.GetInstance().GetQLImage("http://c.example", out missing);
            }
            Assert.True(stored.IsQLImageExist);
            Assert.Equal(new byte[] { 1, 2, 3 }, stored.QLImageData);
            Assert.False(missing.IsQLImageExist);
        }

        [Fact]
        public void ThemeIsEmptyWhereTheUserHasNone()
        {
            using (DataFile data = new DataFile())
            {
                data.Write(Data);
                Assert.Equal("Dark", CEnrollmentDatastore.GetInstance().GetTheme("alice", "WORK"));
                Assert.Equal("", CEnrollmentDatastore.GetInstance().GetTheme("bob", "WORK"));
            }
        }
    }
}
