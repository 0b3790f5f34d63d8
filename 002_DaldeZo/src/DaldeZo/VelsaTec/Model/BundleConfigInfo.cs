/*
 * Response model for the bundle config request; DownloadInfo copies bundlesUrl into
 * Versions.DownloadURL.
 */
namespace DaldeZo.VelsaTec.Model
{
	public class BundleConfigInfo
	{
		public string bundlesUrl;
	}
}
