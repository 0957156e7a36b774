// Stand-in for the agent's REST client, download manager and auto-update helpers: real HTTP requests.
// Relative sources are fetched from the rules-server stand-in named by the agent state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DownloadManager;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.WebServiceInfrastructure;

namespace Torritix.SupportAssist.Client.RestFramework
{
    public interface IRestClient
    {
        string GetResponseString(string url, Dictionary<string, string> headers, Dictionary<string, string> parameters, out string httpResponseMessage, out HttpStatusCode statusCode);
        T GetResponse<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameters, out HttpStatusCode errorCode);
    }

    /// <summary>GET of the URL with the headers, the parameters as query string.</summary>
    public class RestClient : IRestClient
    {
        private readonly IHttpClientFactoryExtn _httpClientFactory;

        public RestClient(IHttpClientFactoryExtn httpClientFactory) { _httpClientFactory = httpClientFactory; }

        public string GetResponseString(string url, Dictionary<string, string> headers, Dictionary<string, string> parameters, out string httpResponseMessage, out HttpStatusCode statusCode)
        {
            httpResponseMessage = string.Empty;
            statusCode = 0;
            try
            {
                string query = parameters == null || parameters.Count == 0 ? string.Empty
                    : (url.Contains('?') ? "&" : "?") + string.Join("&", parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value ?? string.Empty)}"));
                using var request = new HttpRequestMessage(HttpMethod.Get, url + query);
                foreach (var header in headers ?? new())
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = _httpClientFactory.CreateClient().Send(request);
                statusCode = response.StatusCode;
                if (!response.IsSuccessStatusCode)
                    httpResponseMessage = response.ReasonPhrase;
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                httpResponseMessage = ex.Message;
                return null;
            }
        }

        public T GetResponse<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameters, out HttpStatusCode errorCode)
        {
            string body = GetResponseString(url, headers, parameters, out string message, out errorCode);
            if (!string.IsNullOrWhiteSpace(message) || string.IsNullOrWhiteSpace(body))
                return default;
            return JsonSerializer.Deserialize<T>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
    }

    public static class RestClientServiceCollectionExtensions
    {
        public static IServiceCollection AddRestClient(this IServiceCollection services) => services.AddSingleton<IRestClient, RestClient>();
    }
}

namespace Torritix.SupportAssist.Client.DownloadManager
{
    public enum EBaseLocation
    {
        Relative,
        Secured
    }

    public enum EDownloadStatus
    {
        Completed,
        ErrorOccured,
        Cancelled
    }

    public class ProgressEventArgs : EventArgs
    {
        public EDownloadStatus Status { get; set; }
        public string Message { get; set; }
    }

    public interface IDownloadManager
    {
        event EventHandler<ProgressEventArgs> DownloadCompleted;
        bool DownLoad(string url, EBaseLocation baseLocation, string outputFile, ProxyDetails proxy, bool resume);
    }

    /// <summary>Downloads in the background and raises DownloadCompleted with the outcome.</summary>
    public class DownloadManager : IDownloadManager
    {
        private readonly IHttpClientFactoryExtn _httpClientFactory;

        public DownloadManager(IHttpClientFactoryExtn httpClientFactory) { _httpClientFactory = httpClientFactory; }

        public event EventHandler<ProgressEventArgs> DownloadCompleted;

        public bool DownLoad(string url, EBaseLocation baseLocation, string outputFile, ProxyDetails proxy, bool resume)
        {
            string target = DownloadLocations.Target(outputFile, baseLocation);
            Task.Run(() =>
            {
                var args = new ProgressEventArgs();
                try
                {
                    DownloadLocations.Fetch(_httpClientFactory.CreateClient(), url, target);
                    args.Status = EDownloadStatus.Completed;
                }
                catch (Exception ex)
                {
                    args.Status = EDownloadStatus.ErrorOccured;
                    args.Message = ex.Message;
                }
                DownloadCompleted?.Invoke(this, args);
            });
            return true;
        }
    }

    public static class DownloadLocations
    {
        /// <summary>Secured paths lie under the install's ProgramDataDir; relative ones under the current folder.</summary>
        public static string Target(string path, EBaseLocation baseLocation)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            return baseLocation == EBaseLocation.Secured
                ? Path.Combine(AgentState.Resolve(AgentState.Load().InstallDetails?.ProgramDataDir ?? "."), path)
                : Path.GetFullPath(path);
        }

