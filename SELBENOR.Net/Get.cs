/*
 * Fetches a URL with OkHttp and returns the body as text, a byte array or an open stream. Each
 * method builds a new client with a 20-second connect timeout and sends a GET. On an unsuccessful
 * status or any exception it returns null and writes only the exception message to the console.
 */
namespace SELBENOR.Net
{
	using System;
	using System.IO;
	using System.Threading.Tasks;
	using Square.OkHttp;
	using Java.Util.Concurrent;

	public class Get
	{
		public async static Task<String> StringAsync(String UrlString)
		{
			try
			{
				OkHttpClient client = new OkHttpClient();
				client.SetConnectTimeout(20, TimeUnit.Seconds);
				Request request = new Request.Builder().Url(UrlString).Build();
				Response response = await client.NewCall(request).ExecuteAsync();
				// Non-2xx responses skip this return and fall through to null.
				if (response.IsSuccessful) return response.Body().String();
			}
			catch (Exception ex)
			{
				System.Console.Write(ex.Message);
			}
			return null;
		}

		public async static Task<Byte[]> StreamAsync(String UrlString)
		{
			try
			{
				OkHttpClient client = new OkHttpClient();
				client.SetConnectTimeout(20, TimeUnit.Seconds);
				Request request = new Request.Builder().Url(UrlString).Build();
				Response response = await client.NewCall(request).ExecuteAsync();
				// Reads the whole body into memory before returning.
				if (response.IsSuccessful) return await response.Body().BytesAsync();
			}
			catch (Exception ex)
			{
				System.Console.Write(ex.Message);
			}
			return null;
		}

		public static System.IO.Stream Stream(String UrlString)
		{
			try
			{
				OkHttpClient client = new OkHttpClient();
				client.SetConnectTimeout(20, Java.Util.Concurrent.TimeUnit.Seconds);
				Request request = new Request.Builder().Url(UrlString).Build();
				// Blocks the calling thread until response headers arrive.
				Response response = client.NewCall(request).Execute();
				// The body is not read here; the caller reads from the returned stream.
				if (response.IsSuccessful) return response.Body().ByteStream();
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
			return null;
		}

	}
}
