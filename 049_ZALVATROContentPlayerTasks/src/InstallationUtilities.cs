/*
 * Applies one-time settings left by the installer. Device, profile and deployment settings XML
 * files in the installer data folder are each deserialized and written to their live locations.
 * Each source file is then deleted in a finally block, whether or not the import worked, so a bad
 * file is not retried on the next start. A registry flag can ask for a sample "congratulations"
 * deployment to be generated, and that flag is cleared afterward for the same reason. Each step
 * catches and logs its own exceptions as warnings, so one failure does not stop the steps after
 * it.
 */
using System;
using System.Drawing;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using System.Linq;

namespace ZALVATRO.ContentPlayerTasks
{
    public static class InstallationUtilities
    {
        /// <summary>
        /// Reads the install path from the registry on every access. It is used only to locate the
        /// bundled congratulations image.
        /// </summary>
        private static string AssemblyDir
        {
            get
            {
                return RegistryTweaks.ReadZalvatroContentPlayerInstallPath();
            }
        }

        /// <summary>
        /// Runs the steps in a fixed order: device, profile, deployment, then the congratulations
        /// check. Only the device step's result is returned.
        /// </summary>
        public static bool InitializeCustomSettings()
        {
            bool hasDeviceSettings = InitializeCustomDeviceSettings();
            InitializeCustomProfileSettings();
            LoadCustomDeploymentSettings();
            CheckNeedsCongratulationsDeployment();

            return hasDeviceSettings;
        }

        /// <summary>
        /// HasMigrated53 is changed only when the registry value is non-blank; otherwise the
        /// existing setting is left as it is. The value is cleared whenever a non-null value was
        /// read, even if applying it then threw. It is not cleared if the read itself threw.
        /// </summary>
        public static void InitializeHasMigrated53(DeviceSettings deviceSettings)
        {
            string regValue = null;
            try
            {
                regValue = RegistryTweaks.ReadInstallerHasMigratedArgument();
                if (!string.IsNullOrWhiteSpace(regValue))
                {
                    deviceSettings.HasMigrated53 = IsRegValueTrue(regValue);
                }
            }
            catch (Exception e)
            {
                Logger.Warn("InstallationUtilities: InitializeHasMigrated53 exception:", e);
            }
            finally
            {
                if (regValue != null)
                {
                    RegistryTweaks.ClearInstallerHasMigratedArgument();
                }
            }
        }

