/*
 * Compares two certificate collections without regard to order. Both null are equal, one null is
 * not, and otherwise counts must match and each certificate of x must be found in y by IndexOf.
 */
using System.Security.Cryptography.X509Certificates;

namespace BrireRen.Talvovio.Utils.Types
{
  /// <summary>A class of comparison utils.</summary>
  internal static class ComparisonUtils
  {
    public static bool CertificateCollectionEquals(X509CertificateCollection x, X509CertificateCollection y)
    {
      if (x == null && y == null)
      {
        return true;
      }

      if (x != null && y != null && x.Count == y.Count)
      {
        foreach (X509Certificate cert in x)
        {
          if (y.IndexOf(cert) < 0)
          {
            return false;
          }
        }

        return true;
      }

      return false;
    }
  }
}
