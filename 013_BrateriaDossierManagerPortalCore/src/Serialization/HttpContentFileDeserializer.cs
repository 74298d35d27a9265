/*
 * Copies an HTTP response body into memory and wraps it in a DownloadableFile, using the file name
 * from the Content-Disposition header.
 */
using Brateria.DossierManager.Portal.Core.Files.Download;

namespace Brateria.DossierManager.Portal.Core.Serialization;

internal static class HttpContentFileDeserializer
{
	public static DownloadableFile DeserializeFromContent(HttpContent content)
	{
		if (content == null)
		{
			throw new HttpIOException(HttpRequestError.InvalidResponse, "Could not deserialize content, content was null");
		}

        Stream stream = content.ReadAsStream();

		using (MemoryStream downloadStream = new MemoryStream())
		{
			stream.CopyTo(downloadStream);

			string filename = "";

			if (content.Headers.ContentDisposition != null)
			{
				// Surrounding double quotes are stripped from the header's file name; a missing
				// header or name yields an empty string.
				filename = content.Headers.ContentDisposition.FileName?.Trim('\"') ?? string.Empty;
			}

			return new DownloadableFile(downloadStream, filename);
		}
	}
}
