/*
 * Keeps the client certificate in the local machine's personal certificate store and records only
 * its serial number in the license data, under "certSerial". Read looks the certificate up by that
 * serial. Write records the serial and adds the certificate. Erase removes the certificate from
 * the store.
 */
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace ZALVATRO.DeviceManagement;

public class CloudLicenseCertificateStoreRepository : ICloudLicenseCertificateRepository {
    private const string CertSerialKey = "certSerial";

    public CloudLicenseCertificateStoreRepository() {
    }

    /// <summary>
    /// OpenExistingOnly makes a missing store an error rather than creating it. A serial with no
    /// matching certificate throws.
    /// </summary>
    public X509Certificate2 Read(JsonElement json, string certPassword) {
        string serial = JsonUtil.GetNonEmptyString(json, CertSerialKey);

        using X509Store clientCertStore = CreateClientCertStore();
        clientCertStore.Open(OpenFlags.OpenExistingOnly);

        return FindCert(serial, clientCertStore) ?? throw new Exception("Could not find client certificate " + serial);
    }

    private static X509Store CreateClientCertStore() {
        return new(StoreName.My, StoreLocation.LocalMachine);
    }

    public void Write(X509Certificate2 clientCert, IDictionary<string, object> dict, string certPassword) {
        dict[CertSerialKey] = clientCert.GetSerialNumberString();

        using (X509Store clientStore = CreateClientCertStore()) {
            clientStore.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
            clientStore.Add(clientCert);
        }
    }

    public void Erase(X509Certificate2 clientCert) {
        using X509Store clientStore = CreateClientCertStore();
        clientStore.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
        clientStore.Remove(clientCert);
    }

    /// <summary>
    /// Passing false for validOnly also returns expired or untrusted certificates. When several
    /// match, the first is used.
    /// </summary>
    private static X509Certificate2? FindCert(string serialNumber, X509Store store) {
        X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);
        if (certs.Count > 0) {
            return certs[0];
        }

        return null;
    }
}