        /// <summary>GETs the source (relative to the rules server when not absolute) into the target file.</summary>
        public static void Fetch(HttpClient client, string source, string target)
        {
            var uri = Uri.TryCreate(source, UriKind.Absolute, out var absolute) && absolute.Scheme.StartsWith("http")
                ? absolute : new Uri(new Uri(AgentState.Load().RulesServerUrl), source);
            using var response = client.GetAsync(uri).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllBytes(target, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
        }
    }

    public static class DownloadManagerServiceCollectionExtensions
    {
        public static IServiceCollection AddDownloadManager(this IServiceCollection services) => services.AddSingleton<IDownloadManager, DownloadManager>();
    }
}

namespace Torritix.SupportAssist.Client.AutoUpdateUtilities
{
    public static class AutoUpdateConstants
    {
        /// <summary>Relative to the rules-server stand-in's address.</summary>
        public const string FtpServerRemediationCabDownloadPath = "remediations/SupportAssistRemediation.cab";
    }

    public interface IAutoUpdate
    {
        bool DownloadFile(string sourcePath, string relativeTargetPath, EBaseLocation baseLocation, ProxyDetails proxy);
        bool DeCompressCabFile(string cabFilePath, string destinationFolder);
    }

    public class AutoUpdate : IAutoUpdate
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(AutoUpdate));
        private readonly IHttpClientFactoryExtn _httpClientFactory;

        public AutoUpdate(IHttpClientFactoryExtn httpClientFactory) { _httpClientFactory = httpClientFactory; }

        public bool DownloadFile(string sourcePath, string relativeTargetPath, EBaseLocation baseLocation, ProxyDetails proxy)
        {
            try
            {
                DownloadLocations.Fetch(_httpClientFactory.CreateClient(), sourcePath, DownloadLocations.Target(relativeTargetPath, baseLocation));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Download of {sourcePath} failed: {ex.Message}");
                return false;
            }
        }

        public bool DeCompressCabFile(string cabFilePath, string destinationFolder)
            => Torritix.SupportAssist.Client.Utilities.CabLib.Gcab.Run("-x", "-C", destinationFolder, cabFilePath).exitCode == 0;
    }
}

namespace Torritix.SupportAssist.Client.AutoUpdateUtilities.Contracts
{
    public interface IAutoUpdateContract { }
}

namespace Torritix.SupportAssist.Client.Utilities.CabLib
{
    /// <summary>Runs Debian's gcab, which reads and writes cabinet files.</summary>
    public static class Gcab
    {
        public static (int exitCode, string output) Run(params string[] args)
        {
            var info = new ProcessStartInfo("gcab") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            using var process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }

    /// <summary>Extracts the entries of one remediation id (the folder named by the id) from the cabinet.</summary>
    public class CabExtractor
    {
        private readonly string _cabFilePath;

        public CabExtractor(string cabFilePath) { _cabFilePath = cabFilePath; }

        /// <summary>Returns whether anything was extracted; the names are relative to destinationFolder.</summary>
        public bool ExtractCabFiles(string filter, string destinationFolder, out List<string> extractedFiles)
        {
            extractedFiles = new List<string>();
            if (!File.Exists(_cabFilePath))
                return false;
            string prefix = filter.TrimEnd('/', '\\') + "/";
            var entries = Gcab.Run("-t", _cabFilePath).output.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().Replace('\\', '/')).Where(e => e.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            if (entries.Count == 0)
                return false;
            string temp = Path.Combine(Path.GetTempPath(), "cab-" + Guid.NewGuid().ToString("N"));
            try
            {
                Gcab.Run("-x", "-C", temp, _cabFilePath);
                foreach (var entry in entries)
                {
                    string target = Path.Combine(destinationFolder, entry);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(Path.Combine(temp, entry), target, true);
                    extractedFiles.Add(entry.Replace('/', Path.DirectorySeparatorChar));
                }
            }
            finally
            {
                if (Directory.Exists(temp))
                    Directory.Delete(temp, true);
            }
            return true;
        }
    }
}
