/*
 * Groups one server connection with the deployments bound for it. Each deployment is paired with
 * an SftpDeploymentData that holds the manifest options and its own empty ContentManifest. The
 * hash-value worker fills those manifests and assigns ServerManifest.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
    public class RemoteServerInfo
    {
        private List<DeploymentData> _deploymentDataList = new List<DeploymentData>();
        private List<SftpDeploymentData> _remoteDeploymentDataList = new List<SftpDeploymentData>();

        public RemoteServerInfo(SftpConnectionProperties connectionProperties, IList<DeploymentData> deploymentDataList, ContentManifestOptions manifestOptions)
        {
            // A null connection or a null deployment list throws ArgumentNullException before any
            // list is filled.
            ConnectionProperties = connectionProperties ?? throw new ArgumentNullException("connectionProperties");
            if (deploymentDataList == null) throw new ArgumentNullException("deploymentDataList");

            _deploymentDataList.AddRange(deploymentDataList);

            // Built once here, in input order. Every deployment shares the same manifestOptions
            // instance but gets a separate ContentManifest, so entries added for one deployment
            // stay out of the others.
            foreach (DeploymentData dd in deploymentDataList)
            {
                var rdd = new SftpDeploymentData
                              {
                                  Deployment = dd,
                                  ManifestOptions = manifestOptions,
                                  ContentManifest = new ContentManifest()
                              };

                _remoteDeploymentDataList.Add(rdd);
            }
        }

        public virtual SftpConnectionProperties ConnectionProperties { get; }

        public virtual IEnumerable<DeploymentData> DeploymentDataList {
            get { return _deploymentDataList; }
        }

        public virtual IEnumerable<SftpDeploymentData> RemoteDeploymentDataList {
            get { return _remoteDeploymentDataList; }
        }

        public ContentManifestInfo ServerManifest { get; set; }
    }
}
