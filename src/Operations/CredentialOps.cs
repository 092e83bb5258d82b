using System;
using AdysTech.CredentialManager;

namespace GrapeCity.Installers.Ultimate.Operations
{
	static class CredentialOps
	{
		/// <summary>
		/// The credential that Windows Credential Manager holds for the proxy, stored under
		/// "url:port" or the url alone; false when there is none.
		/// </summary>
		internal static bool GetIEProxyCredential(string proxyUrl, int proxyPort, out string user, out string password)
		{
			user = string.Empty;
			password = string.Empty;
			try
			{
				foreach (var target in new[] { string.Format("{0}:{1}", proxyUrl, proxyPort), proxyUrl })
				{
					foreach (var type in new[] { CredentialType.Windows, CredentialType.Generic })
					{
						var credential = CredentialManager.GetCredentials(target, type);
						if (credential != null)
						{
							user = string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
							password = credential.Password;
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "32");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				// a failed native call (no advapi32) leaves TargetSite null
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite?.ToString());
			}
			return false;
		}
	}
}