        private static bool InitializeCustomDeviceSettings()
        {
            bool hasDeviceSettings = false;

            string deviceSettingsFilename = "DeviceSettings.xml";
            // Paths.InstallerDataPath is the folder where the installer places all three settings
            // files.
            string deviceSettingsPath = Path.Combine(Paths.InstallerDataPath, deviceSettingsFilename);

            XmlSerializer<DeviceSettings> xmlSerializer = new XmlSerializer<DeviceSettings>();

            try
            {
                if (File.Exists(deviceSettingsPath))
                {
                    Logger.Debug("InitializeDeviceSettings: Device settings exists at path " + deviceSettingsPath + ".");

                    var newDeviceSettings = xmlSerializer.FromFile(deviceSettingsPath);

                    if (newDeviceSettings != null)
                    {
                        // Only a non-null result is written, through SettingsCleaner.
                        SettingsCleaner.WriteDeviceSettings(newDeviceSettings);
                    }
                    // This is set whenever the file existed and reading it did not throw, even if
                    // deserialization returned null.
                    hasDeviceSettings = true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("InstallationUtilities: InitializeDeviceSettings exception:", e);
            }
            finally
            {
                // The file is deleted even after a failed read, so the import is attempted only
                // once.
                DeleteFile(deviceSettingsPath);
            }

            return hasDeviceSettings;
        }

        /// <summary>
        /// Lowercases the text and accepts yes, y, true or 1. For example, "YES" becomes "yes" and
        /// returns true, while "no", "2", null and whitespace return false.
        /// </summary>
        private static bool IsRegValueTrue(string regValueText)
        {
            bool isRegValueTrue = false;
            if (!string.IsNullOrWhiteSpace(regValueText))
            {
                regValueText = regValueText.ToLower();

                // Installer code is case-sensitive and expected to be written in lowercase text.  For now, check for both ...
                isRegValueTrue = regValueText == "yes"
                    || regValueText == "y"
                    || regValueText == "true"
                    || regValueText == "1";
            }
            return isRegValueTrue;
        }

        private static void LoadCustomDeploymentSettings()
        {
            string deploymentSettingsFilename = "DeploymentSettings.xml";
            string deploymentSettingsPath = Path.Combine(Paths.InstallerDataPath, deploymentSettingsFilename);

            try
            {
                if (File.Exists(deploymentSettingsPath))
                {
                    var xmlSerializer = new XmlSerializer<DeploymentSettings>();
                    var newDeploymentSettings = xmlSerializer.FromFile(deploymentSettingsPath);

                    if (newDeploymentSettings != null)
                    {
                        // Writes the imported settings to the live deployment settings path and
                        // also passes the backup path to ToFile.
                        xmlSerializer.ToFile(newDeploymentSettings, Paths.DeploymentSettingsPath(), Paths.DeploymentSettingsBackupPath());
                    }
                    else
                    {
                        Logger.Warn("Failed to deserialize deployment settings file.");
                    }
                }
                else
                {
                    Logger.Debug("Deployment settings file not found at \"" + deploymentSettingsPath + "\".");
                }
            }
            catch (Exception e)
            {
                Logger.Warn("InstallationUtilities: LoadCustomDeploymentSettings unexpected exception.", e);
            }
            finally
            {
                DeleteFile(deploymentSettingsPath);
            }
        }

        private static void InitializeCustomProfileSettings()
        {
            string profileSettingsFilename = "ProfileSettings.xml";
            string profileSettingsPath = Path.Combine(Paths.InstallerDataPath, profileSettingsFilename);

            XmlSerializer<ProfileSettings> xmlSerializer = new XmlSerializer<ProfileSettings>();

            try
            {
                if (File.Exists(profileSettingsPath))
                {
                    Logger.Debug("InitializeCustomProfileSettings: Profile settings exists at path " + profileSettingsPath + ".");
                    var profileSettings = xmlSerializer.FromFile(profileSettingsPath);
                    if (profileSettings != null)
                    {
                        var profileSerializer = new XmlSerializer<ProfileSettings>();
                        // Imported profile settings are always written to the profile named
                        // "(default)".
                        profileSerializer.ToFile(profileSettings, Paths.ProfileSettingsPath("(default)"), Paths.ProfileSettingsBackupPath("(default)"));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("InstallationUtilities: InitializeCustomProfileSettings exception:", e);
            }
            finally
            {
                DeleteFile(profileSettingsPath);
            }
        }

        /// <summary>
        /// The registry values are cleared in finally even when writing the deployment fails, so a
        /// failing write is not repeated on every start.
        /// </summary>
        private static void CheckNeedsCongratulationsDeployment()
        {
            try
            {
                string needsDeployment = RegistryTweaks.ReadInstallerNeedsDeployment();
                if (IsRegValueTrue(needsDeployment))
                {
                    // The generated deployment is written as Deployment.xml under the local
                    // channel path and replaces any file already there.
                    WriteCongratulationsDeployment(Path.Combine(Paths.LocalChannelPath(), "Deployment.xml"));
                }
            }
            catch (Exception e)
            {
                Logger.Warn("InstallationUtilities: CheckNeedsCongratulationsDeployment exception:", e);
            }
            finally
            {
                // Attempt to delete this no matter what, so that we don't retry.
                RegistryTweaks.ClearInstallerDeploymentValues();
            }
        }

        /// <summary>
        /// Builds a minimal deployment for this computer. It has one template the size of the
        /// primary screen, with the congratulations image in a region centered above a 66-pixel
        /// scrolling ticker strip along the bottom. Both items repeat all day, every day, with no
        /// end date.
        /// </summary>
        private static void WriteCongratulationsDeployment(string deploymentPath)
        {
            Recurrence everyDay = new Recurrence()
            {
                IsAllDay = true,
                Pattern = new DailyRecurrencePattern(),
                Range = new EternalRange()
            };
            string imagePath = Path.Combine(AssemblyDir, "zalvatro_congratulations.png");
            Size imageSize;
            try
            {
                // The image is opened only to read its size and is disposed straight away.
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath))
                {
                    imageSize = image.Size;
                }
            }
            catch
            {
                // Any failure to load the image, such as a missing file, falls back to an 800x600
                // region.
                imageSize = new Size(800, 600);
            }
            ImageContent banner = new ImageContent()
            {
                Name = "Congratulations Banner",
                DynamicUrl = new DynamicUrl(imagePath),
                Duration = TimeSpan.FromMinutes(10),
                SuggestedRecurrence = everyDay
            };
            TextContent ticker = new TextContent()
            {
                Name = "Congratulations Ticker",
                IsMarkup = true,
                Text = "You're up and running! Software version is {&var:" + Channel.SystemVariableNameSoftwareVersion + "}.",
                Duration = TimeSpan.FromMinutes(10),
                SuggestedRecurrence = everyDay
            };
            // The template takes the primary screen's full pixel size.
            var ds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            Size templateSize = ds.Size;
            FormatTemplate template = new FormatTemplate()
            {
                Name = "Congratulations Template",
                Size = templateSize
            };
            FormatTemplateRegion middle = new FormatTemplateRegion()
            {
                Name = "Main",
                Size = imageSize,
            };
            // The ticker spans the full template width in the bottom 66 pixels.
            FormatTemplateRegion end = new FormatTemplateRegion()
            {
                Name = "Ticker",
                ScrollsText = true,
                Size = new Size(template.Width, 66),
                X = 0,
                Y = template.Height - 66
            };
            // Centers the image in the space above the ticker. For example, a 1920x1080 screen
            // with an 800x600 image gives end.Y = 1014, middle.Y = (1014 - 600) / 2 = 207, and
            // middle.X = (1920 - 800) / 2 = 560.
            middle.Y = (end.Y - middle.Height) / 2;
            middle.X = (template.Width - middle.Width) / 2;
            template.AddRegion(middle);
            if (end != null)
            {
                template.AddRegion(end);
            }
            // Marks the image region as the template's sequence region.
            template.SequenceRegionId = middle.UniqueId;
            template.SuggestedRecurrence = everyDay;
            ScheduledContent bannerSchedule = new ScheduledContent()
            {
                Content = banner,
            };
            bannerSchedule.AddRecurrence(everyDay);
            ScheduledFormatTemplate templateSchedule = new ScheduledFormatTemplate()
            {
                Content = template,
            };
            templateSchedule.AddRecurrence(everyDay);
            // The template's scheduled contents are addressed by position. The banner goes into
            // the first one and the ticker into the second, matching the order in which the Main
            // and Ticker regions were added.
            templateSchedule.ScheduledContents.First().AddContent(bannerSchedule);
            if (end != null)
            {
                ScheduledContent tickerSchedule = new ScheduledContent()
                {
                    Content = ticker,
                };
                tickerSchedule.AddRecurrence(everyDay);
                templateSchedule.ScheduledContents.ElementAt(1).AddContent(tickerSchedule);
            }
            Playlist playlist = new Playlist();
            playlist.AddScheduledTemplate(templateSchedule);
            // The machine is named after the local computer and carries the playlist holding the
            // scheduled template.
            Machine machine = new Machine()
            {
                Name = Environment.MachineName,
                ComputerName = Environment.MachineName,
                Playlist = playlist
            };
            Company company = new Company();
            company.AddPlayer(machine);
            // AvailableContent and AvailableTemplates list the same banner, ticker and template
            // objects that the schedules refer to.
            DeploymentData data = new DeploymentData()
            {
                AvailableContent = new Content[] { banner, ticker },
                AvailableTemplates = new FormatTemplate[] { template },
                Company = company
            };
            XmlSerializer<DeploymentData> xmlSerializer = new XmlSerializer<DeploymentData>();
            xmlSerializer.ToFile(data, deploymentPath);
        }

        /// <summary>
        /// Deletes a file if it exists. Failures are logged at info level and never thrown, so the
        /// callers' finally blocks cannot raise an error.
        /// </summary>
        private static void DeleteFile(string path)
        {
            // Just attempt to delete this no matter what:
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                Logger.Info("Unable to delete " + path, e);
            }
        }
    }
}
