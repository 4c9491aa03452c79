using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalvaTro.Base;
using static Logging;
using ContentManager.Util;

// ReSharper disable once CheckNamespace
namespace ContentManager.DataModel.Apps
{
    [Serializable]
    public class SignAppManifest : ICloneable
    {
        public SignAppManifest()
        {
            this.Translations = new Translations();
        }

        /// <summary>
        /// Sign app name.
        /// </summary>
        /// <remarks>REQUIRED.</remarks>
        public string Name { get; set; }

        /// <summary>
        /// Description of sign app purpose.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A list of keywords for this sign app.
        /// </summary>
        public string[] Tags { get; set; }

        /// <summary>
        /// Documentation filename.
        /// </summary>
        public string DocumentationFile { get; set; }

        /// <summary>
        /// A list of additional files for this sign app.
        /// </summary>
        public string[] AdditionalFiles { get; set; }

        public IconFile[] IconFiles { get; set; }

        public string SmallIconData { get; set; }

        /// <summary>
        /// Select an icon from a given manifest given a desired width and height.
        /// </summary>
        /// <param name="desiredWidth">What is the desired width of the icon.</param>
        /// <param name="desiredHeight">What is the desired height of the icon.</param>
        /// <returns>An icon file from the given manifest. Returns null if the packaging manifest has no icons.</returns>
        public virtual IconFile BestIconFile(double desiredWidth, double desiredHeight)
        {
            // With no icons, the result is null.
            if (IconFiles.IsNullOrEmpty())
            {
                return null;
            }

            // Ties keep the earlier icon, because a candidate replaces the current best only when
            // it scores strictly better.
            var bestIconFile = IconFiles.First();
            var bestIconFileScore = IconSizeScore(bestIconFile, desiredWidth, desiredHeight);

            // Selection algorithm assumes that all supported aspect ratios have equal weights; i.e. we have no preference for particular sizes of particular aspect ratios.
            foreach (var nextIconFile in IconFiles.Skip(1))
            {
                var nextIconFileScore = IconSizeScore(nextIconFile, desiredWidth, desiredHeight);
                // A negative comparison means the candidate is better. For a desired 64x64, a
                // 128x128 icon (scores 2,2) beats a 32x32 icon (0.5,0.5): each dimension returns
                // -1, and the sum gives -1.
                if (CompareIconSizeScores(nextIconFileScore, bestIconFileScore) < 0)
                {
                    bestIconFile = nextIconFile;
                    bestIconFileScore = nextIconFileScore;
                }
            }

            return bestIconFile;
        }

