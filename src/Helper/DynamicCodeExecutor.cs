/*
 * Runs add-on scripts for remediation and notification actions, choosing the PowerShell or the C#
 * path from the file type carried on Globals. The C# path reads the file and evaluates it with
 * Roslyn scripting into a ScriptState. It then calls the script's Invoke delegate with the Globals
 * and stores that state on the returned ActionResult, so TriggerCSXScriptMethodWithoutLoading can
 * later call the next handler without reading or compiling the file again. The PowerShell path
 * loads the product assemblies into a runspace pool, runs the script with Globals as a parameter
 * and takes its last non-null output object. Failures are logged and come back as a null
 * ActionResult rather than as an exception.
 */
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.Utilities.AddOnUtility;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using System.Management.Automation.Runspaces;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Management.Automation;
using System.Runtime.Versioning;
using System;
using System.Text.Json;
using System.Linq;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    public class DynamicCodeExecutor : IDynamicCodeExecutor
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DynamicCodeExecutor));

        /// <summary>
        ///Execute code based on scriptFileType as CSharp(.csx) or PowerShell(.ps1)
        /// </summary>
        /// <param name="scriptPath">script file path as CSharp or PowerShell</param>
        /// <param name="globals">globals instance</param>
        /// <returns></returns>
        public async Task<ActionResult> ExecuteCodeAsync(string scriptPath, Globals globals)
        {
            // Stays null when the file type matches neither case or an exception is caught, so
            // callers get null for every failure on this route.
            ActionResult actionResult = null;

            try
            {
                // Globals defaults AddonFileType to UserDefinedCode, so a caller that never sets
                // it gets the C# script path.
                switch (globals.AddonFileType)
                {
                    case AddOnUtility.AddonFileType.InternalExternalCode:          //PowerShell File Supported
                        // The PowerShell branch runs synchronously on the calling thread; only the
                        // C# branch is awaited.
                        actionResult = ExecutePowerShellCode(scriptPath, globals);
                        break;

                    case AddOnUtility.AddonFileType.UserDefinedCode:                //CSharp File Supported
                        actionResult = await ExecuteCSharpCodeAsync(scriptPath, globals);
                        break;

                    default:
                        Logger.Error($"Valid addon type is required as input given for addonFileType is : {globals.AddonFileType}");
                        break;
                }
            }
            catch (Exception ex) 
            {
                // ExecuteCSharpCodeAsync catches its own exceptions, so this mainly covers the
                // PowerShell branch, such as a ReadScript failure, and a null globals, which
                // throws at the switch.
                Logger.Error($"Error occured in ExecuteCodeAsync ith message : {ex.Message}");
            }

            return actionResult;
        }


        /// <summary>
        /// RemediationMethod to directly trigger CSX handler methods.
        /// </summary>
        /// <param name="globals"></param>
        /// <returns></returns>
        public Globals TriggerCSXScriptMethodWithoutLoading(Globals globals)
        {
            // Expects the ScriptState that InvokeStep stored on an earlier result; the explicit
            // cast throws InvalidCastException if Action.ScriptState holds another type, and
            // nothing here catches it.
            ScriptState scriptState = (ScriptState)globals.Action.ScriptState;
            // A handler that returns no ActionResult gives null, as the C# path does for that case.
            ActionResult result = InvokeStep(scriptState, globals);
            if (result == null)
            {
                return null;
            }
            // Replacing Action with the new result means the next call reads its state from this
            // result, so a chain of handler calls keeps running against one compiled script.
            globals.Action = result;
            return globals;
        }

        /// <summary>
        /// Runs the script's Invoke on the given state. The result carries the state forward, so
        /// TriggerCSXScriptMethodWithoutLoading can call the next handler without reloading the
        /// file; a result that is no ActionResult gives null.
        /// </summary>
        private ActionResult InvokeStep(ScriptState scriptState, Globals globals)
        {
            // The as cast turns any non-ActionResult return, null included, into null instead of
            // throwing.
            var invokeResult = this.InvokeMethod(scriptState, globals) as ActionResult;
            if (invokeResult == null)
            {
                Logger.Info($@"Remediation: Script method invocation does not return any result.");
                return null;
            }
            // The live state has to travel on the result, because
            // TriggerCSXScriptMethodWithoutLoading has no other way to reach it.
            invokeResult.ScriptState = scriptState;
            return invokeResult;
        }
        /// <summary>
        /// Executes the code written in .ps1 file
        /// </summary>
        /// <param name="psPath">path of .ps1 file</param>
        /// <param name="globals">Globals instance</param>
        /// <returns></returns>
        private ActionResult ExecutePowerShellCode(string psPath, Globals globals)
        {
            Logger.Info($@"Started execution for actiontype as {globals.Action.NextMethodToExecute} ");
            string scriptContents = AddOnUtility.ScriptUtilityProvider.ReadScript(psPath);
            if (!string.IsNullOrWhiteSpace(scriptContents))
            {
                var powerShellResponse = GetPowerShellScriptResponse(scriptContents, globals);

                // Any text written to the error stream counts as failure even if the script also
                // produced output, and a null response covers the exception path of
                // GetPowerShellScriptResponse.
                if (powerShellResponse.scriptResponse == null || !string.IsNullOrWhiteSpace(powerShellResponse.errorMsg))
                {
                    Logger.Error($@"Script response is null with errorMessage : {powerShellResponse.errorMsg}");
                    return null;
                }

                var invokeResult = powerShellResponse.scriptResponse as ActionResult;
                // A failed status is only logged; the result is still returned so the caller can
                // read ErrorMessage itself.
                if (!invokeResult.LastMethodExecutedStatus)
                {
                    Logger.Error($@"Error while executing Script:{invokeResult.ErrorMessage}");
                }

                return invokeResult;
            }
            else
            {
                Logger.Error("Script file content is null or empty");
            }
            return null;
        }

        /// <summary>
        /// Executes the code written in .csx file
        /// </summary> 
        /// <param name="csxPath">path of .csx file</param>
        /// <param name="globals">Globals instance</param>
        /// <returns></returns>
        private async Task<ActionResult> ExecuteCSharpCodeAsync(string csxPath, Globals globals)
        {
            try
            {
                Logger.Info($@"Remediation : Started execution for actiontype as {globals.Action.NextMethodToExecute} ");
                string scriptContents = AddOnUtility.ScriptUtilityProvider.ReadScript(csxPath);

                if (!string.IsNullOrWhiteSpace(scriptContents))
                {
                    // Every call through this method compiles and runs the whole script again;
                    // reusing a stored state is the only way to avoid that.
                    var scriptState = await this.GetRemediationScriptStateAsync(scriptContents);
                    if (scriptState == null)
                    {
                        Logger.Info($"Script response is null for file : {csxPath}");
                        return null;
                    }

                    var invokeResult = InvokeStep(scriptState, globals);
                    if (invokeResult == null)
                    {
                        return null;
                    }
                    // As on the PowerShell path, a failed status is logged but the result is still
                    // returned.
                    if (!invokeResult.LastMethodExecutedStatus)
                    {
                        Logger.Error($@"Remediation: Error while executing Script:{invokeResult.ErrorMessage}");
                    }
                    return invokeResult;
                }
                else
                {
                    Logger.Error("Remediation : Script file content is null or empty");
                }
            }
            catch (Exception ex)
            {
                // Covers ReadScript, the Invoke delegate and everything else in the block; the
                // method then falls through to return null.
                Logger.Error($@"Remediation : Error in executing the code:{ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Executes the PowerShell script and return the response
        /// </summary>
        /// <param name="scriptContents">.ps1 file contents</param>
        /// <param name="globals">Globals instance</param>
        /// <returns></returns>
        private (string errorMsg, object scriptResponse) GetPowerShellScriptResponse(string scriptContents, Globals globals)
        {
            try
            {
                // Starts as a plain object rather than null, so a script that writes no output
                // yields this placeholder instead of null.
                object scriptResponse = new();
                // The pool and the PowerShell instance are disposed on every way out of these
                // blocks, including the return inside them.
                using (var pool = RunspaceFactory.CreateRunspacePool())
                {
                    pool.Open();
                    using (PowerShell powerShellCmd = PowerShell.Create())
                    {
                        string errorMsg = string.Empty;
                        powerShellCmd.RunspacePool = pool;
                        // Each AddCommand call appends a stage to one pipeline rather than
                        // starting a separate command; the Add-Type stages load the product
                        // assemblies that the script works with.
                        powerShellCmd.AddCommand("Add-Type")
                            .AddParameter("Path", "Torritix.SupportAssist.Client.DomainModel.dll");
                        powerShellCmd.AddCommand("Add-Type")
                            .AddParameter("Path", "Torritix.SupportAssist.Client.Utilities.dll");
                        powerShellCmd.AddCommand("Add-Type")
                          .AddParameter("Path", "Torritix.SupportAssist.Client.Plugin.Notification.dll");
                        powerShellCmd.AddCommand("Add-Type")
                            .AddParameter("Path", "Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.dll");
                        powerShellCmd.AddScript(scriptContents);
                        // AddParameter binds to the most recently added command, so Globals
                        // reaches the script as its Globals parameter.
                        powerShellCmd.AddParameter("Globals", globals);

                        PSDataCollection<PSObject> outputCollection = [];
                        // Each new error record overwrites errorMsg, so only the last one
                        // survives. The handler is attached before invoking so that no error
                        // written during the run is missed.
                        powerShellCmd.Streams.Error.DataAdded += (sender, e) =>
                        {
                            errorMsg = ((PSDataCollection<ErrorRecord>)sender)[e.Index].ToString();
                        };
                        // BeginInvoke followed at once by EndInvoke blocks this thread until the
                        // pipeline finishes, with all output collected in outputCollection.
                        IAsyncResult result = powerShellCmd.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                        powerShellCmd.EndInvoke(result);


                        // The loop keeps overwriting, so the last non-null item wins: for outputs
                        // a, null, b the response is b's BaseObject.
                        foreach (PSObject outputItem in outputCollection)
                        {
                            if (outputItem != null)
                            {
                                // BaseObject unwraps the PSObject so callers see the underlying
                                // .NET object, such as an ActionResult.
                                scriptResponse = outputItem.BaseObject;
                            }
                        }
                        powerShellCmd.Commands.Clear();
                        return (errorMsg, scriptResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($@"Error in executing the script state code:{ex.Message}");
                // The exception message is passed back as errorMsg together with a null response,
                // so ExecutePowerShellCode fails on both of its checks.
                return (ex.Message, null);
            }
        }

        /// <summary>
        /// Executes the requested csharp method and returns response
        /// </summary>
        /// <param name="state">script state</param>
        /// <param name="globals">global instance</param>
        /// <returns></returns>
        public object InvokeMethod(ScriptState state, Globals globals)
        {
            Logger.Debug("Returning the response for specific result");
            // Requires the script to define a top-level variable named Invoke holding a
            // Func<Globals, object>; a missing variable or another delegate type makes this line
            // throw.
            return ((Func<Globals, object>)state.GetVariable("Invoke").Value)(globals);
        }

        /// <summary>
        /// Evaluates the script to fetch the Remediation script state
        /// </summary>
        /// <param name="codeScript">script contents</param>
        /// <returns></returns>
        private async Task<ScriptState> GetRemediationScriptStateAsync(string codeScript)
        {
            try
            {
                // The references cover core types, LINQ, JSON and the assembly that defines
                // Globals, so scripts can compile against the plugin's own types.
                var scriptOptions = ScriptOptions.Default;
                var systemLinqAssembly = typeof(Enumerable).Assembly;
                var systemJsonAssembly = typeof(JsonSerializer).Assembly;
                var globalsAssembly = typeof(Globals).Assembly;
                var commonAssesmbly = typeof(object).Assembly;

                scriptOptions = scriptOptions.AddReferences(commonAssesmbly
                                                           ,systemLinqAssembly
                                                           ,globalsAssembly
                                                           ,systemJsonAssembly);

                // These imports let scripts name types from these namespaces without qualifying
                // them.
                scriptOptions = scriptOptions.AddImports("System"
                    , "System.Linq"
                    , "System.Collections.Generic"
                    , "Torritix.SupportAssist.Client.DomainModel"
                    , "System.Text.Json.Serialization"
                    , "System.Diagnostics"
                    , "System.IO"
                    , "System.Text.Json"
                    , "Torritix.SupportAssist.Client.DomainModel.Notification"
                    , "Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper"
                    , "Torritix.SupportAssist.Client.Utilities"
                    , "Torritix.SupportAssist.Client.Utilities.AddOnUtility"
                    , "Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities"
                    , "Torritix.SupportAssist.Client.DomainModel.FullSysInfo");
                Logger.Debug("Remediation Script execution started..");
                // RunAsync compiles the script and runs its top-level code once; the returned
                // state keeps its variables, Invoke among them, for later calls.
                var scriptEvalResult = await CSharpScript.RunAsync(codeScript, scriptOptions);
                Logger.Info("Execution ended for the dynamic remediation script.");
                return scriptEvalResult;
            }
            catch (Exception ex)
            {
                Logger.Error($@"Error in executing the remediation script state code:{ex.Message}");
                // Compilation errors and exceptions thrown by the script's top-level code both end
                // here and yield null.
                return null;
            }
        }
    }
}
