using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace PrinoNex
{
  /// <summary>
  /// Class containing methods to test signed files for trust using WinVerifyTrust.
  /// This class cannot be inherited.
  /// </summary>
  internal static class AuthenticodeTools
  {
    #region Constants
    // Wintrust.h constants
    const int CERT_QUERY_OBJECT_FILE = 1;  // wincrypt.h
    const int CERT_QUERY_CONTENT_FLAG_ALL = -1;
    const int CERT_QUERY_FORMAT_FLAG_ALL = -1;
    const int CMSG_ENCODED_MESSAGE = 29; // wincrypt.h

    const string SPC_SP_OPUS_INFO_OBJID = "1.3.6.1.4.1.311.2.1.12";
    #endregion

    [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
    static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool CryptMsgGetParam(
        IntPtr hCryptMsg,
        int dwParamType,
        int dwIndex,
        [In, Out] byte[] vData,
        ref int pcbData);

    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool CryptMsgClose(IntPtr hCryptMsg);


    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool CertCloseStore(
        IntPtr hCertStore,
        int dwFlags);


    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool CryptQueryObject(
        int dwObjectType,
        IntPtr pvObject,
        int dwExpectedContentTypeFlags,
        int dwExpectedFormatTypeFlags,
        int dwFlags,
        out int pdwMsgAndCertEncodingType,
        out int pdwContentType,
        out int pdwFormatType,
        ref IntPtr phCertStore,
        ref IntPtr phMsg,
        ref IntPtr ppvContext);

    /// <summary>
    /// Checks a file to see if it has a valid signature.
    /// </summary>
    /// <param name="fileName">The file name of the signed file to verify.</param>
    /// <returns>The WinVerifyTrust result: 0 if the signature is valid and the file
    /// has not been modified since it was signed, otherwise an error code.</returns>
    static uint WinVerifyTrust(string fileName)
    {
      // Create a new instance of the Guid that represents the WinVerifyTrust
      // policy provider.
      Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid(
          "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

      uint WINTRUST_ACTION_GENERIC_VERIFY_V2_ret = (uint)0;

      using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
      using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))),
                                                             AllocMethod.HGlobal))
      using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))),
                                                                            AllocMethod.HGlobal))
      {

        WINTRUST_DATA wvtData = new WINTRUST_DATA(fileInfo);

        IntPtr pGuid = (IntPtr)guidPtr;
        IntPtr pWVTData = (IntPtr)wvtDataPtr;

        Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, pGuid, true);
        Marshal.StructureToPtr(wvtData, pWVTData, true);

        // call WinVerifyTrust
        WINTRUST_ACTION_GENERIC_VERIFY_V2_ret =
          WinVerifyTrust(IntPtr.Zero, pGuid, pWVTData);
      }
      return WINTRUST_ACTION_GENERIC_VERIFY_V2_ret;
    }

    /// <summary>
    /// Checks a file to see if it has a valid signature.
    /// </summary>
    /// <param name="fileName">The file name of the signed file to verify.</param>
    /// <returns>True if the signature is valid and the file has not been modifed
    /// since it was signed, false if the file signature is not valid or the file
    /// has been modified since it was signed.  If the fileName parameter is not
    /// the name of a file that exists, the method also returns false.</returns>
    public static bool IsTrusted(string fileName)
    {
      return WinVerifyTrust(fileName) == 0;
    }


    private static bool checkCertForSubject(X509Certificate x509, string[] subSubject)
    {
      bool ret = false;
      string subject = x509.Subject;

      foreach (string s in subSubject)
      {
        if ((subject.IndexOf(s, StringComparison.OrdinalIgnoreCase)) > -1)
        {
          ret = true;
          break;
        }
      }
      return ret;
    }

    public static bool IsTrusted(string filename, string[] subSubject)
    {
      if(filename.ToLower().EndsWith(".zip") || 
         filename.ToLower().EndsWith(".vsix"))
      {
        return ZipFileIsTrusted(filename, subSubject);
      }
      bool ret = IsTrusted(filename);
      if (ret)
      {
        ret = false;
        try
        {
          ret = checkCertForSubject(X509Certificate.CreateFromSignedFile(filename), subSubject);
        }
        catch
        { }
      }
      return ret;
    }

    public static string GetCertProgramName(string filename)
    {
      IntPtr hCertStore = IntPtr.Zero;
      IntPtr hMsg = IntPtr.Zero;
      IntPtr ppvContext = IntPtr.Zero;
      IntPtr fileNamePtr = IntPtr.Zero;
      int dwEncoding, dwContentType, dwFormatType;
      try
      {
        fileNamePtr = Marshal.StringToHGlobalUni(filename);
        if (CryptQueryObject(CERT_QUERY_OBJECT_FILE, fileNamePtr,
                CERT_QUERY_CONTENT_FLAG_ALL, CERT_QUERY_FORMAT_FLAG_ALL, 0,
                out dwEncoding, out dwContentType, out dwFormatType,
                ref hCertStore, ref hMsg, ref ppvContext))
        {
          if (hMsg != IntPtr.Zero)
          {
            int pcbData = 0;
            if (CryptMsgGetParam(hMsg, CMSG_ENCODED_MESSAGE, 0, null, ref pcbData) && pcbData > 0)
            {
              byte[] pbData = new byte[pcbData];
              if (CryptMsgGetParam(hMsg, CMSG_ENCODED_MESSAGE, 0, pbData, ref pcbData))
              {
                System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms();
                signedCms.Decode(pbData);

                System.Security.Cryptography.Pkcs.SignerInfoEnumerator signer = signedCms.SignerInfos.GetEnumerator();
                while (signer.MoveNext())
                {
                  System.Security.Cryptography.CryptographicAttributeObjectEnumerator pAttr = signer.Current.SignedAttributes.GetEnumerator();
                  while (pAttr.MoveNext())
                  {
                    System.Security.Cryptography.CryptographicAttributeObject pAttr2 = pAttr.Current;
                    if (pAttr2.Oid.Value == SPC_SP_OPUS_INFO_OBJID)
                    {
                      byte[] v = pAttr2.Values[0].RawData;
                      if (v[0] == 48 && v[1] > 6 && v[2] == 160 && v[3] > 4 && v[3] < v[2] && v[4] == 128 && v[5] < v[3] && v[5] + 6 <= v.Length)
                      {
                        byte[] ary = new byte[v[5]];
                        Array.Copy(v, 6, ary, 0, v[5]);
                        return System.Text.Encoding.BigEndianUnicode.GetString(ary);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch
      {
      }
      finally
      {
        try { CertCloseStore(hCertStore, 0); }
        catch { }
        try { CryptMsgClose(hMsg); }
        catch { }
        try { Marshal.FreeHGlobal(fileNamePtr); }
        catch { }
      }
      return null;
    }

    /// <summary>
    /// ZipFileIsTrusted method checks the signatures of the specified package and returns true if checking was successfull. It also checks
    /// if a signer certificate subject contains one of the specified subjects. If none matches the method will return false.
    /// </summary>
    /// <param name="filename">Path to the signed package to check it's signature.</param>
    /// <param name="subSubjects">Subject parts to look for in the signer certificate.</param>
    /// <returns>True if package signature is correct and it was published by the specified author. False if checking was failed.</returns>
    public static bool ZipFileIsTrusted(string filename, string [] subSubjects)
    {
      bool rc = false;
      try
      {
        using (System.IO.Packaging.Package package = System.IO.Packaging.Package.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          var packageSM = new System.IO.Packaging.PackageDigitalSignatureManager(package);
          bool isSigned = packageSM.IsSigned;
          if (!isSigned) return rc;

          // Verify the signatures
          var vr = packageSM.VerifySignatures(true);
          if (vr != System.IO.Packaging.VerifyResult.Success) return rc;

          foreach (var sig in packageSM.Signatures)
          {
            rc = checkCertForSubject(sig.Signer, subSubjects);
            if (rc)
              break;
          }
        }
      }
      catch
      {
      }
      // Return the signature checking result
      return rc;
    }
  }

  internal struct WINTRUST_FILE_INFO : IDisposable
  {
    public WINTRUST_FILE_INFO(string fileName, Guid subject)
    {
      this.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
      pcwszFilePath = fileName;

      if (subject != Guid.Empty)
      {
        pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
        Marshal.StructureToPtr(subject, pgKnownSubject, true);
      }
      else
      {
        pgKnownSubject = IntPtr.Zero;
      }
      hFile = IntPtr.Zero;
    }

    public uint cbStruct;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string pcwszFilePath;
    public IntPtr hFile;
    public IntPtr pgKnownSubject;

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
    }

    void Dispose(bool disposing)
    {
      if (pgKnownSubject != IntPtr.Zero)
      {
        Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
        Marshal.FreeHGlobal(this.pgKnownSubject);
      }
    }

    #endregion
  }

  /// <summary>
  /// This class wraps an IntPtr to do automatic deallocation on dispose,
  /// so we can use it in using clauses.
  /// </summary>
  sealed class UnmanagedPointer : IDisposable
  {
    IntPtr m_ptr;
    AllocMethod m_meth;

    internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
    {
      m_meth = method;
      m_ptr = ptr;
    }

    ~UnmanagedPointer()
    {
      this.Dispose(false);
    }

    public void Dispose()
    {
      this.Dispose(true);
    }

    void Dispose(bool disposing)
    {
      if (m_ptr != IntPtr.Zero)
      {
        if (m_meth == AllocMethod.HGlobal)
        {
          Marshal.FreeHGlobal(m_ptr);
        }
        else if (m_meth == AllocMethod.CoTaskMem)
        {
          Marshal.FreeCoTaskMem(m_ptr);
        }
        m_ptr = IntPtr.Zero;
      }
      if (disposing)
      {
        GC.SuppressFinalize(this);
      }
    }

    // standard boilerplate stuff
    public static implicit operator IntPtr(UnmanagedPointer ptr)
    {
      return ptr.m_ptr;
    }
  }
}