        /// <summary>
        /// Is this manifest compatible with another (i.e. can a single CMS item be directly replaced with the other version)?
        /// </summary>
        /// <param name="manifest">Some other manifest to compare to this one.</param>
        /// <returns>True if compatible.</returns>
        public virtual bool IsCompatibleWith(SignAppManifest manifest)
        {
            // Different Ids are incompatible. So is one side having meta parameters while the
            // other has none, as is a different count of meta parameters.
            if (Id != manifest.Id
                || ((MetaParameters == null || MetaParameters.Length == 0) ^ (manifest.MetaParameters == null || manifest.MetaParameters.Length == 0))
                || (MetaParameters != null && manifest.MetaParameters != null && MetaParameters.Length != manifest.MetaParameters.Length))
            {
                return false;
            }

            bool result;

            // Check if meta parameters are compatible
            IDictionary<string, SignAppMetaParameter> metaParameters = new Dictionary<string, SignAppMetaParameter>();
            if (manifest.MetaParameters != null)
            {
                foreach (var manifestMetaParameter in manifest.MetaParameters)
                {
                    // If the other manifest repeats a name, the last definition wins.
                    metaParameters[manifestMetaParameter.Name] = manifestMetaParameter;
                }
            }

            result = true;
            if (MetaParameters != null)
            {
                // Stops at the first incompatible or missing meta parameter.
                for (var i = 0; result && i < MetaParameters.Length; ++i)
                {
                    var incomingMetaParameter = MetaParameters[i];

                    if (metaParameters.TryGetValue(incomingMetaParameter.Name, out var deployedMetaParam))
                    {
                        // Each matching parameter must have an equal Domain and must agree on
                        // whether a default value exists. The default values themselves may
                        // differ.
                        result = incomingMetaParameter.Domain == deployedMetaParam.Domain &&
                                 incomingMetaParameter.DefaultValue == null ==
                                 (deployedMetaParam.DefaultValue == null);

                        if (!result)
                        {
                            Logger.InfoFormat("Meta parameter \"{0}\" in manifest is incompatible with the deployed definition.", incomingMetaParameter.Name);
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            // Check if resources are compatible, i.e. that the environment resources have not changed in a way that would require a full refresh.
            // VariableValue changes are benign and do NOT impact compatibility.
            if (result)
            {
                // Resources holding variable values are left out, so only changes to the other
                // resources affect compatibility.
                var incomingResourceLabels = Resources?.Where(r => !r.ContainsVariableValues).Select(r => r.Label);
                var deployedResourceLabels = manifest.Resources?.Where(r => !r.ContainsVariableValues).Select(r => r.Label);

                // Two manifests with no such resources count as compatible. Otherwise the label
                // sequences must match under ListEquals.
                result = ((incomingResourceLabels == null || !incomingResourceLabels.Any()) && (deployedResourceLabels == null || !deployedResourceLabels.Any()))
                         || EqualsHelpers.ListEquals(incomingResourceLabels, deployedResourceLabels);
            }

            if (result)
            {
                result = EqualsHelpers.ObjectEquals(Condition, manifest.Condition);
            }

            return result;
        }

        private static Tuple<double, double> IconSizeScore(IconFile iconFile, double desiredWidth, double desiredHeight)
        {
            // A desired size at or near zero gives -1, which makes that dimension neutral in the
            // comparison.
            var widthScore = desiredWidth > 0.000000000001 ? iconFile.Width / desiredWidth : -1.0;
            var heightScore = desiredHeight > 0.000000000001 ? iconFile.Height / desiredHeight : -1.0;
            return Tuple.Create(widthScore, heightScore);
        }

        private static int CompareIconSizeScores(Tuple<double, double> score1, Tuple<double, double> score2)
        {
            double dim1Comparison = CompareIconDimensionScores(score1.Item1, score2.Item1);
            double dim2Comparison = CompareIconDimensionScores(score1.Item2, score2.Item2);
            // The two dimensions are added before taking the sign, so a larger gain in one
            // dimension can outweigh a loss in the other.
            return Math.Sign(dim1Comparison + dim2Comparison);
        }

        private static double CompareIconDimensionScores(double dimensionScore1, double dimensionScore2)
        {
            // A neutral dimension, one with no desired size, contributes nothing.
            if (dimensionScore1 < 0.0 || dimensionScore2 < 0.0)
            {
                return 0.0;
            }

            if (dimensionScore1 >= 1.0)
            {
                // Between two icons at or above the target, the smaller ratio wins. Ratios of 1.5
                // and 2 give -0.5, favoring the 1.5 candidate.
                return dimensionScore2 >= 1.0 ? dimensionScore1 - dimensionScore2 : -1.0; // Better alternative if it does not overshoot
            }

            // Between two undersized icons the larger wins. Ratios of 0.5 and 0.25 give -0.25,
            // favoring the 0.5 candidate. An undersized candidate always loses to an icon at or
            // above the target.
            return dimensionScore2 >= 1.0 ? 1.0 : dimensionScore2 - dimensionScore1; // Better alternative if it overshoots lower limit
        }

        #region applet-specific properties

        /// <summary>
        /// List of enhancements for this specific version.
        /// </summary>
        public string[] Enhancements { get; set; }

        /// <summary>
        /// List of bug fixes for this specific version.
        /// </summary>
        public string[] BugFixes { get; set; }

        /// <summary>
        /// Last published date.
        /// </summary>
        public DateTime PublishDate { get; set; }

        /// <summary>
        /// Id of the sign app.
        /// </summary>
        [ExternalProperty("property_id", ExternalPropertyAttribute.TabType.General, false, 100, "", true, false, false)]
        public Guid Id { get; set; }

        /// <summary>
        /// Version of the sign app.  For display to the user.
        /// </summary>
        [ExternalProperty("property_version", ExternalPropertyAttribute.TabType.General, false, 100, "", true, false, false)]
        public string Version { get; set; }

        /// <summary>
        /// Supported aspect ratios.
        /// </summary>
        public SupportedAspectRatio[] SupportedAspectRatios { get; set; }

        /// <summary>
        /// Supported platforms (i.e. IOS or iPad).
        /// </summary>
        public string[] SupportedPlatforms { get; set; }

        /// <summary>
        /// Supported playback hardware (i.e. kiosk, mobile).
        /// </summary>
        public string[] SupportedHardware { get; set; }

        /// <summary>
        /// Supported resolutions (i.e. width and height combinations).
        /// </summary>
        public SupportedResolution[] SupportedResolutions { get; set; }

        /// <summary>
        /// Verticals associated with content.
        /// </summary>
        public string[] VerticalIndustries { get; set; }

        /// <summary>
        /// Translations of the sign app.
        /// </summary>
        [ExternalProperty("property_translations", ExternalPropertyAttribute.TabType.General, false, 100, "", true, false, false)]
        public Translations Translations { get; set; }

        #endregion //applet-specific properties

        [ExternalProperty("property_metaParameters", ExternalPropertyAttribute.TabType.General, false, 100, "", true, false, false)]
        public SignAppMetaParameter[] MetaParameters { get; set; }

        [ExternalProperty("property_resources", ExternalPropertyAttribute.TabType.General, false, 100, "", true, false, false)]
        public ResourceDataSource[] Resources { get; set; }

        [ExternalProperty("property_condition", ExternalPropertyAttribute.TabType.General, false, 100, "", true, false, false)]
        public BooleanValue Condition { get; set; }

        public string[][] Variables { get; set; }

        public override string ToString()
        {
            return $"{Name} version {Version} ({Id.ToString()})";
        }

        public object Clone()
        {
            // Shallow copy for contained strings - they are immutable
            return new SignAppManifest
            {
                Id = this.Id,
                Name = this.Name,
                MetaParameters = CollectionsUtil.DeepClone(this.MetaParameters),
                Version = this.Version,
                Description = this.Description,
                DocumentationFile = this.DocumentationFile,
                IconFiles = CollectionsUtil.DeepClone(this.IconFiles),
                SmallIconData = SmallIconData,
                Tags = CollectionsUtil.Clone(this.Tags),
                Enhancements = CollectionsUtil.Clone(this.Enhancements),
                BugFixes = CollectionsUtil.Clone(this.BugFixes),
                PublishDate = this.PublishDate,
                SupportedAspectRatios = CollectionsUtil.DeepClone(this.SupportedAspectRatios),
                SupportedPlatforms = CollectionsUtil.Clone(this.SupportedPlatforms),
                SupportedHardware = CollectionsUtil.Clone(this.SupportedHardware),
                SupportedResolutions = CollectionsUtil.DeepClone(this.SupportedResolutions),
                VerticalIndustries = CollectionsUtil.Clone(this.VerticalIndustries),
                Translations = (Translations) this.Translations.Clone(),
                AdditionalFiles = CollectionsUtil.Clone(this.AdditionalFiles),
                Resources = CollectionsUtil.DeepClone(this.Resources),
                Condition = (BooleanValue) Condition?.Clone(),
                Variables = CollectionsUtil.DeepClone(this.Variables)
            };
        }
    }
}
