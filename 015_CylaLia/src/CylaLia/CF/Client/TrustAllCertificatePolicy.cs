/*
 * A certificate policy whose check accepts a server certificate only when the platform reports
 * problem code 0, and rejects every other code.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace CylaLia.CF.Client
{
    public class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
    {
        private const uint CERT_E_UNTRUSTEDROOT = 0x800B0109;

        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            return certificateProblem == 0;
        }
    }
}
