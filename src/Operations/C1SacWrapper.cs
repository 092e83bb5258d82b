using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// Wrapper class for the c1sac.dll assembly
    /// </summary>
    /// <remarks>
    /// This will:
    /// 1) Load c1sac.dll from the Windows temp directory
    /// 2) Pinvoke into the unmanaged assembly
    /// 3) Free the assembly and delete the file when consumer calls Dispose()
    /// </remarks>
    class C1SacWrapper : IDisposable
    {
        #region Fields (2) 

        private IntPtr _dllHandle;
        internal const string SACPATH = @"C:\Windows\Temp\c1sac.dll";
        #endregion Fields 

        #region Constructors (1) 

        public C1SacWrapper()
        {
            _dllHandle = LoadLibrary(SACPATH);
        }
        #endregion Constructors 

        #region Methods (5) 

        /// <summary>
        /// Message to request the authentication number
        /// </summary>
        [DllImport(SACPATH, CharSet = CharSet.Ansi)]
        public static extern bool GetAuthenticationNumberEx(
            uint dwSize,
            StringBuilder strAuthenticationNumber,
            ref uint nCIDType,
            uint dwCID);

        /// <summary>
        /// Gets the authentication number for activate by phone
        /// </summary>
        /// <returns></returns>
        public string GetAuthenticationNumber()
        {
            uint nCIDType = 53;
            StringBuilder authenticationNumber = new StringBuilder(25);

            bool bHW = GetAuthenticationNumberEx((uint)authenticationNumber.Capacity,
                authenticationNumber, ref nCIDType, 0);

            if (!bHW)
            {
                return null;
            }


            string authNum = authenticationNumber.ToString();

            return String.Format("{0}-{1}-{2}-{3}-{4}-{5}",
                authNum.Substring(0, 4), authNum.Substring(4, 4),
                authNum.Substring(8, 4), authNum.Substring(12, 4),
                authNum.Substring(16, 4), authNum.Substring(20, 4));
        }
        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>

        public void Dispose()
        {
            if (File.Exists(SACPATH))
            {
                try
                {
                    do { } while (FreeLibrary(_dllHandle));
                    _dllHandle = IntPtr.Zero;
                    File.Delete(SACPATH);
                }
                catch
                {

                }
            }
        }    
        #region DllImports (2) 
        
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);
        #endregion Methods 
        #endregion Methods
    }
}
