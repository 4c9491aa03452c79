/*
 * Disposable exporter contract: create a Ds file, write typed data to paths, and close.
 */
using System;

namespace ZalvaTro.Contracts
{
    public interface IChannelExporter : IDisposable
    {        
        void CreateDsFile(string outputFilePath, string deploymentFolderPath);
        void WriteData<T>(T data, string destPath);
        void Close();
    }
}
