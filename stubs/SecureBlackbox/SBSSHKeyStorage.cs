// Stand-in for SecureBlackbox's SSH key (not served by any registry): the server host key offered for validation.
namespace SBSSHKeyStorage
{
    public class TElSSHKey
    {
        internal TElSSHKey(string algorithm, byte[] keyBlob, byte[] fingerprint)
        {
            Algorithm = algorithm;
            KeyBlob = keyBlob;
            Fingerprint = fingerprint;
        }

        public string Algorithm { get; }
        public byte[] KeyBlob { get; }
        public byte[] Fingerprint { get; }
    }
}
