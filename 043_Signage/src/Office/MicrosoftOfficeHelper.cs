/*
 * Answers, once per process, whether Word and Excel are installed and which PowerPoint version is
 * present, reading each through RegistryTweaks and caching the answer in a static field. The Word
 * and Excel checks cache false when the registry read throws, so a failure is never retried. The
 * PowerPoint version is cached only once it is non-empty, so an empty or failed read is tried
 * again on the next access. SetUpPowerPoint applies its registry change at most once. msext
 * exposes the supported Office extensions as one comma-separated string.
 */
using System;
using ContentManager.Util;
using static Logging;

namespace Signage.Office
{
    public class MicrosoftOfficeHelper
    {
        /// <summary>
        /// Must stay above msext: static initializers run in text order, so moving it below would
        /// hand String.Join a null array.
        /// </summary>
        private static string[] msextensions = new string[] { "doc", "docx", "rtf", "xls", "xlsx", "ppt", "pptx" };
        /// <summary>
        /// Holds "doc,docx,rtf,xls,xlsx,ppt,pptx", with no leading dots.
        /// </summary>
        public static string msext = String.Join(",", msextensions);

        #region Word

        public static bool IsWordInstalled
        {
            get
            {
                if (!_isWordInstalled.HasValue)
                {
                    try
                    {
                        _isWordInstalled = RegistryTweaks.IsWordInstalled();
                    }
                    catch (Exception e)
                    {
                        Logger.Debug("Exception while checking for Word.", e);
                        _isWordInstalled = false;
                    }
                }
                return _isWordInstalled.Value;
            }
        }

        private static bool? _isWordInstalled = null;

        public static bool IsDocumentContentSupported => IsWordInstalled;

        #endregion

        #region PowerPoint

        private static readonly int Office2007PowerPointVersion = 12;

        private static string _powerPointVersion = string.Empty;

        private static string POWERPOINT_PROCESS_STRING = "POWERPNT";

        public static bool IsOffice2007
        {
            get
            {
                if (Logging.IsDebugEnabled)
                    LogProcessOwner();
                // The match is on the exact string, so only a version read as "12" gives true; a
                // version such as "16" gives false here but true for IsOffice2007OrLater.
                return PowerPointVersion.Equals(Office2007PowerPointVersion.ToString());
            }
        }

        public static bool IsOffice2007OrLater
        {
            get
            {
                // An empty version, or one that is not a plain integer, fails TryParse and reports
                // false.
                return int.TryParse(PowerPointVersion, out int version) &&
                       (version >= Office2007PowerPointVersion);
            }
        }

        private static void LogProcessOwner()
        {
            System.Diagnostics.Process[] ps =
                System.Diagnostics.Process.GetProcessesByName(POWERPOINT_PROCESS_STRING);
            // Only the first matching process is logged; with none running, nothing is written.
            if (ps.Length > 0)
            {
                System.Diagnostics.Process p = ps[0];
                if (Logging.IsDebugEnabled)
                    Logger.Debug("PowerPoint process owner = " + Processes.CurrentUserForProcess(p.Id));
            }
        }

        private static string PowerPointVersion
        {
            get
            {
                if (String.IsNullOrEmpty(_powerPointVersion))
                {
                    try
                    {
                        _powerPointVersion = RegistryTweaks.PowerPointAppVersion(RegistryTweaks.POWERPOINT_STRING);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("MicrosoftOfficeHelper.PowerPointVersion Exception while getting PowerPoint version from registry.",
                                    e);
                    }
                }
                return _powerPointVersion;
            }
        }

        /// <summary>
        /// Performs first-time PowerPoint setup.
        /// 
        /// Human readable for registry settings: http://support.microsoft.com/kb/302663 (Registry for PowerPoint
        /// 97/2000/2002/2003).
        /// </summary>
        public static void SetUpPowerPoint()
        {
            // The flag is set after the try, so a failed registry change is logged once and not
            // attempted again.
            if (!_didSetUpPowerPoint)
            {
                try
                {
                    RegistryTweaks.DisablePowerPointEndOnBlankSlide();
                }
                catch (Exception e)
                {
                    Logger.Warn("Error adjusting Registry for Microsoft PowerPoint.", e);
                }

                _didSetUpPowerPoint = true;
            }
        }

        private static bool _didSetUpPowerPoint = false;

        #endregion

        #region Excel

        public static bool IsExcelInstalled
        {
            get
            {
                if (!_isExcelInstalled.HasValue)
                {
                    try
                    {
                        _isExcelInstalled = RegistryTweaks.IsExcelInstalled();
                    }
                    catch (Exception e)
                    {
                        if (Logging.IsDebugEnabled)
                            Logger.Debug("Exception while checking for Excel.", e);
                        _isExcelInstalled = false;
                    }
                }
                return _isExcelInstalled.Value;
            }
        }

        private static bool? _isExcelInstalled = null;

        #endregion
    }
}
