using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TrueSuite.EDS;
using TrueSuite.OAE.Domain;

namespace TrueSuite.Icons
{
    public enum eQLIconDataBaseType
    {
        QL_LOCALAPP,
        QL_WEBSITE,
        BROWSEWEBSITE,
        OEMQLAPPLICATIONS,
        BROWSEAPPLICATION
    }

    public enum eQLIconType
    {
        INTERNALDBDATA,
        EXTERNALDBDATA,
        EXTERNALNODBDATA
    }

    /// <summary>
    /// A website or local program assigned to a finger.
    /// </summary>
    public class QLData
    {
        public string QLIconLaunchPath { get; set; }
        public eQLIconDataBaseType QLDataBaseType { get; set; }
    }

    public class QLIcon
    {
        public string QLIconTip { get; set; }
        public eQLIconType QLIconType { get; set; }
        public string QLIconUri { get; set; }
    }

    public class QLImage
    {
        public bool IsQLImageExist { get; set; }
        public byte[] QLImageData { get; set; }
    }

    /// <summary>
    /// Quick-launch items, icons and images, from the enrollment datastore's data file.
    /// </summary>
    public class QuickLaunchModule
    {
        private static readonly QuickLaunchModule s_Instance = new QuickLaunchModule();

        public static QuickLaunchModule GetInstance()
        {
            return s_Instance;
        }

        /// <summary>
        /// The user's items on that finger; an empty list when there are none.
        /// </summary>
        public void GetQLDataForUser(string strUserName, string strDomainName, eFingerType eFinger, out List<QLData> qlData)
        {
            qlData = UserElements(strUserName, strDomainName, "Launch")
                .Where(e => (int)e.Attribute("Finger") == (int)eFinger)
                .Select(e => new QLData
                {
                    QLIconLaunchPath = (string)e.Attribute("Path"),
                    QLDataBaseType = ParseAttribute<eQLIconDataBaseType>(e, "Type")
                }).ToList();
        }

        /// <summary>
        /// The user's icons of that database type; an empty list when there are none.
        /// </summary>
        public void GetQLIconForUser(string strUserName, string strDomainName, eQLIconDataBaseType eDataBaseType, out List<QLIcon> qlIcons)
        {
            qlIcons = UserElements(strUserName, strDomainName, "Icon")
                .Where(e => ParseAttribute<eQLIconDataBaseType>(e, "Type") == eDataBaseType)
                .Select(e => new QLIcon
                {
                    QLIconTip = (string)e.Attribute("Tip"),
                    QLIconType = ParseAttribute<eQLIconType>(e, "IconType"),
                    QLIconUri = (string)e.Attribute("Uri")
                }).ToList();
        }

        /// <summary>
        /// The image stored for that URI, as base64 text; IsQLImageExist is false when none is.
        /// </summary>
        public void GetQLImage(string strUri, out QLImage qlImage)
        {
            XElement image = CEnrollmentDatastore.LoadDataFile().Elements("Image").FirstOrDefault(e => (string)e.Attribute("Uri") == strUri);
            qlImage = new QLImage
            {
                IsQLImageExist = (image != null),
                QLImageData = (image == null) ? null : Convert.FromBase64String(image.Value)
            };
        }

        private static IEnumerable<XElement> UserElements(string strUserName, string strDomainName, string strElement)
        {
            XElement user = CEnrollmentDatastore.FindUser(strUserName, strDomainName);
            return (user == null) ? Enumerable.Empty<XElement>() : user.Elements(strElement);
        }

        private static T ParseAttribute<T>(XElement element, string strAttribute)
        {
            return (T)Enum.Parse(typeof(T), (string)element.Attribute(strAttribute));
        }
    }
}
