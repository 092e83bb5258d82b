/*
 * Checks with a HEAD request whether a URL is reachable, sending it through Global.ProxyUrl with
 * the stored proxy credentials when a proxy URL is set.
 */
using System.Windows;
using System.IO;
using GrapeCity.Installers.Ultimate.Variables;
using System.Net;

namespace GrapeCity.Installers.Ultimate.Operations
{
	static class WebOperations
	{
		/// <summary>
		/// Returns true only for a 200 status. Error statuses and timeouts raise WebException,
		/// which is logged and returns false.
		/// </summary>
		internal static bool CheckIfLinkLive(string url)
		{
			var newrequest = (HttpWebRequest)WebRequest.Create(url);
			{
				newrequest.Timeout = 15000;
				newrequest.Method = "HEAD";
				CommonOps.AddToLog(CommonOps.GetResourceString("LinkLiveLog"), url);

				// The second WebProxy argument bypasses the proxy for local addresses.
				if (!string.IsNullOrEmpty(Global.ProxyUrl))
				{
					var proxy = new WebProxy(Global.ProxyUrl, true)
					{
						Credentials = new NetworkCredential(Global.ProxyUser, Global.ProxyPassWord)
					};

					newrequest.Proxy = proxy;
				}
			}

			try
			{
				using (var response = (HttpWebResponse)newrequest.GetResponse())
				{
					CommonOps.AddToLog(CommonOps.GetResourceString("RsltLog"), "true");
					return response.StatusCode == HttpStatusCode.OK;
				}
			}
			catch (WebException ex)
			{
				// Closing the attached error response releases its connection.
				ex.Response?.Close();
				CommonOps.AddToLog(CommonOps.GetResourceString("RsltLog"), "false");
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "39");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				return false;
			}
		}
	}
}
