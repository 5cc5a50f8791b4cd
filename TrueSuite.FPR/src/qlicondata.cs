/*
 * Builds lists of images with tooltips for the session user's quick-launch entries, one list per
 * entry kind, requested through three thin wrappers. QLIconData reads the user and domain once in
 * its constructor, asks QuickLaunchModule for that user's icons of the requested kind, and turns
 * each into a BitmapImage. It does this by one of three routes: a relative resource URI, image
 * bytes fetched from the module, or the icon associated with a file on disk. Entries whose helper
 * yields no image are left out, and GetQLIconData and the extract helpers log errors instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using TrueSuite.Icons;
using TrueSuite.TBAUtilities;
using System.Drawing;
using System.IO;

namespace TrueSuite.FPR
{
    /// <summary>
    /// Pairs a decoded image with its tooltip; the constructor starts with an empty BitmapImage and
    /// an empty tooltip, so neither property is null.
    /// </summary>
    class QLImageForDG
    {
        private BitmapImage m_Image;
        private string m_ToolTip;

        public BitmapImage ImageForDG
        {
            get { return m_Image; }
            set { m_Image = value; }
        }

        public string ToolTipForDG
        {
            get { return m_ToolTip; }
            set { m_ToolTip = value; }
        }

        public QLImageForDG()
        {
            m_Image = new BitmapImage();
            m_ToolTip = "";
        }
    }

    class QLIconData
    {
        /// <summary>
        /// Static because the static helpers log through it; each QLIconData constructor sets it,
        /// so before any instance exists the helpers run without logging.
        /// </summary>
        static NLog.Logger m_objLogger;
        /// <summary>
        /// Filled by GetSessionUser in the constructor and used for every later query, so an
        /// instance keeps the user who was in session when it was created.
        /// </summary>
        private String m_strUserName = "";
        private String m_strDomainName = "";

        public QLIconData()
        {
            try
            {
                m_objLogger = NLog.LogManager.GetLogger("TrueSuite.FPR.log");
            }
            catch (Exception)
            {
                m_objLogger = null;
            }

            CLoginUserUtilities utils = new CLoginUserUtilities();
            utils.GetSessionUser(ref m_strUserName, ref m_strDomainName);
        }

        public List<QLImageForDG> GetWebsiteQLIconData()
        {
            return GetQLIconData(eQLIconDataBaseType.BROWSEWEBSITE);
        }

        public List<QLImageForDG> GetOEMQLIconData()
        {
            return GetQLIconData(eQLIconDataBaseType.OEMQLAPPLICATIONS);
        }

        public List<QLImageForDG> GetApplicationQLIconData()
        {
            return GetQLIconData(eQLIconDataBaseType.BROWSEAPPLICATION);
        }

        /// <summary>
        /// The list is created before the query and returned after the catch. A null icon list from
        /// the module gives an empty list, and an exception inside the loop gives the entries added
        /// so far.
        /// </summary>
        public List<QLImageForDG> GetQLIconData(eQLIconDataBaseType QLIconDBType)
        {
            List<QLImageForDG> objQLImageDGList = null;

            try
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Entering GetQLIconData()");

                objQLImageDGList = new List<QLImageForDG>();

                List<QLIcon> objQLIconDataList = null;
                QuickLaunchModule.GetInstance().GetQLIconForUser(m_strUserName, m_strDomainName, QLIconDBType, out objQLIconDataList);

                QLImageForDG objQLImageDG = null;
                BitmapImage objBitmapImage = null;
                QLImage objQLImage = null;

                if (objQLIconDataList != null)
                {
                    if (m_objLogger != null)
                        m_objLogger.Trace("QLIcon Count Is: " + objQLIconDataList.Count);

                    foreach (QLIcon objQLIcon in objQLIconDataList)
                    {
                        objQLImageDG = new QLImageForDG();
                        System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
                        System.Windows.Controls.MenuItem cMenuItem = new System.Windows.Controls.MenuItem();
                        cMenuItem.Header = "delete";
                        cMenuItem.ToolTip = objQLIcon.QLIconTip;
                        contextMenu.Items.Add(cMenuItem);
                        // The branches below either initialize this image from a URI or replace it
                        // with a helper's result, which may be null.
                        objBitmapImage = new BitmapImage();

                        if (objQLIcon.QLIconType == eQLIconType.INTERNALDBDATA)
                        {
                            if (m_objLogger != null)
                                m_objLogger.Trace("Internal DataBase Icon Resource");

                            objBitmapImage.BeginInit();
                            // For INTERNALDBDATA, QLIconUri is used directly as a relative URI.
                            objBitmapImage.UriSource = new Uri(objQLIcon.QLIconUri, UriKind.Relative);
                            objBitmapImage.EndInit();
                        }
                        else if (objQLIcon.QLIconType == eQLIconType.EXTERNALDBDATA)
                        {
                            if (m_objLogger != null)
                                m_objLogger.Trace("External DataBase Icon Resource");

                            // For EXTERNALDBDATA, QLIconUri is passed to GetQLImage to fetch the
                            // stored QLImage, which is then decoded from memory.
                            QuickLaunchModule.GetInstance().GetQLImage(objQLIcon.QLIconUri, out objQLImage);
                            objBitmapImage = ExtractBitmapFromQLImage(objQLImage);
                        }
                        else if (objQLIcon.QLIconType == eQLIconType.EXTERNALNODBDATA)
                        {
                            if (m_objLogger != null)
                                m_objLogger.Trace("External No DataBase Icon Resource");

                            // For EXTERNALNODBDATA, QLIconUri is a file path whose associated icon
                            // is extracted.
                            objBitmapImage = ExtractBitmapFromIcon(objQLIcon.QLIconUri);
                        }

                        // A null result from either helper (missing file, missing data or a caught
                        // exception) drops this entry from the list.
                        if (objBitmapImage != null)
                        {
                            objQLImageDG.ImageForDG = objBitmapImage;
                            objQLImageDG.ToolTipForDG = objQLIcon.QLIconTip;
                            objQLImageDGList.Add(objQLImageDG);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (m_objLogger != null)
                    m_objLogger.Error("Exception Occured in GetQLIconData(): " + exc.Message);
            }
            finally
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Exiting GetQLIconData()");
            }
            return objQLImageDGList;
        }

        /// <summary>
        /// Returns null when the file does not exist or extraction fails. The associated icon is
        /// drawn to a System.Drawing bitmap and encoded as PNG into a memory stream. That stream
        /// becomes the BitmapImage source, giving an image WPF can show.
        /// </summary>
        public static BitmapImage ExtractBitmapFromIcon(string strAppPath)
        {
            BitmapImage bmp = null;

            try
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Enter ExtractBitmapFromIcon()");

                Icon icApplication = null;

                if (System.IO.File.Exists(strAppPath) == true)
                {
                    if (m_objLogger != null)
                        m_objLogger.Trace("Application File Exists");

                    icApplication = Icon.ExtractAssociatedIcon(strAppPath);

                    System.Drawing.Bitmap bitmap = icApplication.ToBitmap();
                    System.IO.MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    bitmap.Dispose();
                    icApplication.Dispose();

                    bmp = new BitmapImage();
                    bmp.BeginInit();
                    // Bitmap.Save leaves the stream position at the end; rewinding to 0 lets the
                    // decoder read the PNG data from the start.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    bmp.StreamSource = ms;
                    bmp.EndInit();
                }
            }
            catch (Exception exc)
            {
                if (m_objLogger != null)
                    m_objLogger.Error("Exception Occured in ExtractBitmapFromIcon(): " + exc.Message);
            }
            finally
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Exiting ExtractBitmapFromIcon()");
            }

            return bmp;
        }

        /// <summary>
        /// Decodes the stored bytes when IsQLImageExist is true. Otherwise it falls back to the
        /// icon of iexplore.exe in the Internet Explorer folder under Program Files. A null
        /// objQLImage throws on the first property access, which is caught and logged, and the
        /// method returns null.
        /// </summary>
        public static BitmapImage ExtractBitmapFromQLImage(QLImage objQLImage)
        {
            BitmapImage bmp = null;

            try
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Enter ExtractBitmapFromQLImage()");

                if (objQLImage.IsQLImageExist == true)
                {
                    MemoryStream memStream = new MemoryStream(objQLImage.QLImageData);
                    bmp = new BitmapImage();
                    bmp.BeginInit();
                    memStream.Seek(0, System.IO.SeekOrigin.Begin);
                    bmp.StreamSource = memStream;
                    bmp.EndInit();
                }
                else
                {
                    // If that executable is missing too, ExtractBitmapFromIcon returns null and
                    // GetQLIconData drops the entry.
                    string stringPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                    stringPath = stringPath + @"\" + "Internet Explorer" + @"\" + "iexplore.exe";
                    bmp = ExtractBitmapFromIcon(stringPath);
                }
            }
            catch (Exception exc)
            {
                if (m_objLogger != null)
                    m_objLogger.Error("Exception Occured in ExtractBitmapFromQLImage(): " + exc.Message);
            }
            finally
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Exiting ExtractBitmapFromQLImage()");
            }

            return bmp;
        }
    }

}
