/*
 * Upload response holding the stored file's ID and its URL path.
 */
namespace DaldeZo.VelsaTec.Model
{
	public class FileUploadResult
	{
		public long fileUploadId;
		public string urlPath;
	}
}
