// Stand-in for a video server's licence service (no video server can be had here): plain HTTP on
// 127.0.0.1. GET /license/info answers the server's description and a licence request encoded from
// it; POST /license is the server's licence check, which the stand-in can't pass: it cannot verify
// the vendor's signature, so it refuses every licence. Both ask for the password in X-Password.
//   dotnet run --project stubs/VideoServer -- --port 8080 --password secret
//       [--name ... --serial ... --channels ... --version ... --sticker ...]
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace VideoServer
{
    public static class StandInVideoServer
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];

            using var listener = Start(int.Parse(options.GetValueOrDefault("port", "8080")), options);
            Console.WriteLine($"Stand-in video server on 127.0.0.1:{options.GetValueOrDefault("port", "8080")}; Ctrl+C stops it.");
            Task.Delay(-1).Wait();
        }

        /// <summary>
        /// Listens on 127.0.0.1:port until the listener is closed; options: password, name, serial,
        /// channels, version, sticker.
        /// </summary>
        public static HttpListener Start(int port, IReadOnlyDictionary<string, string> options)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Serve(listener, options);
            return listener;
        }

        private static async Task Serve(HttpListener listener, IReadOnlyDictionary<string, string> options)
        {
            var description = new
            {
                Name = options.GetValueOrDefault("name", "Видеосервер"),
                ChannelCount = int.Parse(options.GetValueOrDefault("channels", "16")),
                SerialNumber = options.GetValueOrDefault("serial", "VS-000001"),
                Version = options.GetValueOrDefault("version", "1.0.0"),
                Sticker = options.GetValueOrDefault("sticker", "STICKER-000001")
            };
            var licenseInfo = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(description));

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                var request = context.Request;
                var (status, answer) =
                    request.Headers["X-Password"] != options.GetValueOrDefault("password", "")
                        ? (401, "Неверный пароль.")
                        : (request.HttpMethod, request.Url.AbsolutePath) switch
                        {
                            ("GET", "/license/info") => (200, JsonSerializer.Serialize(new { Description = description, LicenseInfo = licenseInfo })),
                            ("POST", "/license") => (422, "Лицензия отклонена: заглушка видеосервера не может проверить подпись поставщика."),
                            _ => (404, "Нет такого запроса.")
                        };

                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }
}
