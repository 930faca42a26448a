// Stands in for the rest of Mono.Android the code calls (Android.Graphics/Util/Net/Provider/Runtime,
// Java.*), for the platform glue of Xamarin.Essentials, and for the libraries FFImageLoading,
// Plugin.Permissions and Square.OkHttp (real HTTP over one shared System.Net.Http.HttpClient, on the
// phone's network: every host name leads to the chat service stand-in, whose certificate the phone trusts).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Android.Widget;
using Java.Util.Concurrent;
using Plugin.Permissions.Abstractions;

namespace Java.Lang
{
    public class Object
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }
    }

    public interface ICharSequence
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string pathname)
        {
            path = pathname;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(parent.path, child)
        {
        }

        /// <summary>
        /// GetFullPath resolves against the working directory and also removes "." and ".." parts,
        /// which Java's getAbsolutePath leaves in place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public override string ToString() => path;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        public static readonly TimeUnit Milliseconds = new TimeUnit(1), Seconds = new TimeUnit(1000), Minutes = new TimeUnit(60000);
        readonly long millis;

        TimeUnit(long millis)
        {
            this.millis = millis;
        }

        public long ToMillis(long duration) => duration * millis;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2, DoNotRegister = 16 }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int DensityDpi { get; set; }
        public float ScaledDensity { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            Argb = argb;
        }

        public int Argb { get; }

        /// <summary>"#RRGGBB" or "#AARRGGBB", as the platform reads it.</summary>
        public static Color ParseColor(string colorString)
        {
            // This stub reads only the hex forms, so a name such as "red" throws, while Android's
            // Color.parseColor accepts a set of color names.
            var hex = colorString?.StartsWith("#") == true ? colorString.Substring(1) : "";
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var v))
            {
                throw new ArgumentException("Unknown color");
            }
            return new Color((int)(hex.Length == 6 ? 0xff000000 | v : v));
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap()
        {
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat("JPEG"), Png = new CompressFormat("PNG"), Webp = new CompressFormat("WEBP");
            readonly string name;

            CompressFormat(string name)
            {
                this.name = name;
            }

            public override string ToString() => name;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ExtraOutput = "output";
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>The platform's own glue: nothing to set up here.</summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        public TaskParameter LoadUrl(string url) => new TaskParameter(url);
        // Like the library, the resource is named without folder and extension: "@drawable/a.png" is drawable a.
        public TaskParameter LoadCompiledResource(string resourceName) => new TaskParameter(Path.GetFileNameWithoutExtension(resourceName));
    }

    /// <summary>Nothing is fetched or decoded: the view just shows which source it was given.</summary>
    public class TaskParameter
    {
        readonly string source;

        internal TaskParameter(string source)
        {
            this.source = source;
        }

        public void Into(ImageView imageView) => imageView.Image = source;
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Storage }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Permission.Camera)
        {
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    /// <summary>Requests are put to the person on the screen (allow / deny); a grant is remembered.</summary>
    public class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(Phone.IsGranted(new T().Permission) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Phone.AskPermission(new T().Permission);
        /// <summary>
        /// Always false in this stub; on Android it is true after the person has denied the
        /// permission without choosing not to be asked again.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
    }
}

namespace Square.OkHttp
{
    public class OkHttpClient : Java.Lang.Object
    {
        static HttpClient shared;
        internal long ConnectMillis = 10000, ReadMillis = 10000;

        /// <summary>Where the chat service stand-in writes its certificate (its ChatServer.CertificateFile).</summary>
        static readonly string ServiceCertificate = Path.Combine(Path.GetTempPath(), "chatservice.cer");

        /// <summary>
        /// The phone's network, made on first use: every host name leads to the chat service stand-in (setting
        /// CHAT_ADDRESS, default 127.0.0.1:5080), as a phone's DNS would, and TLS trusts the service's certificate,
        /// as a phone with the company's certificate installed would; the host name is still checked.
        /// </summary>
        internal static HttpClient Http => LazyInitializer.EnsureInitialized(ref shared, () => new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            ConnectCallback = async (context, token) =>
            {
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                await socket.ConnectAsync(IPEndPoint.Parse(Environment.GetEnvironmentVariable("CHAT_ADDRESS") ?? "127.0.0.1:5080"), token).ConfigureAwait(false);
                return new NetworkStream(socket, true);
            },
            SslOptions = { RemoteCertificateValidationCallback = Trusted }
        }) { Timeout = Timeout.InfiniteTimeSpan });

        static bool Trusted(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate == null || (errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 || !File.Exists(ServiceCertificate))
            {
                return false;
            }
            using var trusted = new X509Chain();
            trusted.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            trusted.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            trusted.ChainPolicy.CustomTrustStore.Add(X509CertificateLoader.LoadCertificateFromFile(ServiceCertificate));
            return trusted.Build(X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
        }

        public void SetConnectTimeout(long timeout, TimeUnit unit) => ConnectMillis = unit.ToMillis(timeout);
        public Call NewCall(Request request) => new Call(this, request);
    }

    public class Call : Java.Lang.Object
    {
        readonly OkHttpClient client;
        readonly Request request;

        internal Call(OkHttpClient client, Request request)
        {
            this.client = client;
            this.request = request;
        }

        /// <summary>
        /// Blocks whatever thread calls it, including the UI thread, where Android would throw
        /// NetworkOnMainThreadException.
        /// </summary>
        public Response Execute() => ExecuteAsync().GetAwaiter().GetResult();

        public async Task<Response> ExecuteAsync()
        {
            // The connect and read times are summed into one deadline for the whole call, whereas
            // OkHttp applies the read timeout to each read. A timeout or network failure surfaces
            // here as TaskCanceledException or HttpRequestException, not as an IOException.
            using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(client.ConnectMillis + client.ReadMillis));
            using var response = await OkHttpClient.Http.GetAsync(request.UrlString, cts.Token).ConfigureAwait(false);
            var bytes = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
            return new Response((int)response.StatusCode, new ResponseBody(bytes));
        }
    }

    public class Request : Java.Lang.Object
    {
        internal readonly string UrlString;

        Request(string url)
        {
            UrlString = url;
        }

        public class Builder : Java.Lang.Object
        {
            string url;

            public Builder Url(string url)
            {
                // The url is stored unchecked, while OkHttp's Request.Builder.url throws
                // IllegalArgumentException for a string that is not an http or https URL.
                this.url = url;
                return this;
            }

            public Request Build() => new Request(url ?? throw new InvalidOperationException("url == null"));
        }
    }

    public class Response : Java.Lang.Object
    {
        readonly int code;
        readonly ResponseBody body;

        internal Response(int code, ResponseBody body)
        {
            this.code = code;
            this.body = body;
        }

        public bool IsSuccessful => code >= 200 && code < 300;
        public ResponseBody Body() => body;
    }

    public class ResponseBody : Java.Lang.Object
    {
        readonly byte[] bytes;

        internal ResponseBody(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// Always decoded as UTF-8, and the body can be read any number of times; OkHttp takes the
        /// charset from Content-Type and lets a body be consumed only once.
        /// </summary>
        public string String() => Encoding.UTF8.GetString(bytes);
        public Task<byte[]> BytesAsync() => Task.FromResult(bytes);
        public Stream ByteStream() => new MemoryStream(bytes);
    }
}
