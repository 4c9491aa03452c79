using System;
using System.IO;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// The pushed deployment and attributes read from the push folder, null when absent, with the
    /// error each read gave.
    /// </summary>
    internal class PushDeploymentReaderResult
    {
        public DeploymentData Data { get; set; }
        public DeploymentAttributes Attributes { get; set; }
        public Exception DataError { get; set; }
        public Exception AttributesError { get; set; }
    }

    /// <summary>
    /// Reads NewDeployment.xml and DeploymentAttributes.xml from the push-deployment folder.
    /// </summary>
    internal class PushDeploymentReader
    {
        public Task<PushDeploymentReaderResult> ExecuteAsync()
        {
            return Task.Run(() =>
            {
                var result = new PushDeploymentReaderResult();
                try
                {
                    if (File.Exists(Paths.PushDeploymentNewDeploymentPath))
                    {
                        result.Data = new XmlSerializer<DeploymentData>().FromFile(Paths.PushDeploymentNewDeploymentPath);
                    }
                }
                catch (Exception e)
                {
                    result.DataError = e;
                }
                try
                {
                    if (File.Exists(Paths.PushDeploymentNewAttributesPath))
                    {
                        result.Attributes = new XmlSerializer<DeploymentAttributes>().FromFile(Paths.PushDeploymentNewAttributesPath);
                    }
                }
                catch (Exception e)
                {
                    result.AttributesError = e;
                }
                return result;
            });
        }
    }
}
