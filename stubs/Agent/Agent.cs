// Stand-in for the agent that hosts the remediation plug-in: hands out the plug-in stand-ins, keeps the
// named event handlers and raises them, and serves the rules-server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Notification;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Agent
{
    public class Agent : IAgent, IServiceProvider, IDisposable
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(Agent));
        private readonly Dictionary<string, EventManagerHandler> _handlers = new();
        private readonly Dictionary<Type, object> _plugins;
        private readonly RulesServer _rulesServer;

        public Agent()
        {
            _plugins = new Dictionary<Type, object>
            {
                { typeof(ICentralDataStore), new CentralDataStore() },
                { typeof(IScheduler), new Scheduler() },
                { typeof(INotificationManager), new NotificationManager() },
                { typeof(IMyAccount), new MyAccount() },
                { typeof(IPolicyManager), new PolicyManager() },
                { typeof(IFileUpload), new FileUpload() },
                { typeof(ISreDiagnostics), new SreDiagnostics() },
            };
            Manager = new SupportAssistRemediationManager(this);
            _plugins[typeof(ISupportAssistRemediationManager)] = Manager;
            _rulesServer = new RulesServer(AgentState.Load());
        }

        public SupportAssistRemediationManager Manager { get; }

        /// <summary>Starts the plug-in; the agent's first service start is over once its plug-ins have started.</summary>
        public void Start()
        {
            Manager.OnStartPlugin();
            AgentState.Update(s => s.FirstServiceStart = false);
        }

        public object GetService(Type serviceType) => _plugins.GetValueOrDefault(serviceType);

        public void RegisterForEvent(string eventName, EventManagerHandler handler)
        {
            lock (_handlers)
                _handlers[eventName] = (EventManagerHandler)Delegate.Combine(_handlers.GetValueOrDefault(eventName), handler);
        }

        public void UnregisterForEvent(string eventName, EventManagerHandler handler)
        {
            lock (_handlers)
            {
                var remaining = (EventManagerHandler)Delegate.Remove(_handlers.GetValueOrDefault(eventName), handler);
                if (remaining == null)
                    _handlers.Remove(eventName);
                else
                    _handlers[eventName] = remaining;
            }
        }

        public bool HasHandler(string eventName)
        {
            lock (_handlers)
                return _handlers.ContainsKey(eventName);
        }

        /// <summary>Raises a named event, as the agent does when a registered scheduler job is due.</summary>
        public bool RaiseEvent(string eventName)
        {
            EventManagerHandler handler;
            lock (_handlers)
                handler = _handlers.GetValueOrDefault(eventName);
            Logger.Info($"Event {eventName} raised; {(handler == null ? "no handler" : "handled")}");
            handler?.Invoke(this, new EventManagerArgs { EventName = eventName });
            return handler != null;
        }

        public void Dispose() => _rulesServer.Dispose();
    }

    /// <summary>
    /// The rules-server stand-in on the agent state's RulesServerUrl, answering from RulesFolder:
    /// satd/rules from rules.json, va/message from va/&lt;Message-Id&gt;.json, remediations/&lt;file&gt; from that file.
    /// A missing file answers 404; with no rules.json the SATD API answers 503.
    /// </summary>
    public class RulesServer : IDisposable
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RulesServer));
        private readonly HttpListener _listener;
        private readonly string _folder;

        public RulesServer(AgentState state)
        {
            if (string.IsNullOrEmpty(state.RulesServerUrl))
                return;
            _folder = AgentState.Resolve(state.RulesFolder);
            _listener = new HttpListener();
            _listener.Prefixes.Add(state.RulesServerUrl);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                Logger.Info($"{request.HttpMethod} {request.Url.PathAndQuery} | " + string.Join(", ", request.Headers.AllKeys.Where(k => k != "Host").Select(k => $"{k}: {request.Headers[k]}")));
                string path = request.Url.AbsolutePath.Trim('/');
                string file = path switch
                {
                    "satd/rules" => Path.Combine(_folder, "rules.json"),
                    "va/message" => Path.Combine(_folder, "va", Path.GetFileName(request.Headers["Message-Id"] ?? string.Empty) + ".json"),
                    _ when path.StartsWith("remediations/") => Path.Combine(_folder, Path.GetFileName(path)),
                    _ => null
                };
                var response = context.Response;
                if (file != null && File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    response.StatusCode = 200;
                    await response.OutputStream.WriteAsync(body);
                }
                else
                {
                    response.StatusCode = path == "satd/rules" ? 503 : 404;
                }
                response.Close();
            }
        }

        public void Dispose()
        {
            if (_listener?.IsListening == true)
                _listener.Stop();
            _listener?.Close();
        }
    }
}
